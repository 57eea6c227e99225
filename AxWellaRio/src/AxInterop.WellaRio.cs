#pragma warning disable 1591

namespace AxWellaRio {
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    
    
    /// <summary>
    /// Hosts the control and mirrors its interface: twelve public events, each backed by a private
    /// delegate field, and one virtual forwarding method per control method. DesignTimeVisible lets
    /// the host appear in the forms designer, and the ClsidAttribute carries the same class ID that
    /// the constructor passes to AxHost.
    /// </summary>
    [DesignTimeVisibleAttribute(true)]
    [AxHost.ClsidAttribute("{86019f2f-2899-4c4c-a6fe-24cff7cd6d4c}")]
    public class AxMITEZOBaseOpenApi : AxHost {
        
        /// <summary>
        /// Interface pointer to the live control, set only by AttachInterfaces. It is null until
        /// then, and it stays null if GetOcx or the cast fails, because that failure is swallowed.
        /// While it is null, every forwarding method below throws InvalidActiveXStateException
        /// instead of calling through.
        /// </summary>
        private WellaRio._DLGUBaseOpenApi ocx;

        /// <summary>
        /// Sink object handed to the control's connection point. CreateSink builds it with a
        /// reference back to this host, and nothing else in this class reads it afterwards.
        /// </summary>
        private AxMITEZOBaseOpenApiEventMulticaster eventMulticaster;

        /// <summary>
        /// Connection-point registration for the sink, and the only handle DetachSink has for
        /// stopping event delivery. It is null if CreateSink never ran or failed before the
        /// assignment; DetachSink then hits a NullReferenceException, which its catch absorbs.
        /// </summary>
        private AxHost.ConnectionPointCookie cookie;

        /// <summary>
        /// Backing delegate for ReadyStateChange, where null means no subscribers. Each field from
        /// here to SendCmdErrorEventEvent backs the public event whose name drops the final Event.
        /// Outside its add and remove accessors, each field is read only by its matching RaiseOn
        /// method.
        /// </summary>
        private System.EventHandler ReadyStateChangeEvent;
        
        /// <summary>
        /// Typed handler for the ring event. The argument class it receives, defined at the end of
        /// this file, carries a single public string.
        /// </summary>
        private _DLGUBaseOpenApiEvents_SendRingEventEventHandler SendRingEventEvent;
        
        private _DLGUBaseOpenApiEvents_SendChannelListEventEventHandler SendChannelListEventEvent;
        
        private _DLGUBaseOpenApiEvents_SendChannelOutEventEventHandler SendChannelOutEventEvent;
        
        /// <summary>
        /// Plain EventHandler rather than a typed delegate, so subscribers to the network-error
        /// event get only an EventArgs and no payload, unlike most of the events around it.
        /// </summary>
        private System.EventHandler SendNetworkErrorEventEvent;
        
        private _DLGUBaseOpenApiEvents_SendLoginResultEventEventHandler SendLoginResultEventEvent;
        
        private _DLGUBaseOpenApiEvents_SendCommandResultEventEventHandler SendCommandResultEventEvent;
        
        private _DLGUBaseOpenApiEvents_SendEtcEventEventHandler SendEtcEventEvent;
        
        private _DLGUBaseOpenApiEvents_SendSMSEventEventHandler SendSMSEventEvent;
        
        private _DLGUBaseOpenApiEvents_SendPeerMsgEventEventHandler SendPeerMsgEventEvent;
        
        private _DLGUBaseOpenApiEvents_SendDtmfEventEventHandler SendDtmfEventEvent;
        
        private _DLGUBaseOpenApiEvents_SendCmdErrorEventEventHandler SendCmdErrorEventEvent;
        
        /// <summary>
        /// Passes the class ID to AxHost, which creates the control from it when the host is set
        /// up. Registering AboutBox as the about-box delegate sends AxHost's about-box request
        /// through the same null guard as every other call, so it throws if the control is not
        /// attached yet.
        /// </summary>
        public AxMITEZOBaseOpenApi() : 
                base("86019f2f-2899-4c4c-a6fe-24cff7cd6d4c") {
            this.SetAboutBoxDelegate(new System.Windows.Forms.AxHost.AboutBoxDelegate(this.AboutBox));
        }
        
        /// <summary>
        /// Every event in this class follows the same pattern: add merges the handler into the
        /// backing field with Delegate.Combine, and remove takes it out with Delegate.Remove.
        /// Synchronized makes each accessor lock on this instance, so concurrent subscribes and
        /// unsubscribes, on any of the events, run one at a time. Removing the last handler leaves
        /// the field null, which the RaiseOn methods test for. Adding the same handler twice makes
        /// it run twice, and one remove drops only one copy of it.
        /// </summary>
        public event System.EventHandler ReadyStateChange {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.ReadyStateChangeEvent = ((System.EventHandler)(System.Delegate.Combine(this.ReadyStateChangeEvent, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.ReadyStateChangeEvent = ((System.EventHandler)(System.Delegate.Remove(this.ReadyStateChangeEvent, value)));
            }
        }
        
        public event _DLGUBaseOpenApiEvents_SendRingEventEventHandler SendRingEvent {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.SendRingEventEvent = ((_DLGUBaseOpenApiEvents_SendRingEventEventHandler)(System.Delegate.Combine(this.SendRingEventEvent, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.SendRingEventEvent = ((_DLGUBaseOpenApiEvents_SendRingEventEventHandler)(System.Delegate.Remove(this.SendRingEventEvent, value)));
            }
        }
        
        public event _DLGUBaseOpenApiEvents_SendChannelListEventEventHandler SendChannelListEvent {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.SendChannelListEventEvent = ((_DLGUBaseOpenApiEvents_SendChannelListEventEventHandler)(System.Delegate.Combine(this.SendChannelListEventEvent, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.SendChannelListEventEvent = ((_DLGUBaseOpenApiEvents_SendChannelListEventEventHandler)(System.Delegate.Remove(this.SendChannelListEventEvent, value)));
            }
        }
        
        public event _DLGUBaseOpenApiEvents_SendChannelOutEventEventHandler SendChannelOutEvent {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.SendChannelOutEventEvent = ((_DLGUBaseOpenApiEvents_SendChannelOutEventEventHandler)(System.Delegate.Combine(this.SendChannelOutEventEvent, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.SendChannelOutEventEvent = ((_DLGUBaseOpenApiEvents_SendChannelOutEventEventHandler)(System.Delegate.Remove(this.SendChannelOutEventEvent, value)));
            }
        }
        
        /// <summary>
        /// Same accessor pattern as the others, but over a plain EventHandler. A subscriber written
        /// for the typed events cannot be attached here without a matching signature.
        /// </summary>
        public event System.EventHandler SendNetworkErrorEvent {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.SendNetworkErrorEventEvent = ((System.EventHandler)(System.Delegate.Combine(this.SendNetworkErrorEventEvent, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.SendNetworkErrorEventEvent = ((System.EventHandler)(System.Delegate.Remove(this.SendNetworkErrorEventEvent, value)));
            }
        }
        
        public event _DLGUBaseOpenApiEvents_SendLoginResultEventEventHandler SendLoginResultEvent {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.SendLoginResultEventEvent = ((_DLGUBaseOpenApiEvents_SendLoginResultEventEventHandler)(System.Delegate.Combine(this.SendLoginResultEventEvent, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.SendLoginResultEventEvent = ((_DLGUBaseOpenApiEvents_SendLoginResultEventEventHandler)(System.Delegate.Remove(this.SendLoginResultEventEvent, value)));
            }
        }
        
        public event _DLGUBaseOpenApiEvents_SendCommandResultEventEventHandler SendCommandResultEvent {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.SendCommandResultEventEvent = ((_DLGUBaseOpenApiEvents_SendCommandResultEventEventHandler)(System.Delegate.Combine(this.SendCommandResultEventEvent, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.SendCommandResultEventEvent = ((_DLGUBaseOpenApiEvents_SendCommandResultEventEventHandler)(System.Delegate.Remove(this.SendCommandResultEventEvent, value)));
            }
        }
        
        public event _DLGUBaseOpenApiEvents_SendEtcEventEventHandler SendEtcEvent {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.SendEtcEventEvent = ((_DLGUBaseOpenApiEvents_SendEtcEventEventHandler)(System.Delegate.Combine(this.SendEtcEventEvent, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.SendEtcEventEvent = ((_DLGUBaseOpenApiEvents_SendEtcEventEventHandler)(System.Delegate.Remove(this.SendEtcEventEvent, value)));
            }
        }
        
        public event _DLGUBaseOpenApiEvents_SendSMSEventEventHandler SendSMSEvent {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.SendSMSEventEvent = ((_DLGUBaseOpenApiEvents_SendSMSEventEventHandler)(System.Delegate.Combine(this.SendSMSEventEvent, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.SendSMSEventEvent = ((_DLGUBaseOpenApiEvents_SendSMSEventEventHandler)(System.Delegate.Remove(this.SendSMSEventEvent, value)));
            }
        }
        
        public event _DLGUBaseOpenApiEvents_SendPeerMsgEventEventHandler SendPeerMsgEvent {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.SendPeerMsgEventEvent = ((_DLGUBaseOpenApiEvents_SendPeerMsgEventEventHandler)(System.Delegate.Combine(this.SendPeerMsgEventEvent, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.SendPeerMsgEventEvent = ((_DLGUBaseOpenApiEvents_SendPeerMsgEventEventHandler)(System.Delegate.Remove(this.SendPeerMsgEventEvent, value)));
            }
        }
        
        public event _DLGUBaseOpenApiEvents_SendDtmfEventEventHandler SendDtmfEvent {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.SendDtmfEventEvent = ((_DLGUBaseOpenApiEvents_SendDtmfEventEventHandler)(System.Delegate.Combine(this.SendDtmfEventEvent, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.SendDtmfEventEvent = ((_DLGUBaseOpenApiEvents_SendDtmfEventEventHandler)(System.Delegate.Remove(this.SendDtmfEventEvent, value)));
            }
        }
        
        public event _DLGUBaseOpenApiEvents_SendCmdErrorEventEventHandler SendCmdErrorEvent {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.SendCmdErrorEventEvent = ((_DLGUBaseOpenApiEvents_SendCmdErrorEventEventHandler)(System.Delegate.Combine(this.SendCmdErrorEventEvent, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.SendCmdErrorEventEvent = ((_DLGUBaseOpenApiEvents_SendCmdErrorEventEventHandler)(System.Delegate.Remove(this.SendCmdErrorEventEvent, value)));
            }
        }
        
        /// <summary>
        /// Pattern shared by every public method from here to SetUserInfo. If the control is not
        /// attached, the method throws InvalidActiveXStateException, naming itself and marking the
        /// failure as a method invoke. Otherwise it passes its arguments through in the same order.
        /// No argument is checked, trimmed or converted here, so empty or null strings reach the
        /// control exactly as given. The methods are virtual, so a subclass can wrap or replace any
        /// single call without touching the others.
        /// </summary>
        public virtual void GetPeerInfo(string strPeer) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetPeerInfo", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetPeerInfo(strPeer);
        }
        
        /// <summary>
        /// Takes the same five arguments as GetCallHistoryExt, which adds a page string at the end.
        /// Both forward by position, and all their parameters are strings, so swapping two
        /// arguments still compiles.
        /// </summary>
        public virtual void GetCallHistory(string strSearchCat, string strInOut, string strStart, string strEnd, string strSearch) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetCallHistory", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetCallHistory(strSearchCat, strInOut, strStart, strEnd, strSearch);
        }
        
        /// <summary>
        /// Hold and Unhold take no arguments and return nothing. The wrapper keeps no call state of
        /// its own, so it cannot tell whether a call is currently held.
        /// </summary>
        public virtual void Hold() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Hold", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Hold();
        }
        
        public virtual void Unhold() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Unhold", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Unhold();
        }
        
        public virtual void Pickup(string strPickup) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Pickup", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Pickup(strPickup);
        }
        
        /// <summary>
        /// Takes the same four string parameters as ConnectServer but returns nothing, while
        /// ConnectServer hands back the control's bool. Code that switches between the two loses
        /// that immediate result.
        /// </summary>
        public virtual void EncConnectServer(string strAddress, string strPort, string strUserID, string strUserPwd) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("EncConnectServer", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.EncConnectServer(strAddress, strPort, strUserID, strUserPwd);
        }
        
        /// <summary>
        /// Returns nothing despite its Get prefix. No value comes back through this wrapper method,
        /// and the event fields are the only other channel this class exposes from the control.
        /// </summary>
        public virtual void GetEncStr(string commonstr) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetEncStr", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetEncStr(commonstr);
        }
        
        /// <summary>
        /// Takes a 16-bit short, so callers are held to the range -32768 to 32767 at compile time.
        /// The wrapper adds no further range check before forwarding the number.
        /// </summary>
        public virtual void SetAutoReconnect(short nTime) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetAutoReconnect", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetAutoReconnect(nTime);
        }
        
        /// <summary>
        /// Has the same four parameter names and types as SendSMS further down. The two are
        /// separate control methods and are forwarded independently.
        /// </summary>
        public virtual void SendPeerMsg(string strType, string strInfo, string strPeers, string strMsg) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SendPeerMsg", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SendPeerMsg(strType, strInfo, strPeers, strMsg);
        }
        
        /// <summary>
        /// The conference methods from here to JoinConference name a room only by the string
        /// passed. The wrapper keeps no record of rooms or their members between calls.
        /// </summary>
        public virtual void RedirectConference(string room) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("RedirectConference", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.RedirectConference(room);
        }
        
        public virtual void InviteConference(string room, string strPeers) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("InviteConference", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.InviteConference(room, strPeers);
        }
        
        public virtual void RemoveConference(string room, string channels) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("RemoveConference", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.RemoveConference(room, channels);
        }
        
        public virtual void JoinConference(string room) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("JoinConference", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.JoinConference(room);
        }
        
        public virtual void GetStatusPeers(string strPeers, string room) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetStatusPeers", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetStatusPeers(strPeers, room);
        }
        
        /// <summary>
        /// The digit length is passed as a string rather than a number, so it reaches the control
        /// as text with no parsing or bounds check on this side.
        /// </summary>
        public virtual void GetBlindDtmf(string strSound, string digitLen) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetBlindDtmf", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetBlindDtmf(strSound, digitLen);
        }
        
        public virtual void GetRecordList(string strInOut, string strStart, string strEnd, string strSearch) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetRecordList", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetRecordList(strInOut, strStart, strEnd, strSearch);
        }
        
        public virtual void CallWithConference(string room, string strPeers) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("CallWithConference", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.CallWithConference(room, strPeers);
        }
        
        /// <summary>
        /// Forwards eleven strings by position. Because every parameter is a string, a misordered
        /// argument, for example grpname and pname swapped, compiles and is passed along unchanged.
        /// </summary>
        public virtual void MagAddrList(string cmd, string keyidx, string grpname, string pname, string telnum1, string telnum2, string telnum3, string telnum4, string telnum5, string defnum, string memo) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("MagAddrList", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.MagAddrList(cmd, keyidx, grpname, pname, telnum1, telnum2, telnum3, telnum4, telnum5, defnum, memo);
        }
        
        /// <summary>
        /// Pairs with GetVarInfo by variable name. The wrapper keeps no copy of the values it sets,
        /// and GetVarInfo returns nothing through this class.
        /// </summary>
        public virtual void SetVarInfo(string varName, string varValue, string strOption) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetVarInfo", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetVarInfo(varName, varValue, strOption);
        }
        
        public virtual void GetVarInfo(string varName) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetVarInfo", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetVarInfo(varName);
        }
        
        /// <summary>
        /// Returns the control's bool unchanged. LoginBySWPMULTI, LoginBySWP and LoginServer take
        /// the same three strings in the same order and forward them the same way.
        /// </summary>
        public virtual bool LoginByAdmin(string strId, string strPasswd, string strServer) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LoginByAdmin", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.LoginByAdmin(strId, strPasswd, strServer);
        }
        
        public virtual void GetConfMemberList(string strRoom) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetConfMemberList", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetConfMemberList(strRoom);
        }
        
        /// <summary>
        /// Forwards a mode string. The wrapper keeps no login mode, so any effect it has on later
        /// login calls happens inside the control.
        /// </summary>
        public virtual void SetLoginType(string strMode) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetLoginType", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetLoginType(strMode);
        }
        
        public virtual bool LoginBySWPMULTI(string strId, string strPasswd, string strServer) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LoginBySWPMULTI", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.LoginBySWPMULTI(strId, strPasswd, strServer);
        }
        
        /// <summary>
        /// The page number is passed as a string, so a value such as "1" goes through as text.
        /// GetRecvSmsListExt adds start and end dates after the same two arguments.
        /// </summary>
        public virtual void GetRecvSmsList(string strPage, string strCat) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetRecvSmsList", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetRecvSmsList(strPage, strCat);
        }
        
        /// <summary>
        /// Unlike Answer, which takes no arguments, this names a channel string. Both are forwarded
        /// with no check on the channel's form.
        /// </summary>
        public virtual void TalkAnswer(string strChannel) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("TalkAnswer", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.TalkAnswer(strChannel);
        }
        
        public virtual void GetRecvSmsListExt(string strPage, string strCat, string strStartDate, string strEndDate) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetRecvSmsListExt", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetRecvSmsListExt(strPage, strCat, strStartDate, strEndDate);
        }
        
        /// <summary>
        /// Extends GetCallHistory with a trailing page string. Its first five arguments go through
        /// in the same order as there.
        /// </summary>
        public virtual void GetCallHistoryExt(string strSearchCat, string strInOut, string strStart, string strEnd, string strSearch, string strPage) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetCallHistoryExt", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetCallHistoryExt(strSearchCat, strInOut, strStart, strEnd, strSearch, strPage);
        }
        
        public virtual void GetForwardCalls(string strPage, string strStartDate, string strEndDate) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetForwardCalls", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetForwardCalls(strPage, strStartDate, strEndDate);
        }
        
        /// <summary>
        /// Also the target of the about-box delegate registered in the constructor. When AxHost
        /// asks for the about box before the control is attached, the request ends in the exception
        /// thrown here.
        /// </summary>
        public virtual void AboutBox() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("AboutBox", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.AboutBox();
        }
        
        /// <summary>
        /// Returns the control's bool unchanged. It shares its parameter list with
        /// EncConnectServer, which returns nothing.
        /// </summary>
        public virtual bool ConnectServer(string strAddress, string strPort, string strUserID, string strUserPwd) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("ConnectServer", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.ConnectServer(strAddress, strPort, strUserID, strUserPwd);
        }
        
        public virtual void GetQStatus(string strType, string strQueue, string strPeer) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetQStatus", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetQStatus(strType, strQueue, strPeer);
        }
        
        /// <summary>
        /// Asks the control on every call because this wrapper caches no connection state. Before
        /// the control is attached it throws instead of returning false, so a caller that treats a
        /// missing control as disconnected must catch InvalidActiveXStateException.
        /// </summary>
        public virtual bool IsConnected() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("IsConnected", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.IsConnected();
        }
        
        /// <summary>
        /// Forwards with no arguments. The sink and cookie are left as they are, so event delivery
        /// set up in CreateSink is unaffected by this call.
        /// </summary>
        public virtual void DisconnectServer() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("DisconnectServer", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.DisconnectServer();
        }
        
        public virtual void Click2Call(string strPhoneNum, string strCID, string strContext) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Click2Call", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Click2Call(strPhoneNum, strCID, strContext);
        }
        
        /// <summary>
        /// The flag is a short, not a bool, and the wrapper forwards any value in the short range
        /// without limiting it to 0 or 1. SetEncryption below handles its flag the same way.
        /// </summary>
        public virtual void SetLogMode(short bSave) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetLogMode", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetLogMode(bSave);
        }
        
        public virtual void SetEncryption(short bUse) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetEncryption", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetEncryption(bUse);
        }
        
        /// <summary>
        /// Passes the command string through verbatim. Any formatting or escaping the control
        /// expects is the caller's responsibility.
        /// </summary>
        public virtual void SendSIPCommand(string strCommand) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SendSIPCommand", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SendSIPCommand(strCommand);
        }
        
        public virtual bool LoginBySWP(string strId, string strPasswd, string strServer) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LoginBySWP", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.LoginBySWP(strId, strPasswd, strServer);
        }
        
        public virtual void SetOamServerIP(string strOamUrl) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetOamServerIP", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetOamServerIP(strOamUrl);
        }
        
        /// <summary>
        /// HangUp and HangUpDst take no arguments, while HangUpChannel names a channel string. All
        /// three forward with no state kept here.
        /// </summary>
        public virtual void HangUp() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("HangUp", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.HangUp();
        }
        
        public virtual void Answer() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Answer", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Answer();
        }
        
        /// <summary>
        /// Transfer, AtXfer and AtXferCID each take a target string, and AtXferCID adds a second
        /// string. Each is a distinct control method, and none falls back to another.
        /// </summary>
        public virtual void Transfer(string strExten) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Transfer", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Transfer(strExten);
        }
        
        public virtual void AtXfer(string strExten) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("AtXfer", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.AtXfer(strExten);
        }
        
        public virtual void AtXferCID(string strExten, string strCID) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("AtXferCID", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.AtXferCID(strExten, strCID);
        }
        
        public virtual bool LoginServer(string strId, string strPasswd, string strServer) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("LoginServer", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.LoginServer(strId, strPasswd, strServer);
        }
        
        /// <summary>
        /// Takes no arguments, unlike SetEncryption, which passes a short. The two are forwarded to
        /// separate control methods.
        /// </summary>
        public virtual void SetSeedEncryption() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetSeedEncryption", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetSeedEncryption();
        }
        
        /// <summary>
        /// Forwards four strings by position. As with every method here, the order must match the
        /// control's own parameter order.
        /// </summary>
        public virtual void RemoteCall(string caller1, string callerId, string caller2, string context) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("RemoteCall", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.RemoteCall(caller1, callerId, caller2, context);
        }
        
        public virtual void GetSettingInfo(string strType) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("GetSettingInfo", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.GetSettingInfo(strType);
        }
        
        public virtual void SetAgentStatus(string agentID, string agentStatus) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetAgentStatus", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetAgentStatus(agentID, agentStatus);
        }
        
        /// <summary>
        /// QueueLogin and QueueLogout take the same two strings in the same order. The wrapper does
        /// not track which queues an extension has joined.
        /// </summary>
        public virtual void QueueLogin(string strExten, string strQueue) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("QueueLogin", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.QueueLogin(strExten, strQueue);
        }
        
        public virtual void QueueLogout(string strExten, string strQueue) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("QueueLogout", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.QueueLogout(strExten, strQueue);
        }
        
        /// <summary>
        /// All four values, including the paused and state flags, are passed as strings, so no
        /// conversion to bool or number happens on this side.
        /// </summary>
        public virtual void QueueStatus(string strExten, string strQueue, string strPaused, string strState) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("QueueStatus", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.QueueStatus(strExten, strQueue, strPaused, strState);
        }
        
        public virtual void HangUpDst() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("HangUpDst", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.HangUpDst();
        }
        
        public virtual void HangUpChannel(string strChannel) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("HangUpChannel", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.HangUpChannel(strChannel);
        }
        
        /// <summary>
        /// Uses the same 16-bit short as SetAutoReconnect, with no range check beyond what the
        /// short type itself imposes.
        /// </summary>
        public virtual void SetHeartBeat(short nTime) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetHeartBeat", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetHeartBeat(nTime);
        }
        
        public virtual void SpyExten(string strExten, string strMode) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SpyExten", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SpyExten(strExten, strMode);
        }
        
        /// <summary>
        /// Forwards six strings by position, with the start and end times also passed as strings.
        /// The wrapper does not parse or validate any of them.
        /// </summary>
        public virtual void SetForward(string strUse, string strForwardType, string strForwardCall, string forwardTimeStart, string forwardTimeEnd, string forwardEtc) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetForward", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetForward(strUse, strForwardType, strForwardCall, forwardTimeStart, forwardTimeEnd, forwardEtc);
        }
        
        /// <summary>
        /// StartRecord and StopRecord keep no recording flag here. A stop without a prior start is
        /// forwarded like any other call.
        /// </summary>
        public virtual void StartRecord() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("StartRecord", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.StartRecord();
        }
        
        public virtual void StopRecord() {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("StopRecord", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.StopRecord();
        }
        
        public virtual void SendSMS(string strType, string strInfo, string strPeers, string strMsg) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SendSMS", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SendSMS(strType, strInfo, strPeers, strMsg);
        }
        
        public virtual void SetUserInfo(string strType, string strValue) {
            if ((this.ocx == null)) {
                throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("SetUserInfo", System.Windows.Forms.AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetUserInfo(strType, strValue);
        }
        
        /// <summary>
        /// Relies on ocx having been set by AttachInterfaces, because the connection-point cookie
        /// is built from it. The multicaster receives this host, and ConnectionPointCookie
        /// registers it with the control's connection point for the _DLGUBaseOpenApiEvents
        /// interface. Any exception is swallowed. In that case no sink is connected, the public
        /// events never fire from the control, and method calls still work as long as ocx is set.
        /// </summary>
        protected override void CreateSink() {
            try {
                this.eventMulticaster = new AxMITEZOBaseOpenApiEventMulticaster(this);
                this.cookie = new AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(WellaRio._DLGUBaseOpenApiEvents));
            }
            catch (System.Exception) {
            }
        }
        
        /// <summary>
        /// Calls Disconnect on the cookie to stop the control delivering events to the sink. Every
        /// exception is swallowed, including the NullReferenceException raised when CreateSink
        /// never set the cookie.
        /// </summary>
        protected override void DetachSink() {
            try {
                this.cookie.Disconnect();
            }
            catch (System.Exception) {
            }
        }
        
        /// <summary>
        /// Casts the object returned by GetOcx to the control's interface. If GetOcx fails, or the
        /// object does not implement that interface, the exception is swallowed and ocx stays null.
        /// Every later forwarding call then throws InvalidActiveXStateException.
        /// </summary>
        protected override void AttachInterfaces() {
            try {
                this.ocx = ((WellaRio._DLGUBaseOpenApi)(this.GetOcx()));
            }
            catch (System.Exception) {
            }
        }
        
        /// <summary>
        /// The internal RaiseOn methods are the only code in this class that invokes the public
        /// events. The null test skips the call when nothing is subscribed. Handlers run
        /// synchronously on the calling thread in the order they subscribed, and an exception in
        /// one handler stops the remaining handlers and reaches the caller.
        /// </summary>
        internal void RaiseOnReadyStateChange(object sender, System.EventArgs e) {
            if ((this.ReadyStateChangeEvent != null)) {
                this.ReadyStateChangeEvent(sender, e);
            }
        }
        
        /// <summary>
        /// Hands the same argument object to every subscribed handler. Because its field is public
        /// and writable, a change made by one handler is seen by the handlers that run after it.
        /// </summary>
        internal void RaiseOnSendRingEvent(object sender, _DLGUBaseOpenApiEvents_SendRingEventEvent e) {
            if ((this.SendRingEventEvent != null)) {
                this.SendRingEventEvent(sender, e);
            }
        }
        
        internal void RaiseOnSendChannelListEvent(object sender, _DLGUBaseOpenApiEvents_SendChannelListEventEvent e) {
            if ((this.SendChannelListEventEvent != null)) {
                this.SendChannelListEventEvent(sender, e);
            }
        }
        
        internal void RaiseOnSendChannelOutEvent(object sender, _DLGUBaseOpenApiEvents_SendChannelOutEventEvent e) {
            if ((this.SendChannelOutEventEvent != null)) {
                this.SendChannelOutEventEvent(sender, e);
            }
        }
        
        /// <summary>
        /// Passes through whatever sender and EventArgs it is given, unchanged, in the same way
        /// ReadyStateChange does.
        /// </summary>
        internal void RaiseOnSendNetworkErrorEvent(object sender, System.EventArgs e) {
            if ((this.SendNetworkErrorEventEvent != null)) {
                this.SendNetworkErrorEventEvent(sender, e);
            }
        }
        
        internal void RaiseOnSendLoginResultEvent(object sender, _DLGUBaseOpenApiEvents_SendLoginResultEventEvent e) {
            if ((this.SendLoginResultEventEvent != null)) {
                this.SendLoginResultEventEvent(sender, e);
            }
        }
        
        internal void RaiseOnSendCommandResultEvent(object sender, _DLGUBaseOpenApiEvents_SendCommandResultEventEvent e) {
            if ((this.SendCommandResultEventEvent != null)) {
                this.SendCommandResultEventEvent(sender, e);
            }
        }
        
        internal void RaiseOnSendEtcEvent(object sender, _DLGUBaseOpenApiEvents_SendEtcEventEvent e) {
            if ((this.SendEtcEventEvent != null)) {
                this.SendEtcEventEvent(sender, e);
            }
        }
        
        internal void RaiseOnSendSMSEvent(object sender, _DLGUBaseOpenApiEvents_SendSMSEventEvent e) {
            if ((this.SendSMSEventEvent != null)) {
                this.SendSMSEventEvent(sender, e);
            }
        }
        
        internal void RaiseOnSendPeerMsgEvent(object sender, _DLGUBaseOpenApiEvents_SendPeerMsgEventEvent e) {
            if ((this.SendPeerMsgEventEvent != null)) {
                this.SendPeerMsgEventEvent(sender, e);
            }
        }
        
        internal void RaiseOnSendDtmfEvent(object sender, _DLGUBaseOpenApiEvents_SendDtmfEventEvent e) {
            if ((this.SendDtmfEventEvent != null)) {
                this.SendDtmfEventEvent(sender, e);
            }
        }
        
        /// <summary>
        /// Last of the twelve RaiseOn methods. Like the others it performs the null test and a
        /// direct multicast invoke, with no try block or thread marshalling.
        /// </summary>
        internal void RaiseOnSendCmdErrorEvent(object sender, _DLGUBaseOpenApiEvents_SendCmdErrorEventEvent e) {
            if ((this.SendCmdErrorEventEvent != null)) {
                this.SendCmdErrorEventEvent(sender, e);
            }
        }
    }
    
    /// <summary>
    ///_DLGUBaseOpenApiEvents_SendRingEventEvent
    /// </summary>
    public class _DLGUBaseOpenApiEvents_SendRingEventEvent {
        
        /// <summary>
        ///Parameter bstrRingEvent of type string
        /// </summary>
        public string bstrRingEvent;
        
        /// <summary>
        /// Stores the string as given, null included, with no check. The field stays public and
        /// writable, so by the time a later handler reads it, it may no longer hold the value
        /// passed here.
        /// </summary>
        public _DLGUBaseOpenApiEvents_SendRingEventEvent(string bstrRingEvent) {
            this.bstrRingEvent = bstrRingEvent;
        }
    }
}
#pragma warning restore 1591
