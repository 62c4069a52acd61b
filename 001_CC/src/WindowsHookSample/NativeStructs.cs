using System;
using static WindowsHookSample.NativeStructs;

namespace WindowsHookSample
{
    /// <summary>
    /// Mouse buttons enum
    /// </summary>
    public enum Buttons
    {
        /// <summary>
        /// Numbering of the buttons this type reports; 0 means no button.
        /// </summary>
        None = 0,
        Left = 1,
        Right = 2,
        Middle = 3
    }
    

    /// <summary>
    /// Defines all the native structs for hooking.
    /// </summary>
    static class NativeStructs
    {
        /// <summary>
        /// Hook callback
        /// </summary>
        /// <param name="nCode">ncode</param>
        /// <param name="wParam">The message ID</param>
        /// <param name="lParam">pointer to a MSLLHOOKSTRUCT or KBDLLHOOKSTRUCT</param>
        public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Describes the KBDLLHOOKSTRUCT structure, which contains information about a low-level keyboard input event.
        /// </summary>
        public struct KEYBOARDLLHookStruct
        {
            /// <summary>
            /// The field order follows the KBDLLHOOKSTRUCT layout: four 32-bit fields, then the
            /// pointer-sized extra info.
            /// </summary>
            public int VirtualKeyCode;
            public int ScanCode;
            public int Flags;
            public int Time;
            public IntPtr ExtraInfo;
        }

        /// <summary>
        /// Describes the MSLLHOOKSTRUCT structure, which contains information about a low-level mouse input event
        /// </summary>
        public struct MOUSELLHookStruct
        {
            /// <summary>
            /// The struct starts with an embedded POINT in MSLLHOOKSTRUCT order, so the fields must
            /// stay in this sequence.
            /// </summary>
            public Point Point;
            public int MouseData;
            public int Flags;
            public int Time;
            public IntPtr ExtraInfo;
        }

        /// <summary>
        /// Describes the POINT structure that contains the x- and y-coordinates of a point.
        /// </summary>
        public struct Point
        {
            public int X;
            public int Y;
        }
    }
}
