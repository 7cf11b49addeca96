using System;
using System.Runtime.InteropServices;

namespace Sdmt.Helpers
{
    public static class OSVersionHelper
    {
        [DllImport("ntdll.dll", SetLastError = true)]
        private static extern int RtlGetVersion(ref RTL_OSVERSIONINFOEX lpVersionInformation);

        /// <summary>
        /// Versione del S.O.
        /// 
        /// Windows 10      10.0
        /// Windows 8.1     6.3
        /// Windows 8       6.2
        /// Windows 7       6.1
        /// Windows Vista   6.0
        /// </summary>
        public static Version GetRealOSVersion()
        {
            // RtlGetVersion requires the structure size to be set before the call.
            var osInfo = new RTL_OSVERSIONINFOEX { dwOSVersionInfoSize = (uint)Marshal.SizeOf<RTL_OSVERSIONINFOEX>() };
            int status = RtlGetVersion(ref osInfo);
            // NTSTATUS 0 means success. Any other value is thrown as an exception, so callers see
            // no partial version.
            if (status != 0)
                throw new InvalidOperationException($"RtlGetVersion failed, NTSTATUS=0x{status:X8}");

            return new Version(
                (int)osInfo.dwMajorVersion,
                (int)osInfo.dwMinorVersion,
                (int)osInfo.dwBuildNumber
            );
        }

        /// <summary>
        /// Controlla che il S.O. corrente sia uguale o superiore a Windows 10 (Build 10240)
        /// Versione alla quale era stata aggiunta la DLL WebView2Runtime per la compatibilità 
        /// con di funzionalità per la parte di Disegno
        /// </summary>
        public static bool IsSupported()
        {
            Version os = GetRealOSVersion();
            // This returns true only when the major version is 10. Any other major version, higher
            // or lower, returns false.
            return os.Major == 10 && os.Build >= 10240;
        }
    }
}
