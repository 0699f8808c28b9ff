/// <summary>
/// Статус запроса к веб-серверу
/// </summary>
public enum OnlineMapsQueryStatus
{
    /// <summary>
    /// Загрузка
    /// </summary>
    downloading,
    /// <summary>
    /// Успешно
    /// </summary>
    success,
    /// <summary>
    /// Ошибка
    /// </summary>
    error,
    /// <summary>
    /// Уничтожено
    /// </summary>
    disposed
}
