/// <summary>
/// Настройки корректировки угла камеры, чтобы градус наклона был одинаковый.
/// </summary>
public enum OnlineMapsCameraAdjust
{
    /// <summary>
    /// Максимальная высота рельефа в выбранной области
    /// </summary>
    maxElevationInArea,
    /// <summary>
    /// Высота рельефа в центральной точке выбранной области.
    /// </summary>
    centerPointElevation
}
