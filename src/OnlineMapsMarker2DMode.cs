/// <summary>
/// Режим 2D маркера.
/// </summary>
public enum OnlineMapsMarker2DMode
{
    /// <summary>
    /// Плоский
    /// </summary>
    flat,
    /// <summary>
    /// Билборд.
    /// Всегда смотрит на камеру.
    /// </summary>
    billboard
}
