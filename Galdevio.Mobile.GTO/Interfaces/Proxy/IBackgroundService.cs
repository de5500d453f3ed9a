/*
 * Contract for a background service that logs in with credentials, exposes the resulting logon
 * data, starts, stops and takes engineer updates.
 */
using System.Threading.Tasks;
using Galdevio.Mobile.GTO.Interfaces.ICore;

namespace Galdevio.Mobile.GTO.Interfaces.Proxy
{
  // ReSharper disable once InconsistentNaming
  public interface IBackgroundService
  {
    bool IsStarted { get; }
    ILogonData LogonData { get; }
     
    Task Login(string userName, string password);
    
     Task Start();
    void Stop(bool resetToken);
    
    void UpdateEngineer(IEngineerUpdate update);
    }
}
