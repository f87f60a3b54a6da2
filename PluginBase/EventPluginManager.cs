/*
 * Routes call, presence, lifecycle and settings events to event connector plugins, keeping one
 * live plugin instance per context string. Every public method first resolves the instance through
 * GetInstance, then forwards the call. GetInstance either reuses a cached export or creates one
 * from the factories supplied by SetPlugins. When no plugin matches, the method does nothing or
 * returns null. Cleanup is the only step that ends an instance: it disposes the export and drops
 * it from the cache, so the next call for that context starts a fresh instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace PluginBase
{
public class EventPluginManager
  {
    public EventPluginManager(String whitelabelCompanyNameShort, String whitelabelProductName)
    {
      _whitelabelCompanyNameShort = whitelabelCompanyNameShort;
      _whitelabelProductName = whitelabelProductName;
    }

    /// <summary>
    /// PluginManager.LoadPlugins supplies the factories, and until then every lookup of an uncached
    /// context yields null. No instance is created here.
    /// </summary>
    internal void SetPlugins(IEnumerable<ExportFactory<IEventConnector>> plugins)
    {
      _plugins = plugins;
    }

    private IEventConnector? GetInstance(string pluginId, string context)
    {
      // The cache is keyed by context alone: if context "A" already holds plugin X, a call with
      // pluginId Y and context "A" still gets X.
      if (_pluginInstances.TryGetValue(context, out ExportLifetimeContext<IEventConnector> plugin))
        return plugin.Value;
      if(_plugins != null ) 
        foreach(ExportFactory<IEventConnector> epf in _plugins)
        {
          // Each factory creates a new export just to read its id; the ones that do not match are
          // released again.
          ExportLifetimeContext<IEventConnector> export = epf.CreateExport();
          IEventConnector? instance = export.Value;
          // The first factory whose plugin reports a matching PluginId wins, and the loop stops
          // there.
          if (instance != null && instance.GetPluginInfo()!.PluginId == pluginId)
          {
            // The lifetime context is kept, not just its value, so Cleanup can dispose it later.
            _pluginInstances[context] = export;
            // A new instance gets the constructor's whitelabel values before any forwarded call
            // reaches it.
            instance.SetWhitelabelInfo(_whitelabelCompanyNameShort, _whitelabelProductName);
            return instance;
          }
          export.Dispose();
        }
      return null;
    }

    public PluginInfo GetPluginInfo(string pluginId, string context)
    {
      IEventConnector? plugin = GetInstance( pluginId, context);
      // Returns null when no plugin matches. The info comes straight from the plugin, unlike the
      // typed copies in PluginManager.Plugins.
      return (plugin != null) ? plugin.GetPluginInfo() : null;
    }
    
    /// <summary>
    /// Each event method awaits the plugin's handler, so an exception in the handler surfaces in
    /// the returned task. With no plugin, the task completes without doing anything.
    /// </summary>
    public async Task OnIncomingCallAsync(string pluginId, string context, EventConnectorCallInfo info)
    {
      IEventConnector? plugin = GetInstance(pluginId, context);
      if (plugin is not null)
        await plugin.OnIncomingCallAsync(info);
    }

    public async Task OnOutgoingCallAsync(string pluginId, string context, EventConnectorCallInfo info)
    {
      IEventConnector? plugin = GetInstance(pluginId, context);
      if (plugin is not null)
        await plugin.OnOutgoingCallAsync(info);
    }

    public async Task OnEstablishedCallAsync(string pluginId, string context, EventConnectorCallInfo info)
    {
      IEventConnector? plugin = GetInstance(pluginId, context);
      if (plugin is not null)
       await plugin.OnEstablishedCallAsync(info);
    }

    public async Task OnClearedCallAsync(string pluginId, string context, EventConnectorCallInfo info)
    {
      IEventConnector? plugin = GetInstance(pluginId, context);
      if (plugin is not null)
        await plugin.OnClearedCallAsync(info);
    }

    public async Task OnCancelledRingingAsync(string pluginId, string context, EventConnectorCallInfo info)
    {
      IEventConnector plugin = GetInstance(pluginId, context);
      if (plugin != null)
        await plugin.OnCancelledRingingAsync(info);
    }

    public async Task OnPresenceStateChangedAsync(string pluginId, string context, EventConnectorPresenceInfo info)
    {
      IEventConnector plugin = GetInstance(pluginId, context);
      if (plugin != null)
        await plugin.OnPresenceStateChangedAsync(info);
    }

    public async Task OnMyPresenceStateChangedAsync(string pluginId, string context, EventConnectorPresenceInfo info)
    {
      IEventConnector plugin = GetInstance(pluginId, context);
      if (plugin != null)
        await plugin.OnMyPresenceStateChangedAsync(info);
    }

    public async Task OnStartUpAsync(string pluginId, string context)
    {
      IEventConnector plugin = GetInstance(pluginId, context);
      if (plugin != null)
        await plugin.OnStartUpAsync();
    }

    public async Task OnShutDownAsync(string pluginId, string context)
    {
      IEventConnector plugin = GetInstance(pluginId, context);
      if (plugin != null)
        await plugin.OnShutDownAsync();
    }

    /// <summary>
    /// Unlike the event handlers, the settings calls also pass context on to the plugin.
    /// </summary>
    public void OpenSettings(string pluginId, string context)
    {
      IEventConnector plugin = GetInstance(pluginId, context);
      if (plugin != null)
        plugin.OpenSettings(context);
    }

    public void InitialzeSettings(string pluginId, string context)
    {
      IEventConnector plugin = GetInstance(pluginId, context);
      if (plugin != null)
        plugin.InitialzeSettings(context);
    }

    /// <summary>
    /// Overrides the whitelabel values set at creation, for this context's instance only.
    /// </summary>
    public void SetWhitelabelInfo(string pluginId, string context, string whitelabelCompanyNameShort, string whitelabelProductName)
    {
      IEventConnector plugin = GetInstance(pluginId, context);
      if (plugin != null)
        plugin.SetWhitelabelInfo(whitelabelCompanyNameShort, whitelabelProductName);
    }

    public void SetLanguage(string pluginId, string context, string languagecode)
    {
      IEventConnector plugin = GetInstance(pluginId, context);
      if (plugin != null)
        plugin.SetLanguage(languagecode);
    }

    public void Init(string pluginId, string context, Dictionary<string, object> config)
    {
      IEventConnector plugin = GetInstance(pluginId, context);
      if (plugin != null)
        plugin.Init(context, config);
    }

    public void Exit(string pluginId, string context)
    {
      IEventConnector plugin = GetInstance(pluginId, context);
      if (plugin != null)
        plugin.Exit(context);
    }

    /// <summary>
    /// Calls the plugin's Cleanup before disposing the export. A context with no instance yet gets
    /// one created first, which is then cleaned up.
    /// </summary>
    public void Cleanup(string pluginId, string context)
    {
      IEventConnector plugin = GetInstance(pluginId, context);
      if (plugin != null)
      {
        plugin.Cleanup(context);
        _pluginInstances[context].Dispose();
        // Removing the entry makes the next call for this context build a new instance.
        _pluginInstances.Remove(context);
      }
    }

    /// <summary>
    /// Returns null when no plugin matches, otherwise the plugin's answer; a null callback is
    /// passed through unchanged.
    /// </summary>
    public String SetLoggerCallback(string pluginId, string context, Plugin.LoggerCallBack callback = null)
    {
      IEventConnector plugin = GetInstance(pluginId, context);
      return (plugin != null) ? plugin.SetLoggerCallback(context, callback) : null;
    }

    private IEnumerable<ExportFactory<IEventConnector>>? _plugins;
    private readonly Dictionary<string, ExportLifetimeContext<IEventConnector>> _pluginInstances = new();
    private string _whitelabelCompanyNameShort;
    private string _whitelabelProductName;
  }
}
