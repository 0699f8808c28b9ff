/// <summary>
/// События, на которые можно подписаться
/// </summary>
public enum OnlineMapsEvents
{
    /// <summary>
    /// Вызывается, когда изменяется положение карты
    /// </summary>
    changedPosition,
    /// <summary>
    /// Вызывается, когда изменяется уровень приближения
    /// </summary>
    changedZoom
}
