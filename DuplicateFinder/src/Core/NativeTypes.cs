/*
 * Declares small shared types: delegates for the start and end of a computation, a window-state
 * flag, and Win32 interop structures. Their sequential layout means field order must follow the
 * native layout exactly. MONITORINFO fills in its own size so it can be handed to native monitor
 * calls as it is.
 */
using System;
using System.Runtime.InteropServices;

namespace DuplicateFinder.Core
{
    public delegate void BeginComputingEventHandler();

    public delegate void EndComputingEventHandler(long timeTaken);

    public enum UIWindowState
    {
        Normal,
        Maximized
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// Five POINTs in this exact order; reordering them would shift every field the native side
    /// writes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MINMAXINFO
    {
        public POINT ptReserved;
        public POINT ptMaxSize;
        public POINT ptMaxPosition;
        public POINT ptMinTrackSize;
        public POINT ptMaxTrackSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class MONITORINFO
    {
        /// <summary>
        /// As a class, MONITORINFO is passed to native code by reference, and native monitor calls
        /// read cbSize to tell which structure they were given.
        /// </summary>
        public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
        public RECT rcMonitor;
        public RECT rcWork;
        public int dwFlags;
    }

    /// <summary>
    /// Raised when a cloud drive scan stops. The cloud drive managers are outside the build, so
    /// nothing raises it yet.
    /// </summary>
    public static class CloudDuplicateCleaner
    {
        public static event EventHandler HasStopped;
    }
}
