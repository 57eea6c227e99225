/*
 * Declares the handler delegates and argument classes for the call-manager OCX's events, and a
 * multicaster that implements the OCX's COM event interface. The OCX calls a multicaster method
 * with its raw string. That method wraps the string in the matching argument class and calls the
 * parent control's RaiseOn method, passing the parent, not itself, as sender. Handlers therefore
 * always see the Ax control as the source. Compiler warning CS1591, which asks for XML doc
 * comments on public members, stays off from here to the restore at the end.
 */
#pragma warning disable 1591

namespace AxWellaRio {
    using System;
    
    
    /// <summary>
    /// Each handler pairs with the argument class of the same name. Its sender is the Ax control
    /// that the multicaster forwards to.
    /// </summary>
    public delegate void _DLGUBaseOpenApiEvents_SendRingEventEventHandler(object sender, _DLGUBaseOpenApiEvents_SendRingEventEvent e);
    
    public delegate void _DLGUBaseOpenApiEvents_SendChannelListEventEventHandler(object sender, _DLGUBaseOpenApiEvents_SendChannelListEventEvent e);
    
    public delegate void _DLGUBaseOpenApiEvents_SendChannelOutEventEventHandler(object sender, _DLGUBaseOpenApiEvents_SendChannelOutEventEvent e);
    
    public delegate void _DLGUBaseOpenApiEvents_SendLoginResultEventEventHandler(object sender, _DLGUBaseOpenApiEvents_SendLoginResultEventEvent e);
    
    public delegate void _DLGUBaseOpenApiEvents_SendCommandResultEventEventHandler(object sender, _DLGUBaseOpenApiEvents_SendCommandResultEventEvent e);
    
    public delegate void _DLGUBaseOpenApiEvents_SendEtcEventEventHandler(object sender, _DLGUBaseOpenApiEvents_SendEtcEventEvent e);
    
    public delegate void _DLGUBaseOpenApiEvents_SendSMSEventEventHandler(object sender, _DLGUBaseOpenApiEvents_SendSMSEventEvent e);
    
    public delegate void _DLGUBaseOpenApiEvents_SendPeerMsgEventEventHandler(object sender, _DLGUBaseOpenApiEvents_SendPeerMsgEventEvent e);
    
    public delegate void _DLGUBaseOpenApiEvents_SendDtmfEventEventHandler(object sender, _DLGUBaseOpenApiEvents_SendDtmfEventEvent e);
    
    public delegate void _DLGUBaseOpenApiEvents_SendCmdErrorEventEventHandler(object sender, _DLGUBaseOpenApiEvents_SendCmdErrorEventEvent e);
    
    /// <summary>
    /// Receives the control's COM events through the connection point that CreateSink opens, and
    /// hands each one to the matching RaiseOn method of its parent.
    /// </summary>
    public class AxMITEZOBaseOpenApiEventMulticaster : WellaRio._DLGUBaseOpenApiEvents {
        
        /// <summary>
        /// Set once by the constructor and never replaced, so one multicaster serves one control.
        /// The constructor does not check it: with null, the first event throws
        /// NullReferenceException at the RaiseOn call.
        /// </summary>
        private AxMITEZOBaseOpenApi parent;
        
        public AxMITEZOBaseOpenApiEventMulticaster(AxMITEZOBaseOpenApi parent) {
            this.parent = parent;
        }
        
        /// <summary>
        /// Every callback follows the same two steps: build a fresh argument object around the
        /// OCX's string, unchanged and unparsed, then raise on the parent. Any reading of the
        /// string is left to the parent's handlers.
        /// </summary>
        public virtual void SendRingEvent(string bstrRingEvent) {
            _DLGUBaseOpenApiEvents_SendRingEventEvent senderevent = new _DLGUBaseOpenApiEvents_SendRingEventEvent(bstrRingEvent);
            this.parent.RaiseOnSendRingEvent(this.parent, senderevent);
        }
        
        /// <summary>
        /// This event has no payload, so a plain EventArgs is passed, and the parent's raise method
        /// takes EventArgs rather than a class of its own.
        /// </summary>
        public virtual void SendNetworkErrorEvent() {
            System.EventArgs senderevent = new System.EventArgs();
            this.parent.RaiseOnSendNetworkErrorEvent(this.parent, senderevent);
        }
        
        /// <summary>
        /// The login result arrives as one string from the OCX. Deciding success or failure from it
        /// happens only in handlers of the parent's event.
        /// </summary>
        public virtual void SendLoginResultEvent(string bstrLoginResult) {
            _DLGUBaseOpenApiEvents_SendLoginResultEventEvent senderevent = new _DLGUBaseOpenApiEvents_SendLoginResultEventEvent(bstrLoginResult);
            this.parent.RaiseOnSendLoginResultEvent(this.parent, senderevent);
        }
        
        /// <summary>
        /// Command errors go through the same path as the other events: the message string is
        /// stored as given, with no check for null or empty.
        /// </summary>
        public virtual void SendCmdErrorEvent(string bstrMsgValue) {
            _DLGUBaseOpenApiEvents_SendCmdErrorEventEvent senderevent = new _DLGUBaseOpenApiEvents_SendCmdErrorEventEvent(bstrMsgValue);
            this.parent.RaiseOnSendCmdErrorEvent(this.parent, senderevent);
        }
        
        public virtual void SendEtcEvent(string bstrEventValue) {
            _DLGUBaseOpenApiEvents_SendEtcEventEvent senderevent = new _DLGUBaseOpenApiEvents_SendEtcEventEvent(bstrEventValue);
            this.parent.RaiseOnSendEtcEvent(this.parent, senderevent);
        }
    }
    
    /// <summary>
    ///_DLGUBaseOpenApiEvents_SendLoginResultEventEvent
    /// </summary>
    public class _DLGUBaseOpenApiEvents_SendLoginResultEventEvent {
        
        /// <summary>
        ///Parameter bstrLoginResult of type string
        /// </summary>
        public string bstrLoginResult;
        
        /// <summary>
        /// The value is kept in a public, writable field rather than a property, so a handler can
        /// read or replace it directly.
        /// </summary>
        public _DLGUBaseOpenApiEvents_SendLoginResultEventEvent(string bstrLoginResult) {
            this.bstrLoginResult = bstrLoginResult;
        }
    }
    
    /// <summary>
    ///_DLGUBaseOpenApiEvents_SendCmdErrorEventEvent
    /// </summary>
    public class _DLGUBaseOpenApiEvents_SendCmdErrorEventEvent {
        
        /// <summary>
        ///Parameter bstrMsgValue of type string
        /// </summary>
        public string bstrMsgValue;
        
        /// <summary>
        /// Stores the OCX's error text exactly as received.
        /// </summary>
        public _DLGUBaseOpenApiEvents_SendCmdErrorEventEvent(string bstrMsgValue) {
            this.bstrMsgValue = bstrMsgValue;
        }
    }
    
    /// <summary>
    ///_DLGUBaseOpenApiEvents_SendEtcEventEvent
    /// </summary>
    public class _DLGUBaseOpenApiEvents_SendEtcEventEvent {
        
        /// <summary>
        ///Parameter bstrEventValue of type string
        /// </summary>
        public string bstrEventValue;
        
        /// <summary>
        /// Stores the OCX's catch-all event string as received. Telling its kinds apart is the
        /// handlers' work.
        /// </summary>
        public _DLGUBaseOpenApiEvents_SendEtcEventEvent(string bstrEventValue) {
            this.bstrEventValue = bstrEventValue;
        }
    }
    
    /// <summary>
    /// The events below are only named by the wrapper; the tray does not handle them, so they carry
    /// nothing.
    /// </summary>
    public class _DLGUBaseOpenApiEvents_SendChannelListEventEvent {
    }
    
    /// <summary>
    /// Like the class above, this one has no fields or constructor arguments, so raising it passes
    /// no data.
    /// </summary>
    public class _DLGUBaseOpenApiEvents_SendChannelOutEventEvent {
    }
    
    public class _DLGUBaseOpenApiEvents_SendCommandResultEventEvent {
    }
    
    public class _DLGUBaseOpenApiEvents_SendSMSEventEvent {
    }
    
    public class _DLGUBaseOpenApiEvents_SendPeerMsgEventEvent {
    }
    
    public class _DLGUBaseOpenApiEvents_SendDtmfEventEvent {
    }
}
#pragma warning restore 1591
