/// <summary>
/// Тип маркера для текущего местоположения
/// </summary>
public enum OnlineMapsLocationServiceMarkerType
{
    /// <summary>
    /// Двухмерный маркер
    /// </summary>
    twoD,
    /// <summary>
    /// Трёхмерный маркер
    /// </summary>
    threeD
}
