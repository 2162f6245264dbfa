namespace Plugin.App.Models
{
    /// <summary>
    /// Как отправлять номенклатуру в SailPlay
    /// </summary>
    public class ProductSendSettings
    {
        /// <summary>
        /// SKU — идентификатор iiko, иначе код
        /// </summary>
        public bool SendingById { get; set; }

        /// <summary>
        /// Бренд раздела, добавляемый к названиям
        /// </summary>
        public string Brand { get; set; }
    }
}
