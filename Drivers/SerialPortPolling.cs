using System;
using System.IO.Ports;
using System.Threading;
using Torrador.DeviceManager.Shared;

namespace Torrador.DeviceManager.Drivers
{
    public static class SerialPortPolling
    {
        /// <summary>
        /// Mono never raises SerialPort.DataReceived. Under Mono a background thread watches
        /// BytesToRead and calls the handler as the event would, one call at a time, until the port
        /// is closed or fails; elsewhere the event does the work and this does nothing.
        /// </summary>
        public static void PollDataReceivedUnderMono(this SerialPort port, SerialDataReceivedEventHandler handler)
        {
            if (Type.GetType("Mono.Runtime") == null)
            {
                return;
            }

            new Thread(() =>
            {
                try
                {
                    while (port.IsOpen)
                    {
                        if (port.BytesToRead > 0)
                        {
                            handler(port, null);
                        }
                        else
                        {
                            Thread.Sleep(10);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Closed while reading, or the device went away: this port's poll ends.
                    if (port.IsOpen)
                    {
                        SharedUtilities.AddToLogFile(ex);
                    }
                }
            }) { IsBackground = true, Name = "Serial port " + port.PortName }.Start();
        }
    }
}
