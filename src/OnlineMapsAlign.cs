/// <summary>
/// Позиция выравнивания для текстуры
/// </summary>
public enum OnlineMapsAlign
{
    /// <summary>
    /// Верх, слева
    /// </summary>
    TopLeft,
    /// <summary>
    /// Верх, по центру
    /// </summary>
    Top,
    /// <summary>
    /// Верх, справа
    /// </summary>
    TopRight,
    /// <summary>
    /// Центр, слева
    /// </summary>
    Left,
    /// <summary>
    /// Центр, по центру
    /// </summary>
    Center,
    /// <summary>
    /// Центр, справа
    /// </summary>
    Right,
    /// <summary>
    /// Снизу, слева
    /// </summary>
    BottomLeft,
    /// <summary>
    /// Снизу, по центру
    /// </summary>
    Bottom,
    /// <summary>
    /// Снизу, справа
    /// </summary>
    BottomRight
}
