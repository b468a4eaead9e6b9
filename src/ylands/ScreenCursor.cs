using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ylands
{
    /// <summary>
    /// Saves the pointer's screen position when the cursor is hidden and puts it back when the
    /// cursor shows again, so locking the cursor does not leave the pointer at the window centre.
    /// The saves form a stack; the engine cannot move the pointer, so the system's pointer calls
    /// do it where there are any (Windows).
    /// </summary>
    public static class ScreenCursor
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT point);

        [DllImport("user32.dll")]
        private static extern bool SetCursorPos(int x, int y);

        private static readonly Stack<POINT> _saves = new Stack<POINT>();

        private static bool HasSystemPointer
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        public static int SavesLength
        {
            get { return _saves.Count; }
        }

        public static void SavePosition()
        {
            POINT point = new POINT();
            if (HasSystemPointer)
            {
                GetCursorPos(out point);
            }
            _saves.Push(point);
        }

        public static void LoadPosition()
        {
            POINT point = _saves.Pop();
            if (HasSystemPointer)
            {
                SetCursorPos(point.X, point.Y);
            }
        }
    }
}
