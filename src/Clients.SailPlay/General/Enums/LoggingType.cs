namespace Clients.General.Enums
{
    /// <summary>
    /// Как записывать в лог запрос и ответ
    /// </summary>
    public enum LoggingType
    {
        /// <summary>
        /// Запрос и ответ полностью
        /// </summary>
        Full,

        /// <summary>
        /// Метод, ресурс и статус ответа
        /// </summary>
        ShortFormat,

        /// <summary>
        /// Одна строка уровня Debug
        /// </summary>
        Console,

        /// <summary>
        /// Только тело ответа
        /// </summary>
        OnlyResponce
    }

    /// <summary>
    /// Что записывать в лог как ошибку
    /// </summary>
    public enum HandlingType
    {
        /// <summary>
        /// Любой неуспешный ответ
        /// </summary>
        All,

        /// <summary>
        /// Только исключения
        /// </summary>
        OnlyException
    }
}
