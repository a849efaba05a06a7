/*
 * Declares COM interop types for a control: a tick event delegate with a string argument, status
 * and entitlement enumerations, and the control's default interface, which joins the method and
 * event interfaces and names its coclass.
 */
namespace ObveTia
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Kept out of COM; Print arrives as a BSTR and is marshaled to a managed string.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DDratefenCtrlEvents_OnTickEventHandler([MarshalAs(UnmanagedType.BStr)] string Print);

    public enum eStatus
    {
        eNotAuthenticated,
        eAuthenticated,
        /// <summary>
        /// Stream values start at 100, so 100 to 103 stay apart from the authentication values 0
        /// and 1.
        /// </summary>
        eStreamConnectFail = 100,
        eStreamReconnectFail,
        eStreamReconnectSuccess,
        eStreamConnectOK,
    }

    public enum tagEntitlementFlags
    {
        /// <summary>
        /// Each nonzero value is one bit, so entitlements combine with OR and are tested with AND;
        /// 1 | 8 gives 9, futures plus streaming quotes.
        /// </summary>
        eNoEntitlements = 0,
        eFuturesEntitled = 1,
        eACTIVE_TRADER = 2,
        eNASDAQ_UA = 4,
        eSTREAMING_QUOTES = 8,
        eSNAP_NASDAQ_LEVEL2 = 0x10,
        eSTREAMING_CHARTS = 0x20,
        eSTREAMING_NASDAQ_LEVEL2 = 0x40,
        eTIME_AND_SALES = 0x80,
        eDT_ENABLED = 0x100,
        eDT_OPTED_IN = 0x200,
        eHAS_NETBENEFITS = 0x400,
        eHAS_ANNUITY = 0x800,
        eWEALTH_LAB0 = 0x1000,
        eWEALTH_LAB1 = 0x2000,
        eWEALTH_LAB2 = 0x4000,
        eWEALTH_LAB3 = 0x8000,
        eWEALTH_LAB4 = 0x10000,
        eWEALTH_LAB5 = 0x20000,
        eWEALTH_LAB6 = 0x40000,
        eATP_BETA_ENTITLEMENT = 0x80000,
        eIM_ENTITLED = 0x100000,
        eVOIP_ENTITLED = 0x200000,
        eRTQ = 0x400000,
        /// <summary>
        /// The highest bit, 0x800000, fits easily in the int base type.
        /// </summary>
        eHAS_USER_ID = 0x800000,
    }

    /// <summary>
    /// The control's default interface: its methods with its events.
    /// </summary>
    [ComImport]
    [Guid("469F478A-2EFC-4057-91C7-0FC7EA404BA7")]
    [CoClass(typeof(DratefenCtrlClass))]
    public interface DratefenCtrl : _DDratefenCtrl, _DDratefenCtrlEvents_Event
    {
    }

    /// <summary>
    /// Event side of the control; the event provider adds and removes handlers through its own
    /// add_ and remove_ methods.
    /// </summary>
    [ComVisible(false)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface _DDratefenCtrlEvents_Event
    {
    }
}
