/*
 * Contract for reading send settings, refreshing the brand and uploading nomenclature.
 */
using Plugin.App.Models;

namespace Plugin.App.Interfaces
{
    public interface ISailPlayBasketService
    {
        ProductSendSettings GetSendingSettings();

        void UpdateBrandName();

        void SendNomenclature();
    }
}
