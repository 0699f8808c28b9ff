/// <summary>
/// Тип ограничения позиции
/// </summary>
public enum OnlineMapsPositionRangeType
{
    /// <summary>
    /// Центр
    /// </summary>
    center,
    /// <summary>
    /// Граница данных карты
    /// </summary>
    border
}
