/*
 * Direction of a call; CallDirectionUndefined (999) is the default in EventConnectorCallInfo.
 */
namespace PluginBase
{
  public enum EventConnectorCallDirection
  {
    Incoming = 0,
    Outgoing = 1,
    CallDirectionUndefined = 999
  }
}
