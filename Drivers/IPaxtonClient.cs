/*
 * Connects with host, port, credentials and log file, controls gates by id, and reports swipes via
 * an event.
 */
namespace Torrador.DeviceManager.Drivers
{
  public interface IPaxtonClient
  {
    event PaxtonCardSwippedHandler OnPaxtonCardSwipped;

    bool Connect(string host, int port, string userName, string password, string logFile);
    bool MonitorGate(int gateId);
    bool OpenGate(int gateId, int openTime);

    void CleanUp();
  }
}
