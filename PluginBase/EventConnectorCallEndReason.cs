/*
 * Reasons a call ended, carried in EventConnectorCallInfo.CallEndReason. The values run from 1 to
 * 15 with no gap. CallEndReasonUndefined sits apart at 999 and is what a call info holds until a
 * reason is set.
 */
namespace PluginBase
{
  public enum EventConnectorCallEndReason
  {
    CallEndReasonEndedByRefusal = 1,
    CallEndReasonEndedByLocalOrRemoteUser = 2,
    CallEndReasonEndedByCallerAbort = 3,
    CallEndReasonEndedByNoUser = 4,
    CallEndReasonEndedByCapabilityExchange = 5,
    CallEndReasonEndedByCallForwarded = 6,
    CallEndReasonEndedBySecurityDenial = 7,
    CallEndReasonEndedByRemoteBusy = 8,
    CallEndReasonEndedByUnreachable = 9,
    CallEndReasonEndedByTemporaryFailure = 10,
    CallEndReasonEndedByQ931Cause = 11,
    CallEndReasonEndedByOutOfService = 12,
    CallEndReasonEndedByCallCompletedElsewhere = 13,
    CallEndReasonEndedByLeavedConference = 14,
    CallEndReasonEndedByLocalBusy = 15,
    CallEndReasonUndefined = 999
  }
}
