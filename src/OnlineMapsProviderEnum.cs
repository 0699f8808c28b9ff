/// <summary>
/// Поставщик карт
/// </summary>
public enum OnlineMapsProviderEnum
{
    /// <summary>
    /// ArcGis поставщик
    /// </summary>
    arcGis,
    /// <summary>
    /// Google поставщик
    /// </summary>
    google,
    /// <summary>
    /// Nokia поставщик
    /// </summary>
    nokia,
    /// <summary>
    /// MapQuest поставщик
    /// </summary>
    mapQuest,
    /// <summary>
    /// Virtual Earth поставщик
    /// </summary>
    virtualEarth,
    /// <summary>
    /// Open Street Map поставщик
    /// </summary>
    openStreetMap,
    /// <summary>
    /// Sputnik поставщик
    /// </summary>
    sputnik,
    /// <summary>
    /// AMap поставщик
    /// </summary>
    aMap,
    /// <summary>
    /// Custom поставщик
    /// </summary>
    custom = 999
}
