using System;
using System.Runtime.InteropServices;

namespace Torrador.DeviceManager.Drivers
{
    /// <summary>
    /// Sends one key event per call through SendInput, picking the INPUT layout that matches the
    /// bitness of the current process.
    /// </summary>
    public static class KeySender
    {
        #region constants

        /// <summary>
        /// Value 1 tells SendInput to read the keyboard member of the INPUT union.
        /// </summary>
        private const uint INPUT_KEYBOARD = 0x0001;

        private const int KEY_EXTENDED = 0x0001;
        private const uint KEY_UP = 0x0002;
        /// <summary>
        /// With this flag set, SendInput takes the key from ScanCode and ignores VirtualKeyCode.
        /// </summary>
        private const uint KEY_SCANCODE = 0x0008;


        #endregion

        #region public

        //This is used to send 32 bit(application) keystrokes even when running on 64 bit(applicaion and OS) which is
        //perfectly OK as long as these keystrokes are not sent to 64 bit applications.
        public static uint SendInput32(uint numInputs, SEND_INPUT_FOR_32_BIT[] sendInputsFor, int cbSize) => User32.SendInput(numInputs, sendInputsFor, cbSize);

        //This should me used for 64 bit application to send 64 bit keystrokes(does not work for 32 bit applications)
        public static uint SendInput64(uint numInputs, SEND_INPUT_FOR_64_BIT[] sendInputsFor, int cbSize) => User32.SendInput(numInputs, sendInputsFor, cbSize);

        private static void press(int scanCode)
        {
            SendKey(scanCode, true);
        }

        private static void release(int scanCode)
        {
            SendKey(scanCode, false);
        }

        /// <summary>
        /// The low byte of scanCode is the scan code, and a high byte of 0xE0 marks an extended
        /// key. press true sends key down, false sends key up.
        /// </summary>
        public static void SendKey(int scanCode, bool press)
        {
            //result should be the number of events successfully inserted
            uint result;

            // IntPtr.Size is 8 only in a 64-bit process. The struct passed to SendInput must match
            // the process layout, or the size check fails.
            if (IntPtr.Size == 8)
            {
                //to use SendInput64 you have to use SEND_INPUT_FOR_64_BIT structure, and it looks like you
                //have to use it from within 64 bit process
                result = SendInput64(scanCode, press);
            }
            else
            {
                result = SendInput32(scanCode, press);
            }

            // Only one event is sent, so any return value other than 1 means it was not inserted.
            if (result != 1)
            {
                throw new Exception("Could not send key: " + scanCode);
            }
        }

        //This is api used for running on 64 bit device
        private static uint SendInput64(int scanCode, bool press)
        {
            //You cannot use MapVirtualKey for scan codes and run this on 64 bit applications
            //Instead you can use DirectInput
            //To learn more about scan codes in DirectInput use this resource - http://www.gamespp.com/directx/directInputKeyboardScanCodes.html
            SEND_INPUT_FOR_64_BIT[] inputs = new SEND_INPUT_FOR_64_BIT[1];
            inputs[0].InputType = INPUT_KEYBOARD;
            inputs[0].KeyboardInputStruct = new KEYBOARD_INPUT_FOR_64_BIT();
            inputs[0].KeyboardInputStruct.Flags = KEY_SCANCODE;

            //try to identify if this key is extended key, for example left shift and numpad 7 will not pass this .. I guess
            //(for now at least I do not have a way to insert the right values .. you can see the explanation why in "The scan code" section
            //of following link: http://www.microsoft.com/msj/1099/keyboard/keyboard.aspx)

            //link to a table of all key codes https://msdn.microsoft.com/en-us/library/dd375731%28v=VS.85%29.aspx
            if ((scanCode & 0xFF00) == 0xE000)
            {
                // For example, 0xE048 has a high byte of 0xE0, so it gets the extended flag.
                inputs[0].KeyboardInputStruct.Flags |= KEY_EXTENDED;
            }

            if (press)
            {
                // The key-down event sends only the low byte, so 0xE048 goes out as 0x48 and the
                // extended flag carries the prefix.
                inputs[0].KeyboardInputStruct.ScanCode = (ushort)(scanCode & 0xFF);
            }
            else
            {
                inputs[0].KeyboardInputStruct.ScanCode = (ushort)(scanCode & 0xFF);
                inputs[0].KeyboardInputStruct.Flags |= KEY_UP;

            }

            // cbSize is the size of one element, 40 bytes for this layout. SendInput rejects any
            // size that differs from the native 64-bit INPUT.
            return SendInput64(1, inputs, Marshal.SizeOf(inputs[0]));
        }

        //This is api used for running on 32 bit devices
        private static uint SendInput32(int scanCode, bool press)
        {
            SEND_INPUT_FOR_32_BIT[] inputs = new SEND_INPUT_FOR_32_BIT[1];
            inputs[0].InputType = INPUT_KEYBOARD;
            inputs[0].KeyboardInputStruct = new KEYBOARD_INPUT_FOR_32_BIT();
            inputs[0].KeyboardInputStruct.Flags = KEY_SCANCODE;

            //Why scan code should be identified as extended is explained in the 64bit version
            if ((scanCode & 0xFF00) == 0xE000)
            {
                inputs[0].KeyboardInputStruct.Flags |= KEY_EXTENDED;
            }

            if (press)
            {
                inputs[0].KeyboardInputStruct.ScanCode = (ushort)(scanCode & 0xFF);
            }
            else
            {
                inputs[0].KeyboardInputStruct.ScanCode = (ushort)(scanCode & 0xFF);
                inputs[0].KeyboardInputStruct.Flags |= KEY_UP;

            }

            // cbSize is the size of one element, 28 bytes for this layout, which matches the
            // native 32-bit INPUT.
            return SendInput32(1, inputs, Marshal.SizeOf(inputs[0]));
        }
        #endregion

        #region Nested Classes


        //It may seem that structures looks complicated with all these explicit layout ... etc
        //but what is really hapenning there is that
        //In C language structures are declared differently than in C#
        // INPUT structure is declared in C as follows:
        // typedef struct tagINPUT {
        //                 DWORD type;
        // union
        //   {
        //     MOUSEINPUT mi;
        //     KEYBOARDINPUT ki;
        //     HARDWAREINPUT hi;
        //   };
        // } INPUT;
        // As you can see unions in C are very similar to classes in C#
        // However the use of explicit layout (StructLayout(LayoutKind.Explicit)) in C# structes
        // gives us the ability to use the very same structeres for 32 and 64 bit implementation
        // because then we can use exactly the same byte offset for KEYBOARD_INPUT.KeyboardInput among different architectures
        // while without the use of these StructLayout we would probably have to provide different offset for
        // 64 and 32 bit implementations. (which would be needed when making the call using Marshal.SizeOf)
        // ... confused? - what made me understand all this is this forum post http://www.pinvoke.net/default.aspx/user32.sendInput
        // - where the author of the post struggled a bit to get 64 and 32 bit versions working

        // For a more detailed explanation of the same structures http://www.codeproject.com/Articles/9490/KeyPressSim-sending-key-presses-to-the-Windows-har.aspx

        //KEYBOARDINPUT structure was used when I was not aware of explicit layout and was using Marshal.OffsetOf. It seems that they cover 
        //little different details so here it is here anyway

        struct KEYBOARD_INPUT_32
        {
            public uint type;
            public UInt16 vk;
            public UInt16 scanCode;
            public uint flags;
            public uint time;
            public uint extrainfo;
            public uint padding1;
            public uint padding2;
        }


        //for 32 bit applications(when application is 32 bit regardless of OS bitness)
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct KEYBOARD_INPUT_FOR_32_BIT
        {
            /// <summary>
            /// Pack = 1 gives 2+2+4+4+4+4+4 = 24 bytes. The padding fields fill the union out to
            /// the size of its largest member.
            /// </summary>
            public UInt16 VirtualKeyCode;
            public UInt16 ScanCode;
            public uint Flags;
            public uint Time;
            public uint ExtraInfo;
            public uint Padding1;
            public uint Padding2;
        }

        //for 64 bit applications (when application is 64 bit, regardless of OS bitness)
        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct KEYBOARD_INPUT_FOR_64_BIT
        {
            /// <summary>
            /// The last field starts at offset 28 and is 4 bytes long, so this struct is 32 bytes.
            /// </summary>
            [FieldOffset(0)]
            public UInt16 VirtualKeyCode;
            [FieldOffset(2)]
            public UInt16 ScanCode;
            [FieldOffset(4)]
            public uint Flags;
            [FieldOffset(12)]
            public uint Time;
            [FieldOffset(20)]
            public uint Padding1;
            [FieldOffset(28)]
            public uint Padding2;
        }

        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct SEND_INPUT_FOR_32_BIT
        {
            //input type(keyboard, mouse ...)
            [FieldOffset(0)]
            public uint InputType;
            /// <summary>
            /// On 32-bit the union follows the 4-byte type field directly, so 4 + 24 = 28 bytes in
            /// total.
            /// </summary>
            [FieldOffset(4)]
            public KEYBOARD_INPUT_FOR_32_BIT KeyboardInputStruct;
        }

        [StructLayout(LayoutKind.Explicit, Pack = 1)]
        public struct SEND_INPUT_FOR_64_BIT
        {
            [FieldOffset(0)]
            public uint InputType;
            /// <summary>
            /// On 64-bit the union holds pointer-sized members and is aligned to 8, so it starts at
            /// 8 and the total is 8 + 32 = 40 bytes.
            /// </summary>
            [FieldOffset(8)]
            public KEYBOARD_INPUT_FOR_64_BIT KeyboardInputStruct;
        }

        #endregion
    }
}
