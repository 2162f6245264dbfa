using Clients.SailPlay.Base;
using Newtonsoft.Json;

namespace Clients.SailPlay.ResponceContent
{
    /// <summary>
    /// Result of ILoginClient.Login; the token is read from the "token" field.
    /// </summary>
    public class LoginResponceContent : BaseSailPlayResponceContent
    {
        /// <summary>
        /// Токен доступа к методам бонусной системы
        /// </summary>
        [JsonProperty("token")]
        public string Token { get; set; }
    }

    /// <summary>
    /// Result of ISenderClient.SendSmsCode.
    /// </summary>
    public class SmsCodeResponceContent : BaseSailPlayResponceContent
    {
        /// <summary>
        /// Телефон, на который отправлен код
        /// </summary>
        [JsonProperty("phone")]
        public string Phone { get; set; }
    }
}
