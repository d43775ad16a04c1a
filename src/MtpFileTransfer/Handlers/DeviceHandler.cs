/*
 * Wraps one PortableDeviceClass for a single device id. The constructor only creates the COM
 * object and does not connect it. Open connects it to that id, and Close disconnects it. GetDevice
 * returns that same instance whether or not it is open, so callers must call Open before they use
 * it to reach content.
 */
using PortableDeviceApiLib;
using MtpFileTransfer.Resources;
using MtpFileTransfer.Utils;

namespace MtpFileTransfer.Handlers
{
    public class DeviceHandler
    {
        private readonly PortableDeviceClass _device;
        private readonly string _deviceId;

        public DeviceHandler(string deviceId)
        {
            _deviceId = deviceId;
            _device = new PortableDeviceClass();
        }

        public void Open()
        {
            // Opening a device needs a client-information values object; an empty one is created
            // here and passed to Open without setting any values on it.
            IPortableDeviceValues clientInfo =
                (IPortableDeviceValues)Activator.CreateInstance(
                    typeof(PortableDeviceTypesLib.PortableDeviceValuesClass))!;
            if (clientInfo == null)
            {
                throw new InvalidCastException(Strings.error_message_convert_to_iportable_device_values);
            }

            _device.Open(_deviceId, clientInfo);
        }

        public void Close()
        {
            _device.Close();
        }

        public PortableDeviceClass GetDevice()
        {
            return _device;
        }
    }
}
