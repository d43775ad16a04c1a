/*
 * Exception whose message names the missing device id; a null or empty id is written as the text
 * null, so the format string always gets a value.
 */
using MtpFileTransfer.Resources;
using WebSocketSharp;

namespace MtpFileTransfer.Exceptions
{
    public class WpdDeviceNotExists : Exception
    {
        public WpdDeviceNotExists(string deviceId) : base(
            string.Format(Strings.error_message_device_not_exist, deviceId.IsNullOrEmpty() ? "null" : deviceId))
        {
        }
    }
}
