using Clients.SailPlay.Models;
using Plugin.App.Models.Configs.GeneralSetting;

namespace Plugin.App.Models.Configs
{
    /// <summary>
    /// Настройки плагина лояльности SailPlay
    /// </summary>
    public class SailPlayPluginConfig
    {
        /// <summary>
        /// SailPlayPlugin reads this once at construction to build LoginClient and BasketClient;
        /// those clients keep that account.
        /// </summary>
        public SailPlayConfig FirstSailPlayAccount { get; set; }

        public bool IsBonusesUse { get; set; }

        public bool PrintAdditionalInformation { get; set; }

        public bool AutoShowLoyalty { get; set; }

        public bool AutoRegistrationEnabled { get; set; }

        public bool RegistrationEnabled { get; set; }

        public bool DarkMode { get; set; }

        public string RangeCountCharCardNumber { get; set; }

        /// <summary>
        /// Shown here as an empty type, with no rule fields.
        /// </summary>
        public OrderHandlingRule OrderHandlingRule { get; set; }

        /// <summary>
        /// Если true, то номенклатура отправляется в SailPlay с идентификаторами iiko вместо кодов
        /// </summary>
        public bool SendNomenclatureById { get; set; }
    }
}

namespace Plugin.App.Models.Configs.GeneralSetting
{
    /// <summary>
    /// Правило обработки заказов
    /// </summary>
    public class OrderHandlingRule
    {
    }
}
