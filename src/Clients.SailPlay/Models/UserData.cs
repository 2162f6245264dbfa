using System;
using System.Collections.ObjectModel;

using Clients.SailPlay.Base;
using Clients.SailPlay.Enums;

using Newtonsoft.Json;

namespace Clients.SailPlay.Models
{
    /// <summary>
    ///     Данные о пользователе
    /// </summary>
    public class UserData : BaseSailPlayResponceContent
    {
        /// <summary>
        /// Фамилия
        /// </summary>
        [JsonProperty("last_name")]
        public string LastName { get; set; }

        /// <summary>
        /// Имя
        /// </summary>
        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        /// <summary>
        /// Отчество
        /// </summary>
        [JsonProperty("middle_name")]
        public string MiddleName { get; set; }

        /// <summary>
        /// Идентификатор пользователя
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("origin_user_id")]
        public string OriginUserId { get; set; }
        /// <summary>
        /// Пол
        /// </summary>
        [JsonProperty("sex")]
        public Gender Sex { get; set; }

        /// <summary>
        /// Телефонный номер
        /// </summary>
        [JsonProperty("phone")]
        public string Phone { get; set; }

        /// <summary>
        /// Реферальный промокод
        /// </summary>
        [JsonProperty("referral_promocode")]
        public string ReferralPromocode { get; set; }

        /// <summary>
        /// Дата рождения
        /// </summary>
        [JsonProperty("birth_date")]
        public DateTime? BirthDate { get; set; }

        /// <summary>
        /// Email
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Токен, служащий для получения информации о пользователе через 
        /// методы из раздела "Заряды пользователя" 
        /// и методы публичного API без данных о клиенте
        /// </summary>
        [JsonProperty("auth_hash")]
        public string AuthHash { get; set; }

        /// <summary>
        /// Баллы
        /// </summary>
        [JsonProperty("points")]
        public UserPoints Points { get; set; }
        /// <summary>
        /// Null when the key is absent. The ReadOnlyCollection cannot be added to after
        /// deserialization.
        /// </summary>
        [JsonProperty("history")]
        public ReadOnlyCollection<HistoryRow> History { get; set; }

    }

    /// <summary>
    /// Per the property comments, Total is Confirmed plus Unconfirmed: 100 confirmed and 20
    /// unconfirmed give 120. Confirmed and Total are decimal, while the other counters are int.
    /// </summary>
    public class UserPoints
    {
        /// <summary>
        /// Потрачено сверх лимита - то есть пользователь потратил больше списанных
        /// </summary>
        [JsonProperty("spent_extra")]
        public int SpentExtra { get; set; }

        /// <summary>
        /// Подтвержденные - сколько бонусов можно потратить
        /// </summary>
        [JsonProperty("confirmed")]
        public decimal Confirmed { get; set; }

        /// <summary>
        /// Всего - баллы (бонусы) клиента,
        /// то есть сумма подтвержденных + неподтвержденных
        /// </summary>
        [JsonProperty("total")]
        public decimal Total { get; set; }

        /// <summary>
        /// Потрачено - в рамках лимита
        /// </summary>
        [JsonProperty("spent")]
        public int Spent { get; set; }

        /// <summary>
        /// Неподтвержденные - баллы в ожидании с учетом суммы уже потраченных.
        /// Сколько бонусов пользователь ждет от начислений ожидающих подтверждения.
        /// Если начисления уже отменены, тратить неподтвержденные не удастся.
        /// Так же и в обратную сторону: если начисления только что были прочитаны
        /// и подтвердились, то бонусами можно будет воспользоваться.
        /// </summary>
        [JsonProperty("unconfirmed")]
        public int Unconfirmed { get; set; }
    }

    /// <summary>
    /// The nullable members, IsCategory and UpdateDate, accept a JSON null. The non-nullable dates
    /// and flags do not: a null create_date or is_future fails deserialization, while a missing key
    /// leaves the type's default value.
    /// </summary>
    public class UserTag
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("is_category")]
        public bool? IsCategory { get; set; }

        [JsonProperty("update_date")]
        public DateTimeOffset? UpdateDate { get; set; }

        [JsonProperty("kind")]
        public string Kind { get; set; }

        /// <summary>
        /// A missing create_date yields default(DateTimeOffset), which cannot be told apart from a
        /// real value equal to that minimum.
        /// </summary>
        [JsonProperty("create_date")]
        public DateTimeOffset CreateDate { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("is_chains_event")]
        public bool IsChainsEvent { get; set; }

        [JsonProperty("sender_name")]
        public string SenderName { get; set; }

        [JsonProperty("is_campaigns_event")]
        public bool IsCampaignsEvent { get; set; }

        [JsonProperty("parent_id")]
        public string ParentId { get; set; }

        [JsonProperty("sender_templates_vars_help")]
        public string SenderTemplatesVarsHelp { get; set; }

        [JsonProperty("category_color")]
        public string CategoryColor { get; set; }

        [JsonProperty("is_future")]
        public bool IsFuture { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
