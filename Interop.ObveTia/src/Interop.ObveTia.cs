/*
 * Wraps an ActiveX control for managed callers. DratefenCtrlClass and _DDratefenCtrl pass each
 * method call to the control through IDispatch by DispId, and _DDratefenCtrlEvents is the dispatch
 * interface the control calls back on. To receive those callbacks,
 * _DDratefenCtrlEvents_EventProvider holds the control's IConnectionPointContainer, looks up the
 * connection point on the first handler added, and advises one new _DDratefenCtrlEvents_SinkHelper
 * for each added handler. Each sink stores its handler and its advise cookie, and invokes that
 * handler when the control calls the matching event method. Removing a handler unadvises the first
 * sink holding an equal delegate; the removal that empties the list, or Dispose, releases the
 * connection point so the next add looks it up again. Add, remove and Dispose share the list and
 * connection point and are serialized by locking on the provider instance.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace ObveTia
{

    /// <summary>
    /// Receives the control's dispatch calls for the five events and forwards each to at most one
    /// delegate. ClassInterface None means COM sees only the _DDratefenCtrlEvents implementation.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _DDratefenCtrlEvents_SinkHelper : _DDratefenCtrlEvents
    {
        /// <summary>
        /// Each sink serves a single subscription. The constructor nulls all five delegate fields,
        /// and the provider's add method then sets exactly one of them. The control calls every
        /// advised sink for every event, so a sink forwards only its one event and silently ignores
        /// calls for the other four. The fields are public so the provider can set them after
        /// Advise.
        /// </summary>
        public _DDratefenCtrlEvents_OnTickEventHandler m_OnTickDelegate;

        public _DDratefenCtrlEvents_OnLogEventHandler m_OnLogDelegate;

        public _DDratefenCtrlEvents_OnErrorEventHandler m_OnErrorDelegate;

        public _DDratefenCtrlEvents_OnResponseEventHandler m_OnResponseDelegate;

        public _DDratefenCtrlEvents_OnStatusEventHandler m_OnStatusDelegate;

        /// <summary>
        /// Cookie that Advise returned for this sink. Remove and Dispose hand it back to Unadvise
        /// to detach just this sink and no other. It stays 0 until Advise has succeeded.
        /// </summary>
        public int m_dwCookie;
        public void OnTick(string print)
        {
            // Reading the field once into a local means the null check and the call use the same
            // delegate, even if the field were reassigned between them.
            _DDratefenCtrlEvents_OnTickEventHandler onTickDelegate = this.m_OnTickDelegate;
            if (onTickDelegate != null)
            {
                // The handler runs on whichever thread the control's call arrives on. Any
                // exception it throws is not caught here and leaves OnTick.
                onTickDelegate(print);
            }
        }

        /// <summary>
        /// Forwards only when this sink was advised with a log handler. A sink created for any
        /// other event has a null log field and drops the call.
        /// </summary>
        public void OnLog(string message)
        {
            _DDratefenCtrlEvents_OnLogEventHandler onLogDelegate = this.m_OnLogDelegate;
            if (onLogDelegate != null)
            {
                onLogDelegate(message);
            }
        }

        /// <summary>
        /// Both arguments reach the handler unchanged and in the same order, message first, then
        /// number.
        /// </summary>
        public void OnError(string eMessage, int eNumber)
        {
            _DDratefenCtrlEvents_OnErrorEventHandler onErrorDelegate = this.m_OnErrorDelegate;
            if (onErrorDelegate != null)
            {
                onErrorDelegate(eMessage, eNumber);
            }
        }

        /// <summary>
        /// Passes the document string through untouched; a null BSTR from the control reaches the
        /// handler as null.
        /// </summary>
        public void OnResponse(string theDocument)
        {
            _DDratefenCtrlEvents_OnResponseEventHandler onResponseDelegate = this.m_OnResponseDelegate;
            if (onResponseDelegate != null)
            {
                onResponseDelegate(theDocument);
            }
        }

        /// <summary>
        /// The status is handed on as the eStatus it arrived as, with no range check, so a handler
        /// may receive a value that is not one of the named members.
        /// </summary>
        public void OnStatus(eStatus theStatus)
        {
            _DDratefenCtrlEvents_OnStatusEventHandler onStatusDelegate = this.m_OnStatusDelegate;
            if (onStatusDelegate != null)
            {
                onStatusDelegate(theStatus);
            }
        }

        /// <summary>
        /// Internal, so only code in this assembly, such as the provider, creates sinks. The
        /// assignments produce the same values the fields would have by default.
        /// </summary>
        internal _DDratefenCtrlEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnTickDelegate = null;
            this.m_OnLogDelegate = null;
            this.m_OnErrorDelegate = null;
            this.m_OnResponseDelegate = null;
            this.m_OnStatusDelegate = null;
        }
    }

    /// <summary>
    /// Supplies add and remove for the five events on top of the COM connection point protocol.
    /// Every add advises a separate sink, so a handler added twice gives two sinks with two
    /// cookies, and the control calls both. Init creates the list and connection point together,
    /// and they are dropped together, so outside the lock both are null or both are set.
    /// </summary>
    internal sealed class _DDratefenCtrlEvents_EventProvider : _DDratefenCtrlEvents_Event, IDisposable
    {

        /// <summary>
        /// Set once by the constructor and kept for the provider's whole life, so Init can look the
        /// connection point up again after it has been released.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;

        /// <summary>
        /// Sinks currently advised, in the order they were added. Remove scans from the front, so
        /// when duplicates exist the earliest matching sink is removed first.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;

        /// <summary>
        /// Null until the first add, and null again after the last sink is removed or after
        /// Dispose. The add methods treat null here as the signal to call Init.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Looks up the connection point by the GUID of _DDratefenCtrlEvents and starts an empty
        /// sink list. Only the add methods call it, with the lock held and no connection point set.
        /// </summary>
        private void Init()
        {
            IConnectionPoint connectionPoint = null;
            Guid riid = typeof(_DDratefenCtrlEvents).GUID;

            // A failing HRESULT from the ComTypes FindConnectionPoint is thrown as an exception.
            // In that case m_ConnectionPoint stays null, and the caller's finally still releases
            // the lock.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref riid, out connectionPoint);
            this.m_ConnectionPoint = connectionPoint;
            // Creating the list here, not in the constructor, keeps it paired with the connection
            // point: each fresh lookup gets a fresh, empty list.
            this.m_aEventSinkHelpers = new ArrayList();
        }

        /// <summary>
        /// Lock, obtain the connection point on first use, advise a new sink, then record its
        /// cookie and handler and append it to the list.
        /// </summary>
        public void add_OnTick(_DDratefenCtrlEvents_OnTickEventHandler value)
        {
            // Locking on the provider instance serializes every add, remove and Dispose, so the
            // list and connection point never change under a concurrent caller. Code elsewhere
            // that locks this same object also contends with them.
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _DDratefenCtrlEvents_SinkHelper sinkHelper = new _DDratefenCtrlEvents_SinkHelper();
                int dwCookie = 0;
                // Advise registers the sink with the control before the sink enters the list. If
                // Advise throws, the sink is discarded and the list is left as it was.
                this.m_ConnectionPoint.Advise(sinkHelper, out dwCookie);
                sinkHelper.m_dwCookie = dwCookie;
                // Only the tick field is set, so this sink ignores the control's calls for the
                // other four events.
                sinkHelper.m_OnTickDelegate = value;
                this.m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Finds the first sink whose tick delegate equals value, unadvises it, and releases the
        /// connection point if it was the only sink. Nothing happens when no sink matches, or when
        /// nothing has been added since the last release.
        /// </summary>
        public void remove_OnTick(_DDratefenCtrlEvents_OnTickEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    // count is read before the removal, so the later count <= 1 test means the
                    // list held only this sink. Example: with a tick sink and a log sink added,
                    // removing the tick handler sees count 2 and keeps the connection point.
                    // Removing the log handler afterwards sees count 1 and releases it.
                    int count = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    // An empty but non-null list, as after an Init whose first Advise threw, skips
                    // the loop entirely.
                    if (i < count)
                    {
                        while (true)
                        {
                            _DDratefenCtrlEvents_SinkHelper sinkHelper = (_DDratefenCtrlEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                            // Delegate equality compares target and method, so a different
                            // delegate instance that wraps the same method on the same object
                            // still matches. The null check skips sinks created for other events.
                            if (sinkHelper.m_OnTickDelegate != null && sinkHelper.m_OnTickDelegate.Equals(value))
                            {
                                // The loop breaks right after this removal, so the shifted indices
                                // are never used and at most one sink is removed per call.
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                // This sink was the last one. Release the connection point's
                                // runtime callable wrapper and null both fields, so the next add
                                // runs Init again.
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            i++;
                            // Reached the end without a match. The return happens inside try, so
                            // finally still exits the monitor.
                            if (i >= count)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same sequence as add_OnTick, but the new sink carries the log handler.
        /// </summary>
        public void add_OnLog(_DDratefenCtrlEvents_OnLogEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _DDratefenCtrlEvents_SinkHelper sinkHelper = new _DDratefenCtrlEvents_SinkHelper();
                int dwCookie = 0;
                this.m_ConnectionPoint.Advise(sinkHelper, out dwCookie);
                sinkHelper.m_dwCookie = dwCookie;
                sinkHelper.m_OnLogDelegate = value;
                this.m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same search as remove_OnTick, over the log field. Sinks for other events are passed over
        /// because their log field is null.
        /// </summary>
        public void remove_OnLog(_DDratefenCtrlEvents_OnLogEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    if (i < count)
                    {
                        while (true)
                        {
                            _DDratefenCtrlEvents_SinkHelper sinkHelper = (_DDratefenCtrlEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                            if (sinkHelper.m_OnLogDelegate != null && sinkHelper.m_OnLogDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            i++;
                            if (i >= count)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same as add_OnTick for the error handler. The list can hold sinks of all five kinds at
        /// once, each with its own cookie.
        /// </summary>
        public void add_OnError(_DDratefenCtrlEvents_OnErrorEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _DDratefenCtrlEvents_SinkHelper sinkHelper = new _DDratefenCtrlEvents_SinkHelper();
                int dwCookie = 0;
                this.m_ConnectionPoint.Advise(sinkHelper, out dwCookie);
                sinkHelper.m_dwCookie = dwCookie;
                sinkHelper.m_OnErrorDelegate = value;
                this.m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same as remove_OnTick. The last-sink test counts sinks of every kind, so the connection
        /// point stays held while any other event still has a handler.
        /// </summary>
        public void remove_OnError(_DDratefenCtrlEvents_OnErrorEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    if (i < count)
                    {
                        while (true)
                        {
                            _DDratefenCtrlEvents_SinkHelper sinkHelper = (_DDratefenCtrlEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                            if (sinkHelper.m_OnErrorDelegate != null && sinkHelper.m_OnErrorDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            i++;
                            if (i >= count)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same as add_OnTick, with the response handler stored in the new sink.
        /// </summary>
        public void add_OnResponse(_DDratefenCtrlEvents_OnResponseEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _DDratefenCtrlEvents_SinkHelper sinkHelper = new _DDratefenCtrlEvents_SinkHelper();
                int dwCookie = 0;
                this.m_ConnectionPoint.Advise(sinkHelper, out dwCookie);
                sinkHelper.m_dwCookie = dwCookie;
                sinkHelper.m_OnResponseDelegate = value;
                this.m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same as remove_OnTick, matching on the response field.
        /// </summary>
        public void remove_OnResponse(_DDratefenCtrlEvents_OnResponseEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    if (i < count)
                    {
                        while (true)
                        {
                            _DDratefenCtrlEvents_SinkHelper sinkHelper = (_DDratefenCtrlEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                            if (sinkHelper.m_OnResponseDelegate != null && sinkHelper.m_OnResponseDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            i++;
                            if (i >= count)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same as add_OnTick, with the status handler stored in the new sink.
        /// </summary>
        public void add_OnStatus(_DDratefenCtrlEvents_OnStatusEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _DDratefenCtrlEvents_SinkHelper sinkHelper = new _DDratefenCtrlEvents_SinkHelper();
                int dwCookie = 0;
                this.m_ConnectionPoint.Advise(sinkHelper, out dwCookie);
                sinkHelper.m_dwCookie = dwCookie;
                sinkHelper.m_OnStatusDelegate = value;
                this.m_aEventSinkHelpers.Add(sinkHelper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same as remove_OnTick, matching on the status field.
        /// </summary>
        public void remove_OnStatus(_DDratefenCtrlEvents_OnStatusEventHandler value)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    int i = 0;
                    if (i < count)
                    {
                        while (true)
                        {
                            _DDratefenCtrlEvents_SinkHelper sinkHelper = (_DDratefenCtrlEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                            if (sinkHelper.m_OnStatusDelegate != null && sinkHelper.m_OnStatusDelegate.Equals(value))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                if (count <= 1)
                                {
                                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            i++;
                            if (i >= count)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// The channel object must implement IConnectionPointContainer, or the cast throws
        /// InvalidCastException. No connection point is looked up here; that waits until a handler
        /// is first added.
        /// </summary>
        public _DDratefenCtrlEvents_EventProvider(object channel)
        {
            this.m_ConnectionPointContainer = (IConnectionPointContainer)channel;
        }

        /// <summary>
        /// Unadvises every sink still advised and releases the connection point, as the last
        /// remove does.
        /// </summary>
        public void Dispose()
        {
            Monitor.Enter(this);
            try
            {
                // A null connection point means nothing is advised, either because nothing was
                // added or because everything was removed. So a second Dispose does nothing.
                if (this.m_ConnectionPoint != null)
                {
                    // Unadvises each remaining cookie without removing entries one at a time; the
                    // whole list is dropped after the release below.
                    foreach (_DDratefenCtrlEvents_SinkHelper sinkHelper in this.m_aEventSinkHelpers)
                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    this.m_aEventSinkHelpers = null;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
            // Runs after the lock is released, and tells the collector not to run a finalizer for
            // this object.
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// ComImport with this Guid makes new DratefenCtrlClass() create the COM object by that class
    /// id, and each extern method is a call into that object. ComSourceInterfaces names
    /// _DDratefenCtrlEvents as its event interface, in the attribute's NUL-delimited list form
    /// ending with a double NUL.
    /// </summary>
    [ComImport]
    [Guid("8B5F51C3-F31F-4C96-B3D1-55F04EAC24FA")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FLicensed | TypeLibTypeFlags.FControl)]
    [ComSourceInterfaces("ObveTia._DDratefenCtrlEvents\0\0")]
    [ClassInterface(ClassInterfaceType.None)]
    public class DratefenCtrlClass : _DDratefenCtrl, DratefenCtrl, _DDratefenCtrlEvents_Event
    {

        /// <summary>
        /// Each bool is the control's own result value as returned through PreserveSig. The DispId
        /// must match the one on _DDratefenCtrl, because calls go through IDispatch by id.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        public virtual extern bool Connect();

        /// <summary>
        /// Takes no arguments; like Connect, its only result is the bool the control returns.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        public virtual extern bool Disconnect();

        /// <summary>
        /// The symbol is passed as a BSTR. The returned bool comes straight from the control and is
        /// not checked here.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        public virtual extern bool Subscribe([MarshalAs(UnmanagedType.BStr)] string Symbol);

        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        public virtual extern bool UnSubscribe([MarshalAs(UnmanagedType.BStr)] string Symbol);

        /// <summary>
        /// Unlike Request, this has no ref parameter, so the bool is the only thing that comes back
        /// through the call itself.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(5)]
        public virtual extern bool AsyncRequest([MarshalAs(UnmanagedType.BStr)] string URL, bool Get, [MarshalAs(UnmanagedType.BStr)] string PostData, [MarshalAs(UnmanagedType.BStr)] string Headers);

        /// <summary>
        /// Document is ref, so the control can replace the string. After the call the caller sees
        /// the control's BSTR as a new managed string.
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        public virtual extern bool Request([MarshalAs(UnmanagedType.BStr)] string URL, bool Get, [MarshalAs(UnmanagedType.BStr)] string PostData, [MarshalAs(UnmanagedType.BStr)] string Headers, [MarshalAs(UnmanagedType.BStr)] ref string Document);

        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        public virtual extern bool FIAuthenticate([MarshalAs(UnmanagedType.BStr)] string bstrURL, bool vbForceRenegotiate);

        /// <summary>
        /// Document comes back the same way as in Request, through the ref BSTR.
        /// </summary>
        [DispId(8)]
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern bool NamedRequest([MarshalAs(UnmanagedType.BStr)] string RequestName, [MarshalAs(UnmanagedType.BStr)] string theArgs, [MarshalAs(UnmanagedType.BStr)] ref string Document);

        /// <summary>
        /// DispIds jump from 8 to 10, and no member here uses 9, so ids cannot be inferred from
        /// member order. The answer comes back through bEntitlementSet, separate from the bool
        /// result.
        /// </summary>
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        public virtual extern bool CheckEntitlement(tagEntitlementFlags eEntitlementFlag, ref bool bEntitlementSet);

        /// <summary>
        /// pEntitlementMask is passed by ref, so the control can write the mask into the caller's
        /// variable.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(11)]
        public virtual extern bool GetEntitlements(ref int pEntitlementMask);

        [PreserveSig]
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern bool GetUserInformation([MarshalAs(UnmanagedType.BStr)] ref string UserInfo);

        /// <summary>
        /// The credential string comes back through the ref BSTR, in the same way Document does in
        /// Request.
        /// </summary>
        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        public virtual extern bool GetCredential([MarshalAs(UnmanagedType.BStr)] string bstrName, [MarshalAs(UnmanagedType.BStr)] ref string bstrCredential);

        [DispId(14)]
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern bool SPAuthenticate([MarshalAs(UnmanagedType.BStr)] string bstrURL, bool vbForceRenegotiate);

        /// <summary>
        /// UnmanagedType.Struct on an object parameter marshals it as a VARIANT, so vtTime holds
        /// whatever managed type that VARIANT maps to, and callers must check its type. Because it
        /// is out, nothing the caller held is passed in.
        /// </summary>
        [DispId(15)]
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern bool GetDratefenTime([MarshalAs(UnmanagedType.Struct)] out object vtTime);

        /// <summary>
        /// The node text comes back through the ref BSTR; bstrXPath is passed only as input.
        /// </summary>
        [DispId(16)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        public virtual extern bool GetConfigDocTextNodeText([MarshalAs(UnmanagedType.BStr)] string bstrXPath, [MarshalAs(UnmanagedType.BStr)] ref string bstrNodeText);

        /// <summary>
        /// Takes two strings plus the same force flag that FIAuthenticate and SPAuthenticate take.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(17)]
        public virtual extern bool FIA([MarshalAs(UnmanagedType.BStr)] string bstrONE, [MarshalAs(UnmanagedType.BStr)] string bstrTWO, bool vbForceRenegotiate);
    }

    /// <summary>
    /// InterfaceIsIDispatch means every call goes through IDispatch::Invoke with the member's
    /// DispId. Member order here does not matter, but each DispId must match the control's and the
    /// class's.
    /// </summary>
    [ComImport]
    [Guid("469F478A-2EFC-4057-91C7-0FC7EA404BA7")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]

    public interface _DDratefenCtrl
    {

        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        bool Connect();

        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        bool Disconnect();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        [DispId(3)]
        bool Subscribe([MarshalAs(UnmanagedType.BStr)] string Symbol);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(4)]
        bool UnSubscribe([MarshalAs(UnmanagedType.BStr)] string Symbol);

        [DispId(5)]
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool AsyncRequest([MarshalAs(UnmanagedType.BStr)] string URL, bool Get, [MarshalAs(UnmanagedType.BStr)] string PostData, [MarshalAs(UnmanagedType.BStr)] string Headers);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(6)]
        bool Request([MarshalAs(UnmanagedType.BStr)] string URL, bool Get, [MarshalAs(UnmanagedType.BStr)] string PostData, [MarshalAs(UnmanagedType.BStr)] string Headers, [MarshalAs(UnmanagedType.BStr)] ref string Document);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        [DispId(7)]
        bool FIAuthenticate([MarshalAs(UnmanagedType.BStr)] string bstrURL, bool vbForceRenegotiate);

        [DispId(8)]
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool NamedRequest([MarshalAs(UnmanagedType.BStr)] string RequestName, [MarshalAs(UnmanagedType.BStr)] string theArgs, [MarshalAs(UnmanagedType.BStr)] ref string Document);

        [PreserveSig]
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool CheckEntitlement(tagEntitlementFlags eEntitlementFlag, ref bool bEntitlementSet);

        [PreserveSig]
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool GetEntitlements(ref int pEntitlementMask);

        [DispId(12)]
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool GetUserInformation([MarshalAs(UnmanagedType.BStr)] ref string UserInfo);

        [DispId(13)]
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool GetCredential([MarshalAs(UnmanagedType.BStr)] string bstrName, [MarshalAs(UnmanagedType.BStr)] ref string bstrCredential);

        [DispId(14)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        bool SPAuthenticate([MarshalAs(UnmanagedType.BStr)] string bstrURL, bool vbForceRenegotiate);

        [DispId(15)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        bool GetDratefenTime([MarshalAs(UnmanagedType.Struct)] out object vtTime);

        [DispId(16)]
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool GetConfigDocTextNodeText([MarshalAs(UnmanagedType.BStr)] string bstrXPath, [MarshalAs(UnmanagedType.BStr)] ref string bstrNodeText);

        [DispId(17)]
        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool FIA([MarshalAs(UnmanagedType.BStr)] string bstrONE, [MarshalAs(UnmanagedType.BStr)] string bstrTWO, bool vbForceRenegotiate);
    }
    /// <summary>
    /// Outgoing dispatch interface the control calls on each advised sink. Its GUID is the IID Init
    /// uses to find the connection point, and DispIds 1 to 5 select which sink method runs.
    /// </summary>
    [ComImport]
    [Guid("A8B7140A-8836-4403-9C50-6B2A51183A78")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DDratefenCtrlEvents
    {

        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        void OnTick([MarshalAs(UnmanagedType.BStr)] string Print);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(2)]
        void OnLog([MarshalAs(UnmanagedType.BStr)] string Message);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(3)]
        void OnError([MarshalAs(UnmanagedType.BStr)] string eMessage, int eNumber);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [DispId(4)]
        void OnResponse([MarshalAs(UnmanagedType.BStr)] string theDocument);

        /// <summary>
        /// The status arrives as the eStatus enum's underlying value and is passed on unchanged by
        /// the sink.
        /// </summary>
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [PreserveSig]
        void OnStatus(eStatus theStatus);
    }

    /// <summary>
    /// Handler type held by the sink's error field. Its parameters match OnError, so the sink
    /// passes both arguments on unchanged. ComVisible(false) keeps it out of what COM sees.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DDratefenCtrlEvents_OnErrorEventHandler([MarshalAs(UnmanagedType.BStr)] string eMessage, int eNumber);

    /// <summary>
    /// Handler type for the log field; takes the one message string that OnLog receives.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DDratefenCtrlEvents_OnLogEventHandler([MarshalAs(UnmanagedType.BStr)] string Message);

    /// <summary>
    /// Handler type for the response field; takes the document string that OnResponse receives.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DDratefenCtrlEvents_OnResponseEventHandler([MarshalAs(UnmanagedType.BStr)] string theDocument);

    /// <summary>
    /// Handler type for the status field; takes the eStatus value that OnStatus receives.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DDratefenCtrlEvents_OnStatusEventHandler(eStatus theStatus);
}
