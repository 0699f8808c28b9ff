/// <summary>
/// Статус буфера
/// </summary>
public enum OnlineMapsBufferStatus
{
    /// <summary>
    /// Ожидание
    /// </summary>
    wait,
    /// <summary>
    /// Работа
    /// </summary>
    working,
    /// <summary>
    /// Завершено
    /// </summary>
    complete,
    /// <summary>
    /// Старт
    /// </summary>
    start,
    /// <summary>
    /// Уничтожено
    /// </summary>
    disposed
}
