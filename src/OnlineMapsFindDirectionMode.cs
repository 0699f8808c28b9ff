/// <summary>
/// Режим поиска направлений
/// </summary>
public enum OnlineMapsFindDirectionMode
{
    /// <summary>
    /// Вождение
    /// </summary>
    driving,
    /// <summary>
    /// Ходьба
    /// </summary>
    walking,
    /// <summary>
    /// Езда на велосипеде
    /// </summary>
    bicycling,
    /// <summary>
    /// Транзитная
    /// </summary>
    transit
}
