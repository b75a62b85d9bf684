/*
 * Registers and deletes Windows services through P/Invoke calls into advapi32. Each public method
 * first gets a handle to the local service control manager from Open and then does its one
 * operation. Every handle it opened is closed in a finally block, so a failure surfaces as a
 * Win32Exception with the last Win32 error and no handle is left open.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ServerConfiguration
{
    /// <summary>
    /// Installs and removes Windows services through the service control manager.
    /// </summary>
    public static class ServiceInstaller
    {
        private const uint ScManagerAllAccess = 0xF003F;
        private const uint ServiceAllAccess = 0xF01FF;
        private const uint ServiceWin32OwnProcess = 0x10;
        private const uint ServiceAutoStart = 0x2;
        private const uint ServiceErrorNormal = 0x1;
        private const uint Delete = 0x10000;

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the failure code after a call returns
        /// zero or false. The Unicode charset selects the wide-string versions of these functions.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, uint desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateService(IntPtr scManager, string serviceName, string displayName, uint desiredAccess, uint serviceType,
            uint startType, uint errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenService(IntPtr scManager, string serviceName, uint desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DeleteService(IntPtr service);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr handle);

        /// <summary>Installs the program as a service that starts with Windows.</summary>
        public static void InstallService(string serviceName, string displayName, string fileName)
        {
            IntPtr manager = Open();
            try
            {
                // The binary path is wrapped in quotes so that a path with spaces is read as one
                // executable rather than split at the first space. The null account name makes the
                // service run as LocalSystem, and no load-order group or dependencies are set.
                IntPtr service = CreateService(manager, serviceName, displayName, ServiceAllAccess, ServiceWin32OwnProcess, ServiceAutoStart,
                    ServiceErrorNormal, "\"" + fileName + "\"", null, IntPtr.Zero, null, null, null);
                if (service == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                // The service stays registered after this handle is closed.
                CloseServiceHandle(service);
            }
            finally
            {
                CloseServiceHandle(manager);
            }
        }

        public static void Uninstall(string serviceName)
        {
            IntPtr manager = Open();
            try
            {
                // Only the Delete right is asked for, which is all DeleteService needs. An unknown
                // service name makes OpenService return zero, and the method throws here.
                IntPtr service = OpenService(manager, serviceName, Delete);
                if (service == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                try
                {
                    // DeleteService only marks the service for deletion. The entry disappears once
                    // every handle to it is released, including this one, which is closed in the
                    // finally.
                    if (!DeleteService(service))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(manager);
            }
        }

        private static IntPtr Open()
        {
            // Null machine and database names open the active services database of the local
            // computer.
            IntPtr manager = OpenSCManager(null, null, ScManagerAllAccess);
            if (manager == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return manager;
        }
    }
}
