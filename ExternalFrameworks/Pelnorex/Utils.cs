/*
 * Holds stateless helpers for the Pelnorex code: lookups that scan a device sequence for a first
 * match, stream and list copying, and a helper that runs an action on the thread that owns a
 * control.
 */
using Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex
{
    public static class Utils
    {
        /// <summary>
        /// Compares with string ==, which is ordinal and case-sensitive. Returns the first of any
        /// duplicate ids, or null when the sequence is empty or nothing matches.
        /// </summary>
        public static DeviceEntity GetDeviceById(IEnumerable<DeviceEntity> entities, string deviceId)
        {
            foreach (DeviceEntity ce in entities)
            {
                if (ce.DeviceId == deviceId)
                    return ce;
            }
            return null;
        }
        /// <summary>
        /// Matches RemoteLocation as exact text, so two differently written forms of the same
        /// address do not match.
        /// </summary>
        public static DeviceEntity GetDeviceByIpAddress(IEnumerable<DeviceEntity> entities, string ipAddress)
        {
            foreach (DeviceEntity ce in entities)
            {
                if (ce.RemoteLocation == ipAddress)
                    return ce;
            }
            return null;
        }
        public static long CopyTo(Stream source, Stream destination)
        {
            byte[] buffer = new byte[2048]; // fairly arbitrary size
            int bytesRead;
            long totalBytes = 0;

            // A Read that returns 0 marks the end of the source; both streams are used from their
            // current positions and are neither rewound nor flushed.
            while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, bytesRead);
                totalBytes += bytesRead;
            }

            return totalBytes;
        }
        /// <summary>
        /// Returns the items after the first num: for 5 items and num 2 it returns the last 3.
        /// </summary>
        public static List<byte> Skip(List<byte> bytes, int num)
        {
            List<byte> newBytes = new List<byte>();
            // If num is at or beyond Count, the loop never runs and an empty list is returned; a
            // negative num makes bytes[i] throw ArgumentOutOfRangeException.
            for (int i = num; i < bytes.Count; i++)
            {
                newBytes.Add(bytes[i]);
            }
            return newBytes;
        }
        /// <summary>
        /// On another thread, BeginInvoke queues call and returns without waiting, so call may run
        /// after SafeInvoke has returned; on the owner's thread, call runs inline.
        /// </summary>
        public static void SafeInvoke<T>(T isi, System.Action<T> call) where T : System.ComponentModel.ISynchronizeInvoke
        {
            if (isi.InvokeRequired)
            {
                isi.BeginInvoke(call, new object[] { isi });
            }
            else
                call(isi);
        }
    }

}
