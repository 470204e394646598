/*
 * Reads the device ID through a HAL KernelIoControl call and also carries the fields that describe
 * one restore point. The ID read asks the kernel with a size-prefixed buffer and retries with
 * whatever size the kernel writes back into that prefix.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace MobileEconomist
{
    class RestorePoint
    {

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool KernelIoControl(int dwIoControlCode, IntPtr lpInBuf, int nInBufSize, Byte[] lpOutBuf, int nOutBufSize, ref int lpBytesReturned);

        private const int ERROR_NOT_SUPPORTED = 50;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        private static int METHOD_BUFFERED = 0;
        private static int FILE_ANY_ACCESS = 0;
        private static int FILE_DEVICE_HAL = 0x101;
        /// <summary>
        /// This evaluates to (0x101 &lt;&lt; 16) | (21 &lt;&lt; 2) = 0x01010054, with the access
        /// and method bits both zero.
        /// </summary>
        private static int IOCTL_HAL_GET_DEVICEID = ((FILE_DEVICE_HAL) << 16) | (FILE_ANY_ACCESS << 14) | (21 << 2) | (METHOD_BUFFERED);

        internal static Byte[] GetDeviceID()
        {
            Byte[] outbuff = new byte[20];
            int bytesret = 0;
            bool success = false;
            int size = outbuff.Length;
            // The first four bytes of the buffer hold its length as an int. Each pass reads that
            // length back and allocates a fresh buffer of that size, so after an
            // insufficient-buffer failure the retry uses the size the kernel left at offset 0.
            BitConverter.GetBytes(size).CopyTo(outbuff, 0);
            do
            {
                size = BitConverter.ToInt32(outbuff, 0);
                outbuff = new byte[size];
                BitConverter.GetBytes(size).CopyTo(outbuff, 0);
                success = KernelIoControl(IOCTL_HAL_GET_DEVICEID, IntPtr.Zero, 0, outbuff, size, ref bytesret);
                if (success)
                {
                    break;
                }
                else
                {
                    int err = Marshal.GetLastWin32Error();
                    switch (err)
                    {
                        case ERROR_INSUFFICIENT_BUFFER:
                            break;
                        case ERROR_NOT_SUPPORTED:
                            // When the call is not supported, the returned buffer holds only its
                            // own length prefix and no ID.
                            return outbuff;
                        default:
                            break;
                    }
                }
            } while (!success);
            return outbuff;
        }

        /// <summary>
        /// Restore point details for display: the file name, its date and time text, and a size
        /// label that starts as "0KB".
        /// </summary>
        internal String FileName = "";
        internal String DateText = "";
        internal String TimeText = "";
        internal String FileSize = "0KB";
        internal Boolean Auto = false;
    }
}
