/*
 * Request for a device's storages; it carries only the action and the deviceId.
 */
namespace MtpFileTransfer.Models.Requests
{
    public class GetDeviceStoragesRequest : DeviceRequest
    {
    }
}
