using Clients.SailPlay.Attributes;
using Clients.SailPlay.Extensions;

namespace Clients.SailPlay.Params
{
    public enum PurchaseType
    {
        [ParamName("OFFLINE")]
        Offline,
        [ParamName("ONLINE")]
        Online        
    }

    public class AddTagsParams
    {
        [Parameter("store_department_id")]
        public string StoreDepartmentId { get; set; }
        [Parameter("store_department_external_id")]
        public string StoreDepartmentExternalId { get; set; }
        [Parameter("supplier_external_id")]
        public string SupplierExternalId { get; set; }
        [Parameter("section_id")]
        public string SectionId { get; set; }
        [Parameter("contract_id")]
        public string ContractId { get; set; }
        [Parameter("merchant_id")]
        public string MerchantId { get; set; }
        [Parameter("point_type")]
        public string PointType { get; set; }

        public PurchaseType? PurchaseType { get; set; }
    }
}
