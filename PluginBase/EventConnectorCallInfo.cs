/*
 * Data passed to each call handler of IEventConnector. Unset fields keep fixed defaults that a
 * handler can check for: empty strings, CallId -1, DateTime.MinValue for all three times, and the
 * Undefined member of both enums. Duration starts at 0.
 */
using System;

namespace PluginBase
{
  public class EventConnectorCallInfo
  {
    public string MyNumber { get; set; } = string.Empty;
    public string MyName { get; set; } = string.Empty;
    public string CallerNumber { get; set; } = string.Empty;
    public string CallerName { get; set; } = string.Empty;
    public int CallId { get; set; } = -1;
    public string UniqueCallId { get; set; } = string.Empty;
    public DateTime CallConnectedTime { get; set; } = DateTime.MinValue;
    public DateTime CallStartTime { get; set; } = DateTime.MinValue;
    public DateTime CallEndTime { get; set; } = DateTime.MinValue;
    public int Duration { get; set; }
    public EventConnectorCallDirection CallDirection { get; set; } = EventConnectorCallDirection.CallDirectionUndefined;
    public EventConnectorCallEndReason CallEndReason { get; set; } = EventConnectorCallEndReason.CallEndReasonUndefined;
    public Boolean IsIntern { get; set; }
  }
}
