/*
 * Derives the names and SKUs under which iiko product groups and products are sent to the SailPlay
 * basket.
 */
using Plugin.App.Models;
using Resto.Front.Api.Data.Assortment;

namespace Plugin.App.Extensions.SailPlay
{
    /// <summary>
    /// Названия и SKU номенклатуры iiko в корзине SailPlay
    /// </summary>
    public static class SailPlayExtensions
    {
        public static string GetSailPlayProductGroupName(this IProductGroup group, ProductSendSettings settings) => WithBrand(group.Name, settings);

        /// <summary>
        /// With sendingById the SKU is the iiko Id as text; otherwise it is the item's Code.
        /// </summary>
        public static string GetSailPlayProductGroupSku(this IProductGroup group, bool sendingById) => sendingById ? group.Id.ToString() : group.Code;

        public static string GetSailPlayProductName(this IProduct product, ProductSendSettings settings) => WithBrand(product.Name, settings);

        public static string GetSailPlayProductSku(this IProduct product, bool sendingById) => sendingById ? product.Id.ToString() : product.Code;

        /// <summary>
        /// A blank brand leaves the name unchanged; brand Cafe and name Latte give "Cafe Latte".
        /// </summary>
        private static string WithBrand(string name, ProductSendSettings settings) =>
            string.IsNullOrWhiteSpace(settings.Brand) ? name : $"{settings.Brand} {name}";
    }
}
