// Stand-in for Interop.WellaRio, the interop assembly that the call-manager OCX's type library
// gives on Windows (tlbimp). Only the types that AxWellaRio uses, so the wrapper builds where
// the OCX is not installed; under Mono no COM object is ever created, so nothing here runs.
namespace WellaRio {

    /// <summary>The OCX's command interface: the methods that AxMITEZOBaseOpenApi calls.</summary>
    public interface _DLGUBaseOpenApi {
        /// <summary>
        /// Unlike an interface made by tlbimp, this one has no ComImport, Guid or DispId
        /// attributes, so it could not be bound to a real COM object.
        /// </summary>
        void GetPeerInfo(string strPeer);
        void GetCallHistory(string strSearchCat, string strInOut, string strStart, string strEnd, string strSearch);
        void Hold();
        void Unhold();
        void Pickup(string strPickup);
        void EncConnectServer(string strAddress, string strPort, string strUserID, string strUserPwd);
        void GetEncStr(string commonstr);
        void SetAutoReconnect(short nTime);
        void SendPeerMsg(string strType, string strInfo, string strPeers, string strMsg);
        void RedirectConference(string room);
        void InviteConference(string room, string strPeers);
        void RemoveConference(string room, string channels);
        void JoinConference(string room);
        void GetStatusPeers(string strPeers, string room);
        void GetBlindDtmf(string strSound, string digitLen);
        void GetRecordList(string strInOut, string strStart, string strEnd, string strSearch);
        void CallWithConference(string room, string strPeers);
        void MagAddrList(string cmd, string keyidx, string grpname, string pname, string telnum1, string telnum2, string telnum3, string telnum4, string telnum5, string defnum, string memo);
        void SetVarInfo(string varName, string varValue, string strOption);
        void GetVarInfo(string varName);
        bool LoginByAdmin(string strId, string strPasswd, string strServer);
        void GetConfMemberList(string strRoom);
        void SetLoginType(string strMode);
        bool LoginBySWPMULTI(string strId, string strPasswd, string strServer);
        void GetRecvSmsList(string strPage, string strCat);
        void TalkAnswer(string strChannel);
        void GetRecvSmsListExt(string strPage, string strCat, string strStartDate, string strEndDate);
        void GetCallHistoryExt(string strSearchCat, string strInOut, string strStart, string strEnd, string strSearch, string strPage);
        void GetForwardCalls(string strPage, string strStartDate, string strEndDate);
        void AboutBox();
        bool ConnectServer(string strAddress, string strPort, string strUserID, string strUserPwd);
        void GetQStatus(string strType, string strQueue, string strPeer);
        bool IsConnected();
        void DisconnectServer();
        void Click2Call(string strPhoneNum, string strCID, string strContext);
        void SetLogMode(short bSave);
        void SetEncryption(short bUse);
        void SendSIPCommand(string strCommand);
        bool LoginBySWP(string strId, string strPasswd, string strServer);
        void SetOamServerIP(string strOamUrl);
        void HangUp();
        void Answer();
        void Transfer(string strExten);
        void AtXfer(string strExten);
        void AtXferCID(string strExten, string strCID);
        bool LoginServer(string strId, string strPasswd, string strServer);
        void SetSeedEncryption();
        void RemoteCall(string caller1, string callerId, string caller2, string context);
        void GetSettingInfo(string strType);
        void SetAgentStatus(string agentID, string agentStatus);
        void QueueLogin(string strExten, string strQueue);
        void QueueLogout(string strExten, string strQueue);
        void QueueStatus(string strExten, string strQueue, string strPaused, string strState);
        void HangUpDst();
        void HangUpChannel(string strChannel);
        void SetHeartBeat(short nTime);
        void SpyExten(string strExten, string strMode);
        void SetForward(string strUse, string strForwardType, string strForwardCall, string forwardTimeStart, string forwardTimeEnd, string forwardEtc);
        void StartRecord();
        void StopRecord();
        void SendSMS(string strType, string strInfo, string strPeers, string strMsg);
        void SetUserInfo(string strType, string strValue);
    }

    /// <summary>The OCX's event interface: the events that the tray handles.</summary>
    public interface _DLGUBaseOpenApiEvents {
        /// <summary>
        /// The tlbimp event interface is a dispinterface marked with a Guid and DispIds, which a
        /// connection point needs. This plain interface has neither.
        /// </summary>
        void SendRingEvent(string bstrRingEvent);
        void SendNetworkErrorEvent();
        void SendLoginResultEvent(string bstrLoginResult);
        void SendCmdErrorEvent(string bstrMsgValue);
        void SendEtcEvent(string bstrEventValue);
    }
}
