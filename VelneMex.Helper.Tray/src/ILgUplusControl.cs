/*
 * Declares a disposable contract for logging in and out of a call-control component that raises
 * ring, network-error and notice events.
 */
using AxWellaRio;

namespace VelneMex.Helper.Tray;

/// <summary>
/// MITEZO+ 콜매니저 OCX(LGUBASEOPENAPI) 제어.
/// </summary>
internal interface ILgUplusControl : IDisposable
{
    bool Login(string id, string password);
    void Logout();
    event Action<string> RingEvent;
    event Action NetworkError;
    event Action<string, string> Notice;
}
