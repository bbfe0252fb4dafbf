// Stand-in plumbing for the simulated serial devices: a pseudo-terminal pair opened in-process
// through libc (posix_openpt, grantpt, unlockpt, ptsname_r). The driver opens SlavePath as its
// serial port; the simulated device reads and writes the master side.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace Stubs.Devices
{
    public sealed class PseudoTerminal : IDisposable
    {
        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int ptsname_r(int fd, byte[] buf, IntPtr len);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern void cfmakeraw(byte[] termios);

        private const int O_RDWR = 2, O_NOCTTY = 0x100;

        public PseudoTerminal()
        {
            int fd = posix_openpt(O_RDWR | O_NOCTTY);
            if (fd < 0 || grantpt(fd) != 0 || unlockpt(fd) != 0)
                throw new IOException("cannot open a pseudo-terminal: errno " + Marshal.GetLastWin32Error());
            var name = new byte[256];
            if (ptsname_r(fd, name, (IntPtr)name.Length) != 0)
                throw new IOException("ptsname_r failed: errno " + Marshal.GetLastWin32Error());
            SlavePath = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
            var termios = new byte[256];
            if (tcgetattr(fd, termios) == 0)
            {
                cfmakeraw(termios);
                tcsetattr(fd, 0, termios);
            }
            Master = new FileStream(new SafeFileHandle((IntPtr)fd, true), FileAccess.ReadWrite, 1, false);
        }

        /// <summary>The device path the driver opens, e.g. /dev/pts/5.</summary>
        public string SlavePath { get; }

        /// <summary>The device's side of the line.</summary>
        public FileStream Master { get; }

        public void Dispose() => Master.Dispose();
    }
}
