/*
 * Models the JSON bodies of SailPlay user, tag, attribute, marketing-action and cart-calculation
 * responses for Newtonsoft.Json, each field bound by JsonProperty. The response classes extend
 * BaseSailPlayResponceContent. CartPosition describes one cart line and is also used by purchase
 * responses, where carts are dictionaries keyed by position number.
 */
using System;
using System.Collections.Generic;
using Clients.SailPlay.Base;
using Newtonsoft.Json;

namespace Clients.SailPlay.Models
{
    public class UserTags : BaseSailPlayResponceContent
    {
        [JsonProperty("tags")]
        public List<UserTag> Tags { get; set; }
    }

    /// <summary>
    /// Строка истории пользователя
    /// </summary>
    public class HistoryRow
    {
        [JsonProperty("action")]
        public string Action { get; set; }

        [JsonProperty("action_date")]
        public DateTimeOffset ActionDate { get; set; }

        [JsonProperty("points_delta")]
        public decimal PointsDelta { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class UserAttributes : BaseSailPlayResponceContent
    {
        /// <summary>
        /// Значения атрибутов: имя и значение
        /// </summary>
        [JsonProperty("attributes")]
        public Dictionary<string, string> Attributes { get; set; }
    }

    /// <summary>
    /// Each action is read only as BaseSailPlayModel; Newtonsoft ignores JSON fields the model
    /// lacks by default.
    /// </summary>
    public class MarketingActions : BaseSailPlayResponceContent
    {
        [JsonProperty("actions")]
        public List<BaseSailPlayModel> Actions { get; set; }
    }

    /// <summary>
    /// Adds the remaining number of uses to the base action model; ActionsBalance lists these.
    /// </summary>
    public class ActionBalance : BaseSailPlayModel
    {
        /// <summary>
        /// Сколько раз пользователь ещё может воспользоваться акцией
        /// </summary>
        [JsonProperty("balance")]
        public int Balance { get; set; }
    }

    public class ActionsBalance : BaseSailPlayResponceContent
    {
        [JsonProperty("actions")]
        public List<ActionBalance> Actions { get; set; }
    }

    /// <summary>
    /// Позиция корзины
    /// </summary>
    public class CartPosition
    {
        [JsonProperty("sku")]
        public string Sku { get; set; }

        /// <summary>
        /// Сумма позиции
        /// </summary>
        [JsonProperty("price")]
        public decimal Price { get; set; }

        /// <summary>
        /// A decimal quantity allows fractional amounts such as 0.5.
        /// </summary>
        [JsonProperty("quantity")]
        public decimal Quantity { get; set; }

        /// <summary>
        /// Сумма позиции после расчёта акций
        /// </summary>
        [JsonProperty("new_price", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? NewPrice { get; set; }

        /// <summary>
        /// NewPrice and Points are nullable and left out of the JSON when null, so a position sent
        /// for calculation carries only sku, price and quantity.
        /// </summary>
        [JsonProperty("points", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? Points { get; set; }
    }

    /// <summary>
    /// Результат расчёта корзины
    /// </summary>
    public class CalcData : BaseSailPlayResponceContent
    {
        [JsonProperty("cart")]
        public Dictionary<string, CartPosition> Cart { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("points")]
        public decimal Points { get; set; }
    }
}
