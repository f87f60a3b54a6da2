/*
 * Turns telephony call events into background HTTP GET requests. Each call handler takes the URL
 * template set for its event, fills placeholder tokens with call details and hands the URL to
 * ExecuteRequest, which sends it on a detached task and never reports back to the caller. The
 * settings live in static fields, so every instance in the process shares one configuration.
 * Utils.LoadValues fills these fields from the registry during Init, and Utils.SaveValues writes
 * them back. Init must run before events arrive: until then every URL template is empty and each
 * handler returns at once.
 */
namespace SilentUrlEventConnector
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Threading.Tasks;

    using PluginBase;

    /// <summary>
    /// The MEF Export attribute lets a host that composes IEventConnector parts discover and create
    /// this class.
    /// </summary>
    [Export(typeof(IEventConnector))]
    public class PluginImpl : PluginLogger, IEventConnector
    {
        private readonly string _debugId = Guid.NewGuid().ToString();
        /// <summary>
        /// Prefixed to log messages so entries from this plugin can be told apart.
        /// </summary>
        private readonly string _moduleName = "Silent URL event connector";
        /// <summary>
        /// Guards Init so that a second call on the same instance does not reload the settings.
        /// </summary>
        private bool _isInitialized = false;
        /// <summary>
        /// Placeholder tokens that PrepareURL replaces inside the URL templates. string.Replace
        /// matches them literally and case-sensitively.
        /// </summary>
        public static readonly string CALLER_NAME = "%CALLER_NAME%";
        public static readonly string CALLER_NUMBER = "%CALLER_NUMBER%";
        public static readonly string CALLEE_NAME = "%CALLEE_NAME%";
        public static readonly string CALLEE_NUMBER = "%CALLEE_NUMBER%";
        public static readonly string CALL_ID = "%CALL_ID%";
        public static readonly string CALL_GUID = "%CALL_GUID%";
        public static readonly string DURATION = "%DURATION%";
        public static readonly string DIRECTION = "%DIRECTION%";
        /// <summary>
        /// Shared settings loaded by Utils.LoadValues. An empty URL template turns off the request
        /// for that event.
        /// </summary>
        public static string _numberFormat = string.Empty;
        public static string _urlIncoming = string.Empty;
        public static string _urlOutgoing = string.Empty;
        public static string _urlEstablished = string.Empty;
        public static string _urlMissed = string.Empty;
        public static string _urlCleared = string.Empty;
        /// <summary>
        /// Kept as a string and parsed on each cleared call. The default "3" stays if the registry
        /// value is blank.
        /// </summary>
        public static string _minimumDuration = "3";
        /// <summary>
        /// When these are not blank, they override info.MyNumber and info.MyName as the local party
        /// in PrepareURL.
        /// </summary>
        public static string _currentUserNumber;
        public static string _currentUserName;
        /// <summary>
        /// When a flag is true, calls with IsIntern set are skipped for that event.
        /// </summary>
        public static bool _onlyExternIncoming = false;
        public static bool _onlyExternOutgoing = false;
        public static bool _onlyExternEstablished = false;
        public static bool _onlyExternMissed = false;
        public static bool _onlyExternCleared = false;
        /// <summary>
        /// Numbers of this length or shorter count as internal extensions and are not formatted.
        /// With 4, "1234" is returned unchanged, but "12345" goes to the parser.
        /// </summary>
        private int _maxInternLength = 4;

        /// <summary>
        /// Set by SetLanguage and applied to the calling thread there.
        /// </summary>
        public static System.Globalization.CultureInfo Culture { get; set; } = null;

        public PluginImpl() : base()
        {
        }

        /// <summary>
        /// Initialize the plugin. [SYNC]
        /// </summary>
        /// <param name="context"></param>
        /// <param name="config"></param>
        public void Init(string context, Dictionary<string, object> config)
        {
            if (this._isInitialized)
                return;

            // Language
            config.TryGetValue("language", out var languageObj);
            var language = languageObj != null ? (string)languageObj : string.Empty;

            // Max intern length for phone number formatting
            config.TryGetValue("maxInternLength", out var maxInternLengthObj);
            // The config value must be a boxed int, because any other type makes this cast throw
            // InvalidCastException.
            this._maxInternLength = maxInternLengthObj != null ? (int)maxInternLengthObj : 4;

            // Language from config or legacy registration
            if (string.IsNullOrWhiteSpace(language))
            {
                // The language falls back to the registry path built from the whitelabel names.
                // SetWhitelabelInfo must therefore run before Init for this lookup to use the
                // right key.
                language = Utils.GetLegacyClientSetting(Defines.REG_KEY_LANGUAGE);
                if (!string.IsNullOrWhiteSpace(language))
                    this.SetLanguage(language);
                else
                    this.SetLanguage("deu"); // default
            }
            else
                this.SetLanguage(language);

            // Load settings
            Utils.LoadValues(context);

            // Set only after the settings are loaded, so a throw earlier in Init leaves a later
            // call free to try again.
            this._isInitialized = true;
        }

        /// <summary>
        /// Called when plugin is going to shutdown. Stop all background jobs. [SYNC]
        /// </summary>
        /// <param name="context"></param>
        public void Exit(string context)
        {
        }

        /// <summary>
        /// Called when plugin is de-initialized. Clean up resources and sessions. [SYNC]
        /// </summary>
        /// <param name="context"></param>
        public void Cleanup(string context)
        {
            // Deletes the registry subtree for this context, which removes the stored URLs and
            // flags.
            Utils.DeleteValues(context);
        }

        /// <summary>
        /// Set language used in plugin. [THREAD]
        /// </summary>
        /// <param name="languagecode">3 letter code (ISO 639)</param>
        public void SetLanguage(string languagecode)
        {
            // Maps the three-letter codes to neutral cultures. Any unknown code falls back to
            // German, the same as "deu".
            switch (languagecode)
            {
                case "deu":
                    Culture = new System.Globalization.CultureInfo("de");
                    break;
                case "enu":
                    Culture = new System.Globalization.CultureInfo("en");
                    break;
                case "fra":
                    Culture = new System.Globalization.CultureInfo("fr");
                    break;
                default:
                    Culture = new System.Globalization.CultureInfo("de");
                    break;
            }
            // Only the current thread's UI and formatting cultures change, so other threads keep
            // their own.
            System.Threading.Thread.CurrentThread.CurrentUICulture = Culture ?? System.Globalization.CultureInfo.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = Culture ?? System.Globalization.CultureInfo.CurrentCulture;
        }

        /// <summary>
        /// Set whitelabel info. [THREAD]
        /// </summary>
        /// <param name="whitelabelCompanyNameShort"></param>
        /// <param name="whitelabelProductName"></param>
        public void SetWhitelabelInfo(string whitelabelCompanyNameShort, string whitelabelProductName)
        {
            // These names build the legacy registry path that Utils.GetLegacyClientSetting reads.
            Defines.WhitelabelCompanyNameShort = whitelabelCompanyNameShort;
            Defines.WhitelabelProductName = whitelabelProductName;
        }

        /// <summary>
        /// Tells the host which kind of plugin this is by returning the EventConnector value.
        /// </summary>
        public Enum PluginType_8778DB2A_15FD_441E_AD47_B8DADE876F69()
        {
            return Plugin.PluginType.EventConnector;
        }

        /// <summary>
        /// Get plugin info.
        /// </summary>
        public PluginInfo GetPluginInfo()
        {
            // Name and Description both come from the same localized resource. Capabilities
            // combines the two connector flags into one int.
            return new PluginInfo
            {
                Name = Language.GetString("Common_Name"),
                Description = Language.GetString("Common_Name"),
                Author = "QuaroLin GmbH",
                Date = "14.02.2024",
                Version = "1.0.5",
                InterfaceVersion = 1,
                PluginId = "935FB7B9-DB92-4B86-BDC2-329D005F6D68",
                Capabilities = (int)(EventConnectorCaps.IsDefaultActive | EventConnectorCaps.InitialzeSettingsWhenCreated),
                Icon = GetIcon()
            };
        }

        /// <summary>
        /// Reads the embedded PNG resource. It returns null when the resource is missing or when
        /// anything throws, so PluginInfo.Icon may be null.
        /// </summary>
        private byte[] GetIcon()
        {
            try
            {
                using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("SilentUrlEventConnector.Resources.icon.png"))
                {
                    if (stream == null)
                        return null;

                    // The buffer is sized to the whole resource length, and one Read call fills
                    // it.
                    byte[] buffer = new byte[stream.Length];
                    stream.Read(buffer, 0, buffer.Length);
                    return buffer;
                }
            }
            catch { /* ignore */ }
            return null;
        }

        /// <summary>
        /// Event handler for: OnIncomingCallAsync
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public async Task OnIncomingCallAsync(EventConnectorCallInfo info)
        {
            // The work runs on a thread-pool task. The returned Task completes once the request
            // has been started, not when it finishes, because ExecuteRequest does not wait.
            await Task.Run(() =>
            {
                // Every call handler keeps the same order: intern filter, then the empty-template
                // check, then token substitution, then sending.
                if (info.IsIntern && _onlyExternIncoming)
                {
                    return; // event wird ignoriert
                }

                var url = PluginImpl._urlIncoming;
                if (url == string.Empty)
                    return;

                // PrepareURL works on a local copy, so the shared template stays untouched for
                // later calls.
                this.PrepareURL(ref url, info);

                // A URL that is blank or whitespace after substitution is not sent.
                if (!string.IsNullOrWhiteSpace(url))
                {
                    try
                    {
                        this.ProcessURL(url);
                    }
                    catch (Exception ex)
                    {
                        // Only exceptions thrown synchronously by ProcessURL reach this catch.
                        // Failures of the HTTP request itself are logged inside ExecuteRequest.
                        this.Log(this._moduleName + ": Error on event 'IncomingCall'. Wrong URL: " + url);
                    }
                }
            });
        }

        /// <summary>
        /// Event handler for: OnOutgoingCallAsync
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public async Task OnOutgoingCallAsync(EventConnectorCallInfo info)
        {
            await Task.Run(() =>
            {
                // Same flow as the incoming handler, but it uses the outgoing template and flag.
                if (info.IsIntern && _onlyExternOutgoing) return;

                var url = PluginImpl._urlOutgoing;
                if (url == string.Empty)
                    return;

                this.PrepareURL(ref url, info);

                if (!string.IsNullOrWhiteSpace(url))
                {
                    try
                    {
                        this.ProcessURL(url);
                    }
                    catch (Exception ex)
                    {
                        this.Log(this._moduleName + ": Error on event 'OutgoingCall'. Wrong URL: " + url);
                    }
                }
            });
        }

        /// <summary>
        /// Event handler for: OnEstablishedCallAsync
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public async Task OnEstablishedCallAsync(EventConnectorCallInfo info)
        {
            await Task.Run(() =>
            {
                // Same flow, using the established-call template and flag.
                if (info.IsIntern && _onlyExternEstablished) return;

                var url = PluginImpl._urlEstablished;
                if (url == string.Empty)
                    return;

                this.PrepareURL(ref url, info);

                if (!string.IsNullOrWhiteSpace(url))
                {
                    try
                    {
                        this.ProcessURL(url);
                    }
                    catch (Exception ex)
                    {
                        this.Log(this._moduleName + ": Error on event 'EstablishedCall'. Wrong URL: " + url);
                    }
                }
            });
        }

        /// <summary>
        /// Event handler for: OnClearedCallAsync
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public async Task OnClearedCallAsync(EventConnectorCallInfo info)
        {
            await Task.Run(() =>
            {
                //skip call if minimun duration is not achieved
                try
                {
                    // With the default "3", a call with Duration 2 is skipped, but one with
                    // Duration 3 goes on. A value of zero or less turns the check off. A
                    // non-numeric value throws here; the catch logs it and the event goes on
                    // unchecked.
                    int minDuration = Convert.ToInt32(PluginImpl._minimumDuration);
                    if(minDuration > 0)
                    {
                        if (info.Duration < minDuration)
                        {
                            this.Log(this._moduleName + ": Minimum call duration not achieved. Ignoring OnClearedCall-Event");
                            return;
                        }
                    }
                }
                catch(Exception ex)
                {
                    this.Log(this._moduleName + ": Error converting minimum duration value: " + PluginImpl._minimumDuration);
                }

                // The intern filter applies only after the duration check has passed.
                if(info.IsIntern && _onlyExternCleared) return;

                var url = PluginImpl._urlCleared;
                if (url == string.Empty)
                    return;

                this.PrepareURL(ref url, info);

                if (!string.IsNullOrWhiteSpace(url))
                {
                    try
                    {
                        this.ProcessURL(url);
                    }
                    catch (Exception ex)
                    {
                        this.Log(this._moduleName + ": Error on event 'ClearedCall'. Wrong URL: " + url);
                    }
                }
            });
        }

        /// <summary>
        /// Event handler for: OnCancelledRingingAsync
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public async Task OnCancelledRingingAsync(EventConnectorCallInfo info)
        {
            await Task.Run(() =>
            {
                // A cancelled ringing uses the "missed" template and flag.
                if (info.IsIntern && _onlyExternMissed) return;
                
                var url = PluginImpl._urlMissed;
                if (url == string.Empty)
                    return;

                this.PrepareURL(ref url, info);

                if (!string.IsNullOrWhiteSpace(url))
                {
                    try
                    {
                        this.ProcessURL(url);
                    }
                    catch (Exception ex)
                    {
                        this.Log(this._moduleName + ": Error on event 'CancelledRinging'. Wrong URL: " + url);
                    }
                }
            });
        }

        /// <summary>
        /// Event handler for: OnPresenceStateChangedAsync
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public async Task OnPresenceStateChangedAsync(EventConnectorPresenceInfo info)
        {
            // Presence, startup and shutdown events are accepted but do nothing.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Event handler for: OnMyPresenceStateChangedAsync
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public async Task OnMyPresenceStateChangedAsync(EventConnectorPresenceInfo info)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Event handler for: OnStartUpAsync
        /// </summary>
        /// <returns></returns>
        public async Task OnStartUpAsync()
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// Event handler for: OnShutDownAsync
        /// </summary>
        /// <returns></returns>
        public async Task OnShutDownAsync()
        {
            await Task.CompletedTask;
        }


        /// <summary>
        /// ShowDialog is modal, so the calling thread blocks until the settings dialog closes.
        /// </summary>
        public void OpenSettings(string context)
        {
            Log(_moduleName + ": OpenSettings called (" + context + ")");
            var dlg = new OptionsDlg(context);
            dlg.ShowDialog();
        }

        public void InitialzeSettings(string context)
        {
            // Writes the current static values to the registry for this context, creating the key
            // if needed.
            Utils.SaveValues(context);
        }
        /// <summary>
        /// For incoming calls, the remote party (info.CallerName/CallerNumber) is the caller and
        /// the local user is the callee. For any other direction, the roles swap. The local user is
        /// _currentUserName/_currentUserNumber when they are not blank, otherwise
        /// info.MyName/MyNumber. Example: on an outgoing call with _currentUserNumber "200" and
        /// info.CallerNumber "+4930123456", %CALLER_NUMBER% becomes "200" (its length 3 is at most
        /// 4, so it is not formatted), and %CALLEE_NUMBER% becomes "%2B4930123456".
        /// </summary>
        private void PrepareURL(ref string url, EventConnectorCallInfo info)
        {
            var callerName = info.CallDirection == EventConnectorCallDirection.Incoming ? info.CallerName : !string.IsNullOrWhiteSpace(_currentUserName) ? _currentUserName : info.MyName;
            // Only the caller number goes through FormatPhoneNumber; the callee number is inserted
            // as is.
            var callerNumber = FormatPhoneNumber(info.CallDirection == EventConnectorCallDirection.Incoming ? info.CallerNumber : !string.IsNullOrWhiteSpace(_currentUserNumber) ? _currentUserNumber : info.MyNumber);
            var calleeName = info.CallDirection == EventConnectorCallDirection.Incoming ? !string.IsNullOrWhiteSpace(_currentUserName) ? _currentUserName : info.MyName :  info.CallerName;
            var calleeNumber = info.CallDirection == EventConnectorCallDirection.Incoming ? !string.IsNullOrWhiteSpace(_currentUserNumber) ? _currentUserNumber : info.MyNumber : info.CallerNumber;
            // Names and numbers are percent-escaped with Uri.EscapeDataString so they are safe
            // inside query strings. The ID, GUID, duration and direction are inserted without
            // escaping.
            url = url.Replace(CALLER_NAME, Uri.EscapeDataString(callerName ?? string.Empty));
            url = url.Replace(CALLER_NUMBER, Uri.EscapeDataString(callerNumber));
            url = url.Replace(CALLEE_NAME, Uri.EscapeDataString(calleeName ?? string.Empty));
            url = url.Replace(CALLEE_NUMBER, Uri.EscapeDataString(calleeNumber ?? string.Empty));
            url = url.Replace(CALL_ID, Convert.ToString(info.CallId));
            url = url.Replace(CALL_GUID, info.UniqueCallId);
            url = url.Replace(DURATION, Convert.ToString(info.Duration));
            // Convert.ToString on the enum inserts its member name, such as "Incoming".
            url = url.Replace(DIRECTION, Convert.ToString(info.CallDirection));
        }

        private void ProcessURL(string url)
        {
            ExecuteRequest(url);
        }
        /// <summary>
        /// Logs the URL, then starts a detached task and returns at once. Nothing awaits the task,
        /// so its outcome shows only in the log.
        /// </summary>
        private void ExecuteRequest(string url)
        {
            Log("Requesting URL: " + url);

            // Fire and Forget
            _ = Task.Run(async () =>
            {
                try
                {
                    // A new HttpClient is created and disposed for each request.
                    using (var httpClient = new System.Net.Http.HttpClient())
                    using (var request = new System.Net.Http.HttpRequestMessage())
                    {
                        request.Method = new System.Net.Http.HttpMethod("GET");
                        // A malformed URI throws here and is caught and logged below, together
                        // with the URL.
                        request.RequestUri = new Uri(url, UriKind.RelativeOrAbsolute);
                        // ResponseHeadersRead completes once the headers arrive, so the response
                        // body is never read.
                        var response = await httpClient.SendAsync(request, System.Net.Http.HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                        // Status codes 200 through 399 are logged as success, so a 3xx response
                        // counts as succeeded.
                        if ((int)response.StatusCode >= 200 && (int)response.StatusCode < 400)
                        {
                            Log($"Request succeeded: {response.StatusCode} {response.ReasonPhrase ?? string.Empty}");
                        }
                        else
                        {
                            Log($"Request failed: {response.StatusCode} {response.ReasonPhrase ?? string.Empty} ({url})");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log($"Request failed: {ex.Message} ({url})");
                }
            });
        }

        /// <summary>
        /// Returns an empty string for null. Numbers no longer than _maxInternLength come back
        /// unchanged. Longer ones are parsed and, if valid, rewritten into the number-format
        /// pattern. Invalid or unparsable numbers come back as given, and parse errors are only
        /// logged.
        /// </summary>
        private string FormatPhoneNumber(string callerNumber)
        {
            if (callerNumber == null)
                return string.Empty;

            if (callerNumber.Length <= this._maxInternLength)
                return callerNumber;

            String formatedNumber = callerNumber;

            try
            {
                PhoneNumbers.PhoneNumber phonenr;

                // A leading "+" is parsed as international with no default region. Anything else
                // is parsed as a German number with region "DE".
                if (callerNumber.Substring(0, 1) == "+")
                {
                    phonenr = PhoneNumbers.PhoneNumberUtil.GetInstance().Parse(callerNumber, null);
                }
                else
                {
                    phonenr = PhoneNumbers.PhoneNumberUtil.GetInstance().Parse(callerNumber, "DE");
                }

                if (PhoneNumbers.PhoneNumberUtil.GetInstance().IsValidNumber(phonenr))
                {
                    // Splits the national significant number at the destination-code length: the
                    // first part becomes the area code and the rest the subscriber number.
                    var nationalDestinationCode = PhoneNumbers.PhoneNumberUtil.GetInstance().GetNationalSignificantNumber(phonenr).Substring(0, PhoneNumbers.PhoneNumberUtil.GetInstance().GetLengthOfNationalDestinationCode(phonenr));
                    var number = PhoneNumbers.PhoneNumberUtil.GetInstance().GetNationalSignificantNumber(phonenr).Substring(PhoneNumbers.PhoneNumberUtil.GetInstance().GetLengthOfNationalDestinationCode(phonenr));

                    // An empty configured pattern falls back to the default format from Defines.
                    formatedNumber = !string.IsNullOrEmpty(_numberFormat) ? _numberFormat : Defines.REGISTRY_KEY_NUMBER_FORMAT_DEFAULT;

                    // Every uppercase C, A and N in the pattern is a token. The inserted values
                    // are digits, so later replacements cannot match them. With country code 49,
                    // area code 30 and number 1234567, the pattern "C A N" gives "49 30 1234567".
                    formatedNumber = formatedNumber.Replace("C", phonenr.CountryCode.ToString());
                    formatedNumber = formatedNumber.Replace("A", nationalDestinationCode);
                    formatedNumber = formatedNumber.Replace("N", number);
                }
            }
            catch (PhoneNumbers.NumberParseException ex)
            {
                Log(this._moduleName + ": Fehler beim Parsen der Nummer: " + ex.Message);
            }
            catch(Exception ex)
            {
                Log(this._moduleName + ": FormatPhoneNumber Fehler: " + ex.Message);
            }

            return formatedNumber;
        }
    }
}
