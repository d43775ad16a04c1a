// Stand-in for a Windows Portable Devices device: opening it by id gives the content of that
// device folder. On Windows the real COM interop takes its place.
using System.Runtime.InteropServices;

namespace PortableDeviceApiLib
{
    public class PortableDeviceClass
    {
        private const int ErrorDeviceNotConnected = unchecked((int)0x8007048F);

        private DeviceContent _content;

        public void Open(string pszPnPDeviceID, IPortableDeviceValues pClientInfo)
        {
            if (!Directory.Exists(pszPnPDeviceID))
            {
                throw new COMException("The device is not connected.", ErrorDeviceNotConnected);
            }

            _content = new DeviceContent(pszPnPDeviceID);
        }

        public void Close() => _content = null;

        public void Content(out IPortableDeviceContent ppContent) =>
            ppContent = _content ?? throw new InvalidOperationException("The device is not open.");
    }
}
