/*
 * Presence change passed to the presence handlers; State defaults to -1.
 */
namespace PluginBase
{
  public class EventConnectorPresenceInfo
  {
    public string Jid { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public int State { get; set; } = -1;
  }
}
