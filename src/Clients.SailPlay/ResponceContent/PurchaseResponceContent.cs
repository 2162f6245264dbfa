/*
 * Models SailPlay responses for creating and deleting purchases and for listing and creating
 * purchase attributes, bound to JSON names by JsonProperty. A created purchase carries its priced
 * cart as position number to CartPosition. The attribute list and create responses share the
 * PurchaseAttribute shape.
 */
using System.Collections.Generic;
using Clients.SailPlay.Base;
using Clients.SailPlay.Models;
using Newtonsoft.Json;

namespace Clients.SailPlay.ResponceContent
{
    public class PurchaseResponceContent : BaseSailPlayResponceContent
    {
        /// <summary>
        /// Id and OrderNum are both strings; DeletePurchase finds a purchase by the order number.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("order_num")]
        public string OrderNum { get; set; }

        /// <summary>
        /// Сумма покупки
        /// </summary>
        [JsonProperty("price")]
        public decimal Price { get; set; }

        /// <summary>
        /// Начисленные баллы
        /// </summary>
        [JsonProperty("points_delta")]
        public decimal PointsDelta { get; set; }

        /// <summary>
        /// Корзина: номер позиции и позиция
        /// </summary>
        [JsonProperty("cart")]
        public Dictionary<string, CartPosition> Cart { get; set; }
    }

    /// <summary>
    /// Deletion returns the order identifiers and the points delta, but no cart.
    /// </summary>
    public class DeletedPurchaseResponceContent : BaseSailPlayResponceContent
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("order_num")]
        public string OrderNum { get; set; }

        /// <summary>
        /// Списанные с удалением покупки баллы
        /// </summary>
        [JsonProperty("points_delta")]
        public decimal PointsDelta { get; set; }
    }

    public class PurchaseAttribute
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        /// <summary>
        /// The value type is kept as the raw string the server sends.
        /// </summary>
        [JsonProperty("value_type")]
        public string ValueType { get; set; }
    }

    public class PurchaseAttributeResponseContent : BaseSailPlayResponceContent
    {
        [JsonProperty("attributes")]
        public List<PurchaseAttribute> Attributes { get; set; }
    }

    /// <summary>
    /// Holds a single attribute, unlike the list response's array.
    /// </summary>
    public class CreatePurchaseAttributeResponseContent : BaseSailPlayResponceContent
    {
        [JsonProperty("attribute")]
        public PurchaseAttribute Attribute { get; set; }
    }
}
