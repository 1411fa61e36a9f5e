/*
 * Declares a struct pairing a native pointer with one byte.
 */
using System;
using System.Runtime.InteropServices;

namespace TempManage.Services
{
    /// <summary>
    /// Sequential layout keeps hdl before u when marshaled to native code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct UHANDLE
    {
        public IntPtr hdl;
        public byte u;
    }
}
