// Stand-in for Plugin.Sdk.Wpf, the maker's WPF plug-in SDK (not served by any registry): WPF doesn't run here,
// so the resource service records and logs the theme it picked instead of loading its resource dictionary.
using Serilog;

namespace Plugin.Sdk.Wpf.Services
{
    public abstract class ResourceService
    {
        protected abstract bool IsDarkTheme { get; }

        /// <summary>The theme picked by the last Load: "Dark" or "Light".</summary>
        public string Theme { get; private set; }

        public void Load()
        {
            Theme = IsDarkTheme ? "Dark" : "Light";
            Log.Information("Theme {Theme} loaded", Theme);
        }
    }
}
