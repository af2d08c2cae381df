/*
 * Carries a list of GateItem entries, each with a GateNumber string and an IsExit flag. Gates
 * starts as an empty list, not null.
 */
using System;
using System.Collections.Generic;

namespace Torrador.DeviceManager.Devices
{
    public class GateListReceivedEventArgs : EventArgs
    {
        public List<GateItem> Gates { get; set; }
        
        public GateListReceivedEventArgs()
        {
            Gates = new List<GateItem>();
        }
    }

    public class GateItem 
    {
        public String GateNumber { get; set; }
        public bool IsExit { get; set; }
    }
}
