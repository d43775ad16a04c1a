// Stand-in for the data stream of a Windows Portable Devices object: reads or writes the file in
// the device folder. On Windows the real COM interop takes its place.
using System.Runtime.InteropServices;

namespace PortableDeviceApiLib
{
    internal class DeviceStream(Stream file) : IStream
    {
        public unsafe void RemoteRead(out byte pv, uint cb, out uint pcbRead)
        {
            pv = 0;
            var buffer = new byte[cb];
            pcbRead = (uint)file.Read(buffer, 0, (int)cb);
            fixed (byte* target = &pv)
            {
                Marshal.Copy(buffer, 0, (IntPtr)target, (int)pcbRead);
            }
        }

        public unsafe void RemoteWrite(ref byte pv, uint cb, out uint pcbWritten)
        {
            var buffer = new byte[cb];
            fixed (byte* source = &pv)
            {
                Marshal.Copy((IntPtr)source, buffer, 0, (int)cb);
            }

            file.Write(buffer, 0, (int)cb);
            pcbWritten = cb;
        }

        /// <summary>
        /// Ends the writing: the file is closed and complete.
        /// </summary>
        public void Commit(uint grfCommitFlags) => file.Dispose();
    }
}
