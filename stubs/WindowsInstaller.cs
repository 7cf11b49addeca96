// Stand-in for Microsoft.Deployment.WindowsInstaller (WiX DTF): opens a Windows Installer
// database through msi.dll and runs a query on it. msi.dll exists only on Windows.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Deployment.WindowsInstaller
{
    public class InstallerException : Exception
    {
        public InstallerException(uint error) : base($"Windows Installer error {error}") { }

        internal static void Check(uint error)
        {
            // Every nonzero code gives a plain InstallerException carrying only the number here.
            // DTF throws a more specific exception for some codes, such as
            // BadQuerySyntaxException.
            if (error != 0) throw new InstallerException(error);
        }
    }

    internal static class Msi
    {
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiOpenDatabase(string databasePath, IntPtr persist, out IntPtr database);
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiDatabaseOpenView(IntPtr database, string query, out IntPtr view);
        [DllImport("msi.dll")]
        internal static extern uint MsiViewExecute(IntPtr view, IntPtr record);
        [DllImport("msi.dll")]
        internal static extern uint MsiViewFetch(IntPtr view, out IntPtr record);
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        internal static extern uint MsiRecordGetString(IntPtr record, uint field, StringBuilder value, ref uint length);
        [DllImport("msi.dll")]
        internal static extern uint MsiCloseHandle(IntPtr handle);
    }

    public abstract class InstallerHandle : IDisposable
    {
        protected InstallerHandle(IntPtr handle) { Handle = handle; }
        internal IntPtr Handle { get; private set; }

        public void Close()
        {
            if (Handle != IntPtr.Zero) Msi.MsiCloseHandle(Handle);
            Handle = IntPtr.Zero;
        }

        public void Dispose() => Close();
    }

    public class Database : InstallerHandle
    {
        public Database(string filePath) : base(Open(filePath)) { }

        private static IntPtr Open(string filePath)
        {
            InstallerException.Check(Msi.MsiOpenDatabase(filePath, IntPtr.Zero, out IntPtr handle));
            return handle;
        }

        public View OpenView(string sql)
        {
            InstallerException.Check(Msi.MsiDatabaseOpenView(Handle, sql, out IntPtr view));
            return new View(view);
        }
    }

    public class View : InstallerHandle
    {
        internal View(IntPtr handle) : base(handle) { }

        public void Execute() => InstallerException.Check(Msi.MsiViewExecute(Handle, IntPtr.Zero));

        public Record Fetch()
        {
            uint error = Msi.MsiViewFetch(Handle, out IntPtr record);
            const uint NoMoreItems = 259;
            if (error == NoMoreItems) return null;
            InstallerException.Check(error);
            return new Record(record);
        }
    }

    public class Record : InstallerHandle
    {
        internal Record(IntPtr handle) : base(handle) { }

        public string GetString(int field)
        {
            uint length = 0;
            var value = new StringBuilder(1);
            const uint MoreData = 234;
            uint error = Msi.MsiRecordGetString(Handle, (uint)field, value, ref length);
            if (error == MoreData)
            {
                value = new StringBuilder((int)++length);
                error = Msi.MsiRecordGetString(Handle, (uint)field, value, ref length);
            }
            InstallerException.Check(error);
            return value.ToString();
        }
    }
}
