using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;

namespace RenneNia
{
    /// <summary>
    /// Runs the current thread as another Windows identity until Unimpersonate.
    /// </summary>
    public static class Impersonation
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string username, string domain, string password, int logonType, int logonProvider, out SafeTokenHandle token);

        /// <summary>
        /// Impersonates the Windows identity the process runs as; null where the platform has
        /// none to impersonate.
        /// </summary>
        public static WindowsImpersonationContext Impersonate()
        {
            try
            {
                return WindowsIdentity.GetCurrent().Impersonate();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Logs the user on and impersonates them; handle is their logon token, to be disposed
        /// once the impersonation is undone.
        /// </summary>
        public static WindowsImpersonationContext Impersonate(string username, string password, string domain, out SafeTokenHandle handle)
        {
            if (!LogonUser(username, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out handle))
                throw new UnauthorizedAccessException("Unable to log on as [" + (String.IsNullOrEmpty(domain) ? "" : domain + "\\") + username + "]. Error: " + Marshal.GetLastWin32Error());
            return new WindowsIdentity(handle.DangerousGetHandle()).Impersonate();
        }

        public static void Unimpersonate(WindowsImpersonationContext context)
        {
            if (context == null)
                return;
            context.Undo();
            context.Dispose();
        }
    }

    /// <summary>
    /// A Windows logon token, closed when disposed.
    /// </summary>
    public sealed class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeTokenHandle() : base(true)
        {
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        protected override bool ReleaseHandle()
        {
            return CloseHandle(handle);
        }
    }
}
