using System.Collections.Generic;

namespace PluginBase
{
  /// <summary>
  /// Members shared by every module; the managers call these with the same context string they
  /// cache under.
  /// </summary>
  public interface IPlugin
  {
    PluginInfo GetPluginInfo();
    
    /// <summary>
    /// Set a callback function for Log Output instead of writing into 
    /// NODE.NET-i19n/Directory/NODE.NET-i19n.PluginName.Context.Log
    /// Overwriting allowed with subsequent call
    /// If callback is null the file will be used for logging
    /// </summary>
    /// <returns>string.Empty if no error occured, otherwise an error message</returns>
    string SetLoggerCallback(string context, Plugin.LoggerCallBack callback);

    /// <summary>
    /// Called by the managers as soon as an instance is created, before any other call.
    /// </summary>
    void SetWhitelabelInfo(string whitelabelCompanyNameShort, string whitelabelProductName);

    void SetLanguage(string languagecode);

    /// <summary>
    /// config is a free-form key/value map given by the host.
    /// </summary>
    void Init(string context, Dictionary<string, object> config);
    
    void Exit(string context);
    
    /// <summary>
    /// After Cleanup the managers forget the instance for that context.
    /// </summary>
    void Cleanup(string context);
  }
}
