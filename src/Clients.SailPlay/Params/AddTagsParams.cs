/*
 * Declares the options that AddUserTags serializes into its "params" JSON field, plus a
 * purchase-type enum whose members carry ParamName strings.
 */
using Clients.SailPlay.Attributes;
using Clients.SailPlay.Extensions;
using Newtonsoft.Json;

namespace Clients.SailPlay.Params
{
    public enum PurchaseType
    {
        [ParamName("OFFLINE")]
        Offline,
        [ParamName("ONLINE")]
        Online        
    }

    /// <summary>
    /// Because of ItemNullValueHandling.Ignore, any property left null is left out of the JSON
    /// entirely and is not sent as null.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class AddTagsParams
    {
        /// <summary>
        /// AddUserTags always replaces this value with SailPlayConfig.StoreDepartmentId before
        /// serializing, so whatever a caller sets here is lost.
        /// </summary>
        [JsonProperty("store_department_id")]
        public string StoreDepartmentId { get; set; }
        [JsonProperty("store_department_external_id")]
        public string StoreDepartmentExternalId { get; set; }
        [JsonProperty("supplier_external_id")]
        public string SupplierExternalId { get; set; }
        [JsonProperty("section_id")]
        public string SectionId { get; set; }
        [JsonProperty("contract_id")]
        public string ContractId { get; set; }
        [JsonProperty("merchant_id")]
        public string MerchantId { get; set; }
        [JsonProperty("point_type")]
        public string PointType { get; set; }

        /// <summary>
        /// This property has no JsonProperty attribute, so its JSON name comes from the property
        /// name, and a null value is left out as described above.
        /// </summary>
        public PurchaseType? PurchaseType { get; set; }
    }
}
