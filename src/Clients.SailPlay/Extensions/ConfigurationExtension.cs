/*
 * Department id, department key and PIN code must each be non-blank and not the literal "0"; a PIN
 * of "0" alone makes the check false.
 */
using Clients.SailPlay.Models;

namespace Clients.SailPlay.Extensions
{
    public static class ConfigurationExtension
    {
        public static bool IsValid(this SailPlayConfig config)
        {
            return !string.IsNullOrWhiteSpace(config.StoreDepartmentId) &&
                   config.StoreDepartmentId.Equals("0") is false &&
                   !string.IsNullOrWhiteSpace(config.StoreDepartmentKey) &&
                   config.StoreDepartmentKey.Equals("0") is false &&
                   !string.IsNullOrWhiteSpace(config.PinCode) &&
                   config.PinCode.Equals("0") is false;
        }
    }
}
