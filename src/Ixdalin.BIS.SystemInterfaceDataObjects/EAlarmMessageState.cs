/*
 * Alarm message states, which the state change callbacks report as an old and a new state.
 */
namespace Ixdalin.BIS.SystemInterfaceDataObjects
{
    public enum EAlarmMessageState
    {
        EALARM_MESSAGE_STATE_NEW,
        EALARM_MESSAGE_STATE_ACCEPTED,
        EALARM_MESSAGE_STATE_DELETED,
        EALARM_MESSAGE_STATE_TO_WORKFLOW
    }
}
