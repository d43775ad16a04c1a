/*
 * Actions a request can name, matched after converting its snake-case Action text.
 */
using System;

namespace MtpFileTransfer.Models.Data.Actions
{
    public enum RequestActions
    {
        Version,
        GetDevices,
        GetDeviceStorages,
        UploadFile,
        ExportFile,
    }
}
