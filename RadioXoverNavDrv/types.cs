using System;

namespace RadioXoverNavDrv
{
    /// <summary>
    /// Phone states as this driver tracks them; they are separate from the HFP CallStatus values.
    /// </summary>
    public enum StatusPhone
    {
        Idle,
        FirstCall,
        SecondDial,
        SecondCallConnected,
        CallConnected,
        CallWaiting,
        ConferenceCall
    }

    /// <summary>
    /// Values must follow the HFP order shown in the trailing comments, 0x00 to 0x08, because they
    /// rely on implicit numbering; inserting or reordering a member shifts every value after it.
    /// </summary>
    public enum CallStatus
    {
        HFP_NO_CALL,                                //0x00
        HFP_NOTCONNECTED_CALLINITIATED,             //0x01
        HFP_CALL_CONNECTED,                         //0x02
        HFP_CALL_CONNECTED_ONHOLD,                  //0x03
        HFP_CALLCONNECTED_ADDITIONALCALL_INITIATED, //0x04
        HFP_CALLCONNECTED_ADDITIONALCALL_REMOTEPARTYALERTED,  //0x05
        HFP_SECONDCALLACTIVE_FIRSTCALLONHOLD,       //0x06
        HFP_FIRSTCALLACTIVE_SECONDCALLONHOLD,       //0x07
        HFP_CONFERENCECALL                          //0x08
    }

    public enum Status1Call
    {
        Unknown,
        IN,
        OUT
    }

    public enum Action
    {
        HangUp,
        Answer,
        Dial,
        Reject,
        Switch
    }

    /// <summary>
    /// HMI texts of the driver; each name is its resource key.
    /// </summary>
    public enum EREG_HMI_STRINGS
    {
        HMI_INCOMING,
        HMI_CALL,
        HMI_CONNECTED,
        HMI_UNKNOWN
    }

    /// <summary>
    /// Call-event codes the shell forwards in the low word of the call state change's wParam.
    /// </summary>
    public enum WM_BTPhone_CallevtType
    {
        CCEVT_All_CONF = 0x08    // all calls joined in a conference, as CallStatus.HFP_CONFERENCECALL
    }

    public enum KeyNav
    {
        AcceptCc,
        RejectCc,
        UpSts,
        DownSts,
        LeftSts,
        RightSts,
        Redirect,
        Switch,
        Conference,
        EndSwitch,
        EndConference,
        IgnoreCc,
        DriveMeReception_ok,
        DriveMeReception_ko,
        MutePress,
        Idle
    }
}
