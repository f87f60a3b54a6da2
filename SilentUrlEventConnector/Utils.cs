/*
 * Stores the plugin's settings in the current user's registry, under Defines.APP_REGISTRY_PATH
 * plus a context suffix, and moves them between the registry and PluginImpl's static fields.
 * LoadValues fills the fields during Init, SaveValues writes them back, and DeleteValues removes
 * the context's subtree during Cleanup. GetLegacyClientSetting reads from an older path built from
 * the whitelabel names. Failures while opening keys are caught: the readers then return null or an
 * empty string, and the writers return without writing.
 */
using System;

using Microsoft.Win32;

namespace SilentUrlEventConnector
{
    class Utils
    {
        /// <summary>
        /// The context is appended to the base path as is. The method returns null when the key is
        /// missing or reading it throws.
        /// </summary>
        public static object GetRegistryValue(String context, String valueName)
        {
            var regPath = Defines.APP_REGISTRY_PATH + context;
            object value = null;

            try
            {
                using (var regKeyAppRoot = Registry.CurrentUser.OpenSubKey(regPath))
                {
                    if (regKeyAppRoot == null)
                        return null;

                    value = regKeyAppRoot.GetValue(valueName);
                }
            }
            catch (Exception ex)
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// CreateSubKey creates the key when it is missing. Any failure is ignored, so the caller
        /// gets no signal.
        /// </summary>
        public static void SetRegistryValue(String context, String valueName, Object value)
        {
            var regPath = Defines.APP_REGISTRY_PATH + context;
            try
            {
                using (var regKeyAppRoot = Registry.CurrentUser.CreateSubKey(regPath))
                {
                    if (regKeyAppRoot == null)
                        return;

                    regKeyAppRoot.SetValue(valueName, value);
                }
            }
            catch (Exception ex)
            {
            }
        }

        public static void LoadValues(String context)
        {
            String regPath;
            // An empty context uses the base key itself instead of a subkey.
            regPath = string.IsNullOrEmpty(context) ? Defines.APP_REGISTRY_PATH : Defines.APP_REGISTRY_PATH + context;

            RegistryKey regKeyAppRoot;
            try
            {
                regKeyAppRoot = Registry.CurrentUser.CreateSubKey(regPath);
            }
            catch (Exception ex)
            {
                return;
            }

            // The key is disposed after reading. The null check covers CreateSubKey returning
            // null.
            using (regKeyAppRoot)
            if (regKeyAppRoot != null)
            {
                // Each value is cast to string, so stored values must be string types. A missing
                // value becomes an empty string.
                PluginImpl._numberFormat = (string)(regKeyAppRoot.GetValue(Defines.REGISTRY_KEY_NUMBER_FORMAT) ?? string.Empty);
                PluginImpl._urlIncoming = (string)(regKeyAppRoot.GetValue(Defines.REGISTRY_KEY_INCOMING) ?? string.Empty);
                PluginImpl._urlOutgoing = (string)(regKeyAppRoot.GetValue(Defines.REGISTRY_KEY_OUTGOING) ?? string.Empty);
                PluginImpl._urlEstablished = (string)(regKeyAppRoot.GetValue(Defines.REGISTRY_KEY_ESTABLISHED) ?? string.Empty);
                PluginImpl._urlCleared = (string)(regKeyAppRoot.GetValue(Defines.REGISTRY_KEY_CLEARED) ?? string.Empty);
                PluginImpl._urlMissed = (string)(regKeyAppRoot.GetValue(Defines.REGISTRY_KEY_MISSED) ?? string.Empty);
                PluginImpl._currentUserName = (string)(regKeyAppRoot.GetValue(Defines.REGISTRY_KEY_CURRENT_NAME) ?? string.Empty);
                PluginImpl._currentUserNumber = (string)(regKeyAppRoot.GetValue(Defines.REGISTRY_KEY_CURRENT_NUMBER) ?? string.Empty);

                // A blank stored value keeps the field's current value, which starts at the
                // default "3".
                var minimumDuration = (string)(regKeyAppRoot.GetValue(Defines.REGISTRY_KEY_MINIMUM_DURATION) ?? string.Empty);
                if(!string.IsNullOrWhiteSpace(minimumDuration))
                {
                    PluginImpl._minimumDuration = minimumDuration;
                }

                // A flag is true only for the exact lowercase text "true", so "True" reads as
                // false. A missing value reads as false.
                PluginImpl._onlyExternIncoming = ((string)(regKeyAppRoot.GetValue(Defines.REGISTRY_KEY_ONLY_EXTERN_INCOMING) ?? "false") == "true") ? true : false;
                PluginImpl._onlyExternOutgoing = ((string)(regKeyAppRoot.GetValue(Defines.REGISTRY_KEY_ONLY_EXTERN_OUTGOING) ?? "false") == "true") ? true : false;
                PluginImpl._onlyExternEstablished = ((string)(regKeyAppRoot.GetValue(Defines.REGISTRY_KEY_ONLY_EXTERN_ESTABLISHED) ?? "false") == "true") ? true : false;
                PluginImpl._onlyExternCleared = ((string)(regKeyAppRoot.GetValue(Defines.REGISTRY_KEY_ONLY_EXTERN_CLEARED) ?? "false") == "true") ? true : false;
                PluginImpl._onlyExternMissed = ((string)(regKeyAppRoot.GetValue(Defines.REGISTRY_KEY_ONLY_EXTERN_MISSED) ?? "false") == "true") ? true : false;
            }
        }

        /// <summary>
        /// Reads a string value, or an empty string if it is missing or not a string. If the result
        /// is empty, it reads the value again as a multi-string and joins the lines with
        /// Environment.NewLine. For example, ["a","b"] becomes "a" + NewLine + "b".
        /// </summary>
        private static string LoadValue(RegistryKey regKeyAppRoot, String key)
        {
            String value = String.Empty;

            try
            {
                value = (string)(regKeyAppRoot.GetValue(key) ?? string.Empty);
            }
            catch (Exception ex)
            {
            }

            if (value == String.Empty)
            {
                try
                {
                    string[] valueArray = (string[])regKeyAppRoot.GetValue(key);
                    if (valueArray != null)
                    {
                        foreach (String line in valueArray)
                        {
                            if (value != String.Empty)
                                value += Environment.NewLine;

                            value += line;
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }

            return value;
        }

        /// <summary>
        /// Writes every setting as a string. Flags are stored as "true"/"false", matching the
        /// comparison in LoadValues. Null user names and numbers are stored as empty strings.
        /// </summary>
        public static void SaveValues(String context)
        {
            String regPath;
            regPath = string.IsNullOrEmpty(context) ? Defines.APP_REGISTRY_PATH : Defines.APP_REGISTRY_PATH + context;

            RegistryKey regKeyAppRoot;
            try
            {
                regKeyAppRoot = Registry.CurrentUser.CreateSubKey(regPath);
            }
            catch (Exception ex)
            {
                return;
            }            

            using (regKeyAppRoot)
            {
                regKeyAppRoot.SetValue(Defines.REGISTRY_KEY_INCOMING, PluginImpl._urlIncoming);
                regKeyAppRoot.SetValue(Defines.REGISTRY_KEY_OUTGOING, PluginImpl._urlOutgoing);
                regKeyAppRoot.SetValue(Defines.REGISTRY_KEY_ESTABLISHED, PluginImpl._urlEstablished);
                regKeyAppRoot.SetValue(Defines.REGISTRY_KEY_CLEARED, PluginImpl._urlCleared);
                regKeyAppRoot.SetValue(Defines.REGISTRY_KEY_MISSED, PluginImpl._urlMissed);
                regKeyAppRoot.SetValue(Defines.REGISTRY_KEY_CURRENT_NAME, PluginImpl._currentUserName ?? string.Empty);
                regKeyAppRoot.SetValue(Defines.REGISTRY_KEY_CURRENT_NUMBER, PluginImpl._currentUserNumber ?? string.Empty);

                regKeyAppRoot.SetValue(Defines.REGISTRY_KEY_MINIMUM_DURATION, PluginImpl._minimumDuration);

                regKeyAppRoot.SetValue(Defines.REGISTRY_KEY_ONLY_EXTERN_INCOMING, PluginImpl._onlyExternIncoming ? "true" : "false");
                regKeyAppRoot.SetValue(Defines.REGISTRY_KEY_ONLY_EXTERN_OUTGOING, PluginImpl._onlyExternOutgoing ? "true" : "false");
                regKeyAppRoot.SetValue(Defines.REGISTRY_KEY_ONLY_EXTERN_ESTABLISHED, PluginImpl._onlyExternEstablished ? "true" : "false");
                regKeyAppRoot.SetValue(Defines.REGISTRY_KEY_ONLY_EXTERN_CLEARED, PluginImpl._onlyExternCleared ? "true" : "false");
                regKeyAppRoot.SetValue(Defines.REGISTRY_KEY_ONLY_EXTERN_MISSED, PluginImpl._onlyExternMissed ? "true" : "false");

                regKeyAppRoot.SetValue(Defines.REGISTRY_KEY_NUMBER_FORMAT, PluginImpl._numberFormat);
            }
        }

        public static void DeleteValues(String context)
        {
            // Returning on an empty context means the base key itself is never deleted.
            if (string.IsNullOrEmpty(context))
                return;

            var regPath = Defines.APP_REGISTRY_PATH;
            try
            {
                using (var regKeyAppRoot = Registry.CurrentUser.OpenSubKey(regPath, true))
                {
                    if (regKeyAppRoot != null)
                    {
                        // Deletes the child of the base key named by context, together with all of
                        // its subkeys and values.
                        regKeyAppRoot.DeleteSubKeyTree(context);
                    }
                }
            }
            catch(Exception ex)
            {
            }
        }

        /// <summary>
        /// Legacy: Client Setting
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetLegacyClientSetting(string key)
        {
            // Builds the path "Software\<company>\<product>" from the values SetWhitelabelInfo
            // stored. A missing key or value yields an empty string.
            var legacyRegistration = "Software\\" + Defines.WhitelabelCompanyNameShort + "\\" + Defines.WhitelabelProductName;
            var propertyValue = String.Empty;
            try
            {
                using (var regKeyAppRoot = Registry.CurrentUser.OpenSubKey(legacyRegistration))
                {
                    if (regKeyAppRoot != null)
                        propertyValue = (string)(regKeyAppRoot.GetValue(key) ?? string.Empty);
                }
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
            return propertyValue;
        }
    }
}
