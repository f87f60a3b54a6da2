/*
 * Discovers plugins with MEF, records each one's PluginInfo by PluginId, and hands the export
 * factories to the phonebook and event managers. LoadPlugins must run before those managers can
 * find any plugin. It creates a short-lived instance of each plugin just to read its info. Plugins
 * exposes the live dictionary, so later loads change what callers already hold.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Reflection;

namespace PluginBase
{
  public class PluginManager
  {
    private readonly Dictionary< string, PluginInfo > _plugins = new();
    public Dictionary< string, PluginInfo > Plugins => _plugins;

    private CompositionContainer _container;
    [ImportMany( typeof(IPhonebookConnector) )]
    private IEnumerable<ExportFactory<IPhonebookConnector>> _phonebookPlugins;
    [ImportMany( typeof(IEventConnector) )]
    private IEnumerable<ExportFactory<IEventConnector>> _eventPlugins;
    private Dictionary<string, object> _pluginInstances = new();
   
    public PhonebookPluginManager PhonebookPluginManager {get;}

    public EventPluginManager EventPluginManager { get; }
    
    public PluginManager(string whitelabelCompanyNameShort, string whitelabelProductName)
    {
      PhonebookPluginManager = new PhonebookPluginManager(whitelabelCompanyNameShort, whitelabelProductName);
      EventPluginManager = new EventPluginManager(whitelabelCompanyNameShort, whitelabelProductName);
    }

    /// <summary>
    /// Builds a new dictionary on each call; with no match it is empty, not null.
    /// </summary>
    public Dictionary<string, PluginInfo> GetPluginsForType(Plugin.PluginType type)
    {
      Dictionary<string, PluginInfo> rv = new Dictionary<string, PluginInfo>();
      foreach (KeyValuePair<string, PluginInfo> pair in _plugins)
      {
        if (pair.Value.Type == type)
          rv.Add(pair.Key, pair.Value);
      }

      return rv;
    }

    /// <summary>
    /// Linear scan by PluginId that returns null when absent. The keys are PluginIds too, so this
    /// finds the same entry as an index lookup.
    /// </summary>
    public PluginInfo GetPlugin(string uniqueId)
    {
      foreach (KeyValuePair<string,PluginInfo> pair in _plugins)
      {
        if (pair.Value.PluginId == uniqueId)
          return pair.Value;
      }
      return null;
    }
    
    /// <summary>
    /// Returns the number of factories read, including duplicates of a PluginId, so it can exceed
    /// Plugins.Count. Any error while building the catalog returns 0 and leaves the managers
    /// without new factories.
    /// </summary>
    public int LoadPlugins(string pluginPath)
    {
      try
      {
        var dirPathes = Directory.GetDirectories(pluginPath);
        var catalog = new AggregateCatalog();
        foreach (var dirPath in dirPathes)
        {
          // For a folder plugins/Foo, only plugins/Foo/Foo.dll is cataloged when it exists.
          // Otherwise DirectoryCatalog scans all DLLs in the folder.
          if(File.Exists(dirPath+"/"+Path.GetFileName(dirPath)+".dll"))
          {
            Assembly ass = Assembly.LoadFrom(dirPath+"/"+Path.GetFileName(dirPath)+".dll");
            catalog.Catalogs.Add(new AssemblyCatalog(ass));
          }
          else catalog.Catalogs.Add(new DirectoryCatalog(dirPath));
        }
        _container = new CompositionContainer(catalog);
        // Fills the two ImportMany fields of this object.
        _container.ComposeParts(this);
      }
      catch (Exception)
      {
        return 0;
      }
      int rv = 0;
      foreach (ExportFactory<IPhonebookConnector> plugin in _phonebookPlugins)
      {
        // The export is disposed at the end of each iteration, and only the info copy is kept.
        using var export = plugin.CreateExport();
        PluginInfo info = new PluginInfo(export.Value.GetPluginInfo());
        info.Type = Plugin.PluginType.PhoneBookConnector;
        // A module loaded again, or another with the same PluginId, replaces the stored info.
        _plugins[info.PluginId] = info;
        ++rv;
      }
      PhonebookPluginManager.SetPlugins(_phonebookPlugins);

      foreach (ExportFactory<IEventConnector> plugin in _eventPlugins)
      {
        using var export = plugin.CreateExport();
        PluginInfo info = new PluginInfo(export.Value.GetPluginInfo());
        info.Type = Plugin.PluginType.EventConnector;
        _plugins[info.PluginId] = info;
        ++rv;
      }
      EventPluginManager.SetPlugins(_eventPlugins);
      return rv;
    }
  }
}
