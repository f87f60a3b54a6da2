/*
 * Metadata a plugin reports about itself; PluginManager keeps a typed copy per PluginId.
 */
namespace PluginBase
{
  public class PluginInfo
  {
    public PluginInfo()
    {}

    /// <summary>
    /// Copies every field, but the copy always ends with Type Unknown because the later assignment
    /// overwrites the copied value. PluginManager sets Type right after copying. Icon is copied by
    /// reference, so both objects share one array.
    /// </summary>
    public PluginInfo(PluginInfo pluginInfo)
    {
      Type = pluginInfo.Type;
      PluginId = pluginInfo.PluginId;
      Name = pluginInfo.Name;
      InterfaceVersion = pluginInfo.InterfaceVersion;
      Capabilities = pluginInfo.Capabilities;
      Author = pluginInfo.Author;
      Date = pluginInfo.Date;
      Version = pluginInfo.Version;
      Description = pluginInfo.Description;
      Type = Plugin.PluginType.Unknown;  // PluginType wird von der NODE.NET - App gesetzt, da nicht vom Plugin gesetzt
      Icon = pluginInfo.Icon;
    }

    public Plugin.PluginType Type { get; set; }
    public string PluginId { get; set; }
    public string Name { get; set; }
    public int InterfaceVersion { get; set; }
    public int Capabilities { get; set; }
    public string Author { get; set; } = string.Empty;
    public string Date { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public byte[] Icon { get; set; }
  }
}
