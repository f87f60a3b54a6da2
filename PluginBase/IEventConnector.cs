/*
 * Contract an event connector exports; EventPluginManager forwards host events to these handlers,
 * one instance per context. Only the settings methods receive the context, while the handlers get
 * just the call or presence data.
 */
using System.Threading.Tasks;

namespace PluginBase
{
  public interface IEventConnector : IPlugin
  {
    Task OnIncomingCallAsync(EventConnectorCallInfo info);
    Task OnOutgoingCallAsync(EventConnectorCallInfo info);
    Task OnEstablishedCallAsync(EventConnectorCallInfo info);
    Task OnClearedCallAsync(EventConnectorCallInfo info);
    Task OnCancelledRingingAsync(EventConnectorCallInfo info);
    Task OnPresenceStateChangedAsync(EventConnectorPresenceInfo info);
    Task OnMyPresenceStateChangedAsync(EventConnectorPresenceInfo info);
    Task OnStartUpAsync();
    Task OnShutDownAsync();
    void OpenSettings(string context);
    void InitialzeSettings(string context);
  }
}
