/*
 * Event handler signature for a card swipe, taking legacy-integration PaxtonCardSwippedEventArgs.
 */
using Torrador.DeviceManager.Legacy.Integrations;

namespace Torrador.DeviceManager.Drivers
{
  public delegate void PaxtonCardSwippedHandler(object sender, PaxtonCardSwippedEventArgs args);
}
