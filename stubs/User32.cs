// Stand-in for the user32.dll functions behind a global keyboard hook and key injection
// (SetWindowsHookEx with WH_KEYBOARD_LL, CallNextHookEx, UnhookWindowsHookEx, SendInput), which are
// Windows-only and cannot be had here. It declares only what DriverKeyboardWedge and KeySender use.
// The machine's keyboard and the window that has the focus are played by stubs/keyboard_peer.py over
// loopback TCP, whose address comes from TORRADOR_KEYBOARD_PEER (host:port); without it setting a
// hook fails. Each "KEY <vk> <scan> down|up [ext]" line from the peer runs through the installed
// hook procedures as the system's key events do (newest hook first, each passing it on with
// CallNextHookEx; a KBDLLHOOKSTRUCT in lParam, stamped with the tick count it arrived at). An event
// no hook swallowed (a nonzero return) goes on to the focused window: "PASS <vk> <scan> down|up
// [ext] [injected] [unicode]" back to the peer. SendInput's keyboard INPUTs are injected input: they
// run through the hooks marked LLKHF_INJECTED and go on the same way, KEYEVENTF_SCANCODE taking the
// key from wScan and KEYEVENTF_UNICODE typing wScan as a character. Events are handled one at a time
// in order, on the thread that set the first hook when that is a WinForms thread (as Windows calls a
// low-level hook through the setting thread's message loop), else on the stand-in's own thread.
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace Torrador.DeviceManager.Drivers
{
    public static class User32
    {
        public const string PeerVariable = "TORRADOR_KEYBOARD_PEER";

        public const int WH_KEYBOARD_LL = 13;
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_KEYUP = 0x0101;
        public const int WM_SYSKEYDOWN = 0x0104;
        public const uint LLKHF_EXTENDED = 0x01;
        public const uint LLKHF_INJECTED = 0x10;
        public const uint LLKHF_UP = 0x80;

        private const uint INPUT_KEYBOARD = 1;
        private const uint KEYEVENTF_EXTENDEDKEY = 0x0001;
        private const uint KEYEVENTF_KEYUP = 0x0002;
        private const uint KEYEVENTF_UNICODE = 0x0004;
        private const uint KEYEVENTF_SCANCODE = 0x0008;
        private const uint VK_PACKET = 0xE7;

        public delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        public struct KBDLLHOOKSTRUCT
        {
            public uint vkCode;
            public uint scanCode;
            public uint flags;
            public uint time;
            public UIntPtr dwExtraInfo;
        }

        private class Hook
        {
            public IntPtr Handle;
            public LowLevelKeyboardProc Proc;
        }

        private static readonly object Sync = new object();
        private static readonly List<Hook> Hooks = new List<Hook>();
        private static readonly BlockingCollection<KBDLLHOOKSTRUCT> Events = new BlockingCollection<KBDLLHOOKSTRUCT>();
        private static readonly Dictionary<uint, uint> KeyOfScanCode = new Dictionary<uint, uint>();
        private static Control _hookThread;
        private static StreamWriter _peer;
        private static int _nextHandle;
        private static Thread _dispatcher;

        public static IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId)
        {
            if (idHook != WH_KEYBOARD_LL)
            {
                throw new Win32Exception(87, "Only WH_KEYBOARD_LL is stood in for");
            }

            lock (Sync)
            {
                if (Hooks.Count == 0)
                {
                    Connect();
                    _hookThread = null;
                    if (SynchronizationContext.Current is WindowsFormsSynchronizationContext)
                    {
                        _hookThread = new Control();
                        _hookThread.CreateControl();
                    }
                }
                var hook = new Hook { Handle = new IntPtr(++_nextHandle), Proc = lpfn };
                Hooks.Insert(0, hook);
                return hook.Handle;
            }
        }

        public static bool UnhookWindowsHookEx(IntPtr hhk)
        {
            lock (Sync)
            {
                return Hooks.RemoveAll(h => h.Handle == hhk) > 0;
            }
        }

        public static IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam)
        {
            Hook next;
            lock (Sync)
            {
                var index = Hooks.FindIndex(h => h.Handle == hhk);
                next = index >= 0 && index + 1 < Hooks.Count ? Hooks[index + 1] : null;
            }
            return next == null ? IntPtr.Zero : next.Proc(nCode, wParam, lParam);
        }

        public static uint SendInput<T>(uint nInputs, T[] pInputs, int cbSize) where T : struct
        {
            var buffer = Marshal.AllocHGlobal(cbSize);
            try
            {
                uint sent = 0;
                // The keyboard member follows the type field at the union's alignment: 4 in the
                // 28-byte 32-bit INPUT, 8 in the 40-byte 64-bit one.
                var union = cbSize == 28 ? 4 : 8;
                for (var i = 0; i < nInputs && i < pInputs.Length; i++)
                {
                    Marshal.StructureToPtr(pInputs[i], buffer, false);
                    if ((uint)Marshal.ReadInt32(buffer) != INPUT_KEYBOARD || _peer == null)
                    {
                        continue;
                    }
                    uint vk = (ushort)Marshal.ReadInt16(buffer, union);
                    uint scan = (ushort)Marshal.ReadInt16(buffer, union + 2);
                    var flags = (uint)Marshal.ReadInt32(buffer, union + 4);

                    var key = new KBDLLHOOKSTRUCT { time = (uint)Environment.TickCount, flags = LLKHF_INJECTED };
                    if ((flags & KEYEVENTF_UNICODE) != 0)
                    {
                        key.vkCode = VK_PACKET;
                        key.scanCode = scan;
                    }
                    else
                    {
                        key.scanCode = scan & 0xFF;
                        lock (Sync)
                        {
                            key.vkCode = (flags & KEYEVENTF_SCANCODE) != 0 && KeyOfScanCode.TryGetValue(key.scanCode, out var mapped) ? mapped : vk;
                        }
                    }
                    key.flags |= ((flags & KEYEVENTF_EXTENDEDKEY) != 0 ? LLKHF_EXTENDED : 0) | ((flags & KEYEVENTF_KEYUP) != 0 ? LLKHF_UP : 0);
                    Events.Add(key);
                    sent++;
                }
                return sent;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private static void Connect()
        {
            var peer = Environment.GetEnvironmentVariable(PeerVariable);
            if (string.IsNullOrWhiteSpace(peer))
            {
                throw new Win32Exception(1404, "No keyboard to hook (" + PeerVariable + " is not set)");
            }

            // A new first hook gets a new connection, to whichever keyboard the variable names now.
            var parts = peer.Split(':');
            var tcp = new TcpClient(parts[0], int.Parse(parts[1]));
            _peer?.Dispose();
            _peer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            var reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
            new Thread(() => Read(reader)) { IsBackground = true, Name = "Keyboard stand-in" }.Start();
            if (_dispatcher == null)
            {
                _dispatcher = new Thread(Dispatch) { IsBackground = true, Name = "Keyboard hook stand-in" };
                _dispatcher.Start();
            }
        }

        private static void Read(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var parts = line.Split(' ');
                    if (parts.Length < 4 || parts[0] != "KEY")
                    {
                        continue;
                    }
                    var key = new KBDLLHOOKSTRUCT { vkCode = uint.Parse(parts[1]), scanCode = uint.Parse(parts[2]), time = (uint)Environment.TickCount };
                    key.flags = (parts[3] == "up" ? LLKHF_UP : 0) | (parts.Contains("ext") ? LLKHF_EXTENDED : 0);
                    lock (Sync)
                    {
                        KeyOfScanCode[key.scanCode] = key.vkCode;
                    }
                    Events.Add(key);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                // The connection was closed or replaced.
            }
        }

        private static void Dispatch()
        {
            foreach (var key in Events.GetConsumingEnumerable())
            {
                var swallowed = false;
                Control hookThread;
                lock (Sync)
                {
                    hookThread = Hooks.Count > 0 ? _hookThread : null;
                }
                if (hookThread != null)
                {
                    hookThread.Invoke(new Action(() => swallowed = RunHooks(key)));
                }
                else
                {
                    swallowed = RunHooks(key);
                }

                if (!swallowed)
                {
                    var line = "PASS " + key.vkCode + " " + key.scanCode + ((key.flags & LLKHF_UP) != 0 ? " up" : " down") +
                        ((key.flags & LLKHF_EXTENDED) != 0 ? " ext" : "") + ((key.flags & LLKHF_INJECTED) != 0 ? " injected" : "") +
                        (key.vkCode == VK_PACKET ? " unicode" : "");
                    lock (Sync)
                    {
                        try
                        {
                            _peer?.WriteLine(line);
                        }
                        catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                        {
                            // The keyboard went away; the window sees nothing more.
                        }
                    }
                }
            }
        }

        private static bool RunHooks(KBDLLHOOKSTRUCT key)
        {
            Hook first;
            lock (Sync)
            {
                first = Hooks.FirstOrDefault();
            }
            if (first == null)
            {
                return false;
            }

            var lParam = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(KBDLLHOOKSTRUCT)));
            try
            {
                Marshal.StructureToPtr(key, lParam, false);
                var message = (key.flags & LLKHF_UP) != 0 ? WM_KEYUP : WM_KEYDOWN;
                return first.Proc(0, new IntPtr(message), lParam) != IntPtr.Zero;
            }
            finally
            {
                Marshal.FreeHGlobal(lParam);
            }
        }
    }
}
