/// <summary>
/// Единицы расстояния
/// </summary>
public enum OnlineMapsFindDirectionUnits
{
    /// <summary>
    /// Метрические единицы
    /// </summary>
    metric,
    /// <summary>
    /// Имперские единицы
    /// </summary>
    imperial
}
