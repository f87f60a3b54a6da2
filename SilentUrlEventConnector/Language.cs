/*
 * Looks up localized strings after setting the calling thread's cultures to the plugin culture.
 */
using System.Threading;

namespace SilentUrlEventConnector
{
    internal class Language
    {
        public static string GetString(string resourceID)
        {
            // Changes both thread cultures as a side effect, falling back to the current culture
            // when PluginImpl.Culture is null.
            Thread.CurrentThread.CurrentUICulture = PluginImpl.Culture ?? System.Globalization.CultureInfo.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = PluginImpl.Culture ?? System.Globalization.CultureInfo.CurrentCulture;
            // An unknown resource ID yields an empty string rather than null.
            return Properties.Resources.ResourceManager.GetString(resourceID, Properties.Resources.Culture) ?? string.Empty;
        }
    }
}
