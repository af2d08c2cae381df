using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Torrador.DeviceManager.Devices;
using Torrador.DeviceManager.Drivers.Exceptions;
using Torrador.DeviceManager.Drivers.Interfaces;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Keyboard-wedge barcode scanner: the scanner types each barcode as keystrokes on the
    /// machine's keyboard. A low-level keyboard hook holds back every key as it comes. Keys that
    /// follow each other within MaxTimeBetweenKeys milliseconds and end with TerminatingCharacter
    /// are a barcode when they begin with the start sentinel, end with the end sentinel and fit the
    /// masks: they are raised as OnBarcodeReceived (without the sentinels and terminator) and never
    /// typed. Any other keys go on, in order, to where they were going through KeySender, once
    /// MaxTimeBetweenKeys passes without a key or as soon as they cannot be a barcode.
    /// CharacterMask is a regular expression each barcode character must match (e.g. "[0-9A-Z]");
    /// InputMask is a masked-text mask the whole barcode must fill (e.g. "M00000"); empty means any.
    /// Characters are read with the US keyboard layout.
    /// </summary>
    public class DriverKeyboardWedge : KeyboardWedge, IDriver
    {
        #region Fields

        private const uint VK_SHIFT = 0x10;
        private const uint VK_LSHIFT = 0xA0;
        private const uint VK_RSHIFT = 0xA1;

        /// <summary>
        /// Virtual-key codes of the US layout's punctuation keys, with their plain and shifted
        /// characters.
        /// </summary>
        private static readonly Dictionary<uint, string> Punctuation = new Dictionary<uint, string>
        {
            { 0x20, "  " }, { 0xBD, "-_" }, { 0xBB, "=+" }, { 0xDB, "[{" }, { 0xDD, "]}" }, { 0xBA, ";:" },
            { 0xDE, "'\"" }, { 0xC0, "`~" }, { 0xDC, "\\|" }, { 0xBC, ",<" }, { 0xBE, ".>" }, { 0xBF, "/?" },
        };

        private const string ShiftedDigits = ")!@#$%^&*(";

        private readonly object _lock = new object();
        /// <summary>Key events held back, in the order they came.</summary>
        private readonly List<HeldKey> _held = new List<HeldKey>();
        /// <summary>Keys pressed as part of a barcode whose release is still to come.</summary>
        private readonly HashSet<uint> _barcodeKeysDown = new HashSet<uint>();
        private User32.LowLevelKeyboardProc _hookProc;
        private IntPtr _hook = IntPtr.Zero;
        private System.Threading.Timer _releaseTimer;
        private bool _shift;
        private Regex _characterMask;

        private class HeldKey
        {
            public User32.KBDLLHOOKSTRUCT Key;
            public bool Down;
            public char Character;
        }

        #endregion

        #region Events

        public override event BarcodeReceivedHandler OnBarcodeReceived;
        public override event BarcodeErrorHandler OnBarcodeError;

        #endregion

        #region IDriver Members

        /// <summary>
        /// Prepares the masks; an invalid one throws, so a validating load refuses the device.
        /// </summary>
        public void Initialize()
        {
            _characterMask = string.IsNullOrEmpty(CharacterMask) ? null : new Regex("^(?:" + CharacterMask + ")$");
            if (!string.IsNullOrEmpty(InputMask))
            {
                new MaskedTextProvider(InputMask);
            }
        }

        /// <exception cref="DriverInitialisationFailure">Thrown when the keyboard hook cannot be set.</exception>
        public void DeviceInitialize()
        {
            _hookProc = HookProc;
            _releaseTimer = new System.Threading.Timer(_ => { lock (_lock) { ReleaseHeld(); } });
            try
            {
                _hook = User32.SetWindowsHookEx(User32.WH_KEYBOARD_LL, _hookProc, Marshal.GetHINSTANCE(GetType().Module), 0);
            }
            catch (Exception ex)
            {
                throw new DriverInitialisationFailure(ex.Message);
            }

            if (_hook == IntPtr.Zero)
            {
                throw new DriverInitialisationFailure(new Win32Exception(Marshal.GetLastWin32Error()).Message);
            }
        }

        /// <summary>
        /// Unhooks the keyboard; keys still held back go on.
        /// </summary>
        public void DeviceTerminate()
        {
            if (_hook != IntPtr.Zero)
            {
                User32.UnhookWindowsHookEx(_hook);
                _hook = IntPtr.Zero;
            }

            _releaseTimer?.Dispose();
            lock (_lock)
            {
                ReleaseHeld();
            }
        }

        #endregion

        #region Device Members

        public override string ToFriendlyName()
        {
            return Strings.FRIENDLYNAME_KEYBOARDWEDGE;
        }

        public override string GetDeviceDetails()
        {
            return Strings.DETAILS_KEYBOARDWEDGE;
        }

        #endregion

        #region Private Members

        private IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // Injected keys (those sent on below, and any other program's) pass straight through.
            if (nCode >= 0)
            {
                var key = (User32.KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(User32.KBDLLHOOKSTRUCT));
                var down = wParam == (IntPtr)User32.WM_KEYDOWN || wParam == (IntPtr)User32.WM_SYSKEYDOWN;
                if ((key.flags & User32.LLKHF_INJECTED) == 0 && Hold(key, down))
                {
                    return (IntPtr)1;
                }
            }

            return User32.CallNextHookEx(_hook, nCode, wParam, lParam);
        }

        /// <summary>
        /// Takes one key event from the keyboard. Returns true when it is held back or used.
        /// </summary>
        private bool Hold(User32.KBDLLHOOKSTRUCT key, bool down)
        {
            string barcode = null;
            lock (_lock)
            {
                if (!down && _barcodeKeysDown.Remove(key.vkCode))
                {
                    return true;
                }

                // A gap longer than a scanner leaves between keys: what was held was typed by hand.
                var lastDown = _held.LastOrDefault(h => h.Down);
                if (down && lastDown != null && unchecked((int)(key.time - lastDown.Key.time)) > MaxTimeBetweenKeys)
                {
                    ReleaseHeld();
                }

                if (key.vkCode == VK_SHIFT || key.vkCode == VK_LSHIFT || key.vkCode == VK_RSHIFT)
                {
                    _shift = down;
                }

                _held.Add(new HeldKey { Key = key, Down = down, Character = down ? CharacterOf(key.vkCode, _shift) : '\0' });

                var text = new string(_held.Where(h => h.Down && h.Character != '\0').Select(h => h.Character).ToArray());
                if (down && TerminatingCharacter.Length > 0 && text.EndsWith(TerminatingCharacter))
                {
                    barcode = GetBarcode(text.Substring(0, text.Length - TerminatingCharacter.Length));
                    if (barcode == null)
                    {
                        ReleaseHeld();
                    }
                    else
                    {
                        foreach (var held in _held)
                        {
                            if (held.Down)
                            {
                                _barcodeKeysDown.Add(held.Key.vkCode);
                            }
                            else
                            {
                                _barcodeKeysDown.Remove(held.Key.vkCode);
                            }
                        }
                        _held.Clear();
                    }
                }

                if (_held.Count > 0)
                {
                    _releaseTimer.Change(MaxTimeBetweenKeys, Timeout.Infinite);
                }
            }

            if (barcode != null)
            {
                OnBarcodeReceived?.Invoke(this, new BarcodeReceivedEventArgs(this, barcode, ScannerNumber));
            }

            return true;
        }

        /// <summary>
        /// The barcode in the text typed before the terminator, or null when it is not one.
        /// </summary>
        private string GetBarcode(string text)
        {
            if (!text.StartsWith(KeyboardWedgeStartSentinel) || !text.EndsWith(KeyboardWedgeEndSentinel) ||
                text.Length <= KeyboardWedgeStartSentinel.Length + KeyboardWedgeEndSentinel.Length)
            {
                return null;
            }

            var barcode = text.Substring(KeyboardWedgeStartSentinel.Length, text.Length - KeyboardWedgeStartSentinel.Length - KeyboardWedgeEndSentinel.Length);

            if (_characterMask != null && !barcode.All(c => _characterMask.IsMatch(c.ToString())))
            {
                return null;
            }

            if (!string.IsNullOrEmpty(InputMask))
            {
                var mask = new MaskedTextProvider(InputMask);
                if (!mask.Set(barcode) || !mask.MaskCompleted || mask.ToString(false, true) != barcode)
                {
                    return null;
                }
            }

            return barcode;
        }

        /// <summary>
        /// Sends the held key events on, in order, as the keyboard made them. Called under the lock.
        /// </summary>
        private void ReleaseHeld()
        {
            foreach (var held in _held)
            {
                var extended = (held.Key.flags & User32.LLKHF_EXTENDED) != 0 ? 0xE000 : 0;
                KeySender.SendKey((int)held.Key.scanCode | extended, held.Down);
            }
            _held.Clear();
        }

        /// <summary>
        /// The character a key types on the US layout, or '\0' for a key that types none.
        /// </summary>
        private static char CharacterOf(uint vkCode, bool shift)
        {
            if (vkCode >= 'A' && vkCode <= 'Z')
            {
                return shift ? (char)vkCode : char.ToLowerInvariant((char)vkCode);
            }
            if (vkCode >= '0' && vkCode <= '9')
            {
                return shift ? ShiftedDigits[(int)vkCode - '0'] : (char)vkCode;
            }
            if (vkCode >= 0x60 && vkCode <= 0x69)
            {
                return (char)('0' + vkCode - 0x60);
            }
            if (vkCode == 0x0D)
            {
                return '\r';
            }
            if (vkCode == 0x09)
            {
                return '\t';
            }
            return Punctuation.TryGetValue(vkCode, out var chars) ? chars[shift ? 1 : 0] : '\0';
        }

        #endregion
    }
}
