/*
 * Mirrors the native OS version record as a sequential, Unicode-marshalled struct whose fields
 * must stay in this order.
 */
using System.CodeDom.Compiler;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Markup;
using System.Xml.Schema;

namespace Sdmt.Helpers
{
    /// <summary>
    /// Define a custom structure to simulate the OSVERSIONINFO class
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct RTL_OSVERSIONINFOEX
    {
        public uint dwOSVersionInfoSize;
        public uint dwMajorVersion;
        public uint dwMinorVersion;
        public uint dwBuildNumber;
        public uint dwPlatformId;

        /// <summary>
        /// Marshalled inline as 128 UTF-16 characters, so the struct spans 20 + 256 = 276 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szCSDVersion;
    }
}
