/// <summary>
/// Стратегия маршрута.
/// </summary>
public enum OnlineMapsFindDirectionAvoid
{
    /// <summary>
    /// Нет стратегии
    /// </summary>
    none,
    /// <summary>
    /// Избегать платных дорог
    /// </summary>
    tolls,
    /// <summary>
    /// Избегать автобанов
    /// </summary>
    highways,
    /// <summary>
    /// Избегать паромы
    /// </summary>
    ferries
}
