/*
 * Routes phonebook reads, edits, settings and lifecycle calls to phonebook connector plugins,
 * holding one plugin instance per context string. GetInstance reuses the cached export for a
 * context or creates one from the factories given by SetPlugins, and Cleanup disposes and forgets
 * it. Methods with a result return null or false when no plugin matches. Callers therefore cannot
 * tell that case from a plugin's own null or false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace PluginBase
{
  public class PhonebookPluginManager 
  {
    public PhonebookPluginManager(String whitelabelCompanyNameShort, String whitelabelProductName)
    {
      _whitelabelCompanyNameShort = whitelabelCompanyNameShort;
      _whitelabelProductName = whitelabelProductName;
    }

    /// <summary>
    /// Factories come from PluginManager.LoadPlugins; before that, every uncached lookup yields
    /// null.
    /// </summary>
    internal void SetPlugins(IEnumerable<ExportFactory<IPhonebookConnector>> plugins)
    {
      _plugins = plugins;
    }

    private IPhonebookConnector? GetInstance(string pluginId, string context)
    {
      // A cached instance is returned without checking pluginId, because the key is the context
      // alone.
      if ( _pluginInstances.TryGetValue(context, out ExportLifetimeContext<IPhonebookConnector> plugin) )
        return plugin.Value;
      if(_plugins != null )
        foreach(ExportFactory<IPhonebookConnector> epf in _plugins)
       {
        // A new export is created for each factory tried until one matches pluginId; the others
        // are released again.
        ExportLifetimeContext<IPhonebookConnector> export = epf.CreateExport();
        IPhonebookConnector? instance = export.Value;
        // Creation stops at the first factory whose plugin reports this PluginId.
        if (instance != null &&  instance.GetPluginInfo()!.PluginId == pluginId)
        {
          // Keeping the lifetime context lets Cleanup dispose the instance. The constructor's
          // whitelabel values are applied before the instance is returned.
          _pluginInstances[context] = export;
          instance.SetWhitelabelInfo(_whitelabelCompanyNameShort, _whitelabelProductName);
          return instance;
        }
        export.Dispose();
      }
      return null;
    }

    public PluginInfo GetPluginInfo(string pluginId, string context)
    {
      IPhonebookConnector? plugin = GetInstance( pluginId, context);
      return (plugin != null) ? plugin.GetPluginInfo() : null;
    }

    public List<PhonebookEntry> GetList(string pluginId, string context, bool firstChunk)
    {
      IPhonebookConnector plugin = GetInstance( pluginId, context);
      // GetList passes firstChunk through and returns null when no plugin matches.
      return (plugin != null) ? plugin.GetList(context, firstChunk) : null;
    }

    public void OpenSettings(string pluginId, string context)
    {
      IPhonebookConnector plugin = GetInstance( pluginId, context);
      if (plugin != null)
        plugin.OpenSettings(context);
    }

    public Boolean DeleteEntry(string pluginId, string context, int id)
    {
      IPhonebookConnector plugin = GetInstance(pluginId, context);
      // False here means either no matching plugin or a false answer from the plugin.
      return (plugin != null) ? plugin.DeleteEntry(context, id) : false;
    }

    public Boolean UpdateEntry(string pluginId, string context, PhonebookEntry entry)
    {
      IPhonebookConnector plugin = GetInstance(pluginId, context);
      return (plugin != null) ? plugin.UpdateEntry(context, entry) : false;
    }

    public PhonebookEntry CreateEntry(string pluginId, string context, PhonebookEntry entry)
    {
      IPhonebookConnector plugin = GetInstance(pluginId, context);
      return (plugin != null) ? plugin.CreateEntry(context, entry) : null;
    }

    public void SetWhitelabelInfo(string pluginId, string context, string whitelabelCompanyNameShort, string whitelabelProductName)
    {
      IPhonebookConnector plugin = GetInstance(pluginId, context);
      if (plugin != null)
        plugin.SetWhitelabelInfo(whitelabelCompanyNameShort, whitelabelProductName);
    }

    public void SetLanguage(string pluginId, string context, string languagecode)
    {
      IPhonebookConnector plugin = GetInstance(pluginId, context);
      if (plugin != null)
        plugin.SetLanguage(languagecode);
    }

    public void Init(string pluginId, string context, Dictionary<string, object> config)
    {
      IPhonebookConnector plugin = GetInstance(pluginId, context);
      if (plugin != null)
        plugin.Init(context, config);
    }

    public void Exit(string pluginId, string context)
    {
      IPhonebookConnector plugin = GetInstance( pluginId, context);
      if (plugin != null)
        plugin.Exit(context);
    }

    public void Cleanup(string pluginId, string context)
    {
      IPhonebookConnector plugin = GetInstance( pluginId, context);
      if ( plugin != null )
      {
        plugin.Cleanup(context);
        // Disposed only after plugin.Cleanup has run, then removed so the next call for this
        // context creates a fresh instance. An uncached context gets an instance created just for
        // this call.
        _pluginInstances[context].Dispose();
        _pluginInstances.Remove(context);
      }
    }

    public String SetLoggerCallback(string pluginId, string context, Plugin.LoggerCallBack callback = null)
    {
      IPhonebookConnector plugin = GetInstance( pluginId, context);
      // Null means no plugin matched.
      return (plugin != null) ? plugin.SetLoggerCallback(context, callback) : null;
    }

    private IEnumerable<ExportFactory<IPhonebookConnector>>? _plugins;
    /// <summary>
    /// Keyed by context alone, with one export per context.
    /// </summary>
    private readonly Dictionary< string, ExportLifetimeContext<IPhonebookConnector>> _pluginInstances = new();
    private string _whitelabelCompanyNameShort;
    private string _whitelabelProductName;
  }
}
