using System;
using System.IO.Ports;
using System.Threading;

namespace Torrador.DeviceManager.Drivers
{
    public static class SerialPortPolling
    {
        /// <summary>
        /// Mono never raises SerialPort.DataReceived. Under Mono a background thread watches
        /// BytesToRead and calls the handler as the event would, one call at a time, until the port
        /// is closed; elsewhere the event does the work and this does nothing.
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
                catch (Exception) when (!port.IsOpen)
                {
                    // Closed while reading.
                }
            }) { IsBackground = true, Name = "Serial port " + port.PortName }.Start();
        }
    }
}
