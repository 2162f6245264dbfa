namespace Clients.SailPlay.Models
{
    /// <summary>
    /// Настройки подключения к бонусной системе
    /// </summary>
    public class SailPlayConfig
    {
        /// <summary>
        /// Адрес сервера SailPlay
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Pin-код кассового помощника
        /// </summary>
        public string PinCode { get; set; }

        /// <summary>
        /// Идентификатор раздела (отдела)
        /// </summary>
        public string StoreDepartmentId { get; set; }

        /// <summary>
        /// Ключ раздела (отдела)
        /// </summary>
        public string StoreDepartmentKey { get; set; }
    }
}
