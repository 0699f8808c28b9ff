/// <summary>
/// Проекция
/// </summary>
public enum OnlineMapsProjectionEnum
{
    /// <summary>
    /// Сферическая Меркатора
    /// </summary>
    sphericalMercator,
    /// <summary>
    /// WGS84 Меркатора
    /// </summary>
    wgs84Mercator
}
