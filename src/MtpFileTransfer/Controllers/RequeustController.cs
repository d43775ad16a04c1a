/*
 * Dispatches one JSON request to the device, storage, transfer or version operation it names and
 * reports outcomes through ResultManager.ProcessResult with a StatusCode. The action comes from
 * the first argument's snake-case Action field, and each case then deserializes that same JSON
 * again into its own request type. Uploads and exports run on a worker thread while the calling
 * thread polls the manager and reports changes until a final status appears, using the static
 * _running flag as the loop condition. Each case maps its own exceptions to status codes.
 */
using System;
using System.Threading;
using MtpFileTransfer.Managers;
using MtpFileTransfer.Exceptions;
using MtpFileTransfer.Models.Data;
using MtpFileTransfer.Resources;
using MtpFileTransfer.Utils;
using Newtonsoft.Json;
using MtpFileTransfer.Models.Data.Actions;
using MtpFileTransfer.Models.Requests;
using WebSocketSharp;

namespace MtpFileTransfer.Controllers
{
    /// <summary>
    /// Its only field is the static _running flag, so a fresh instance per request carries no other
    /// state.
    /// </summary>
    public class RequeustController
    {
        #region Vars

        /// <summary>
        /// Static, so it is shared by every instance; each transfer case sets it true before
        /// polling and false once a final status is seen.
        /// </summary>
        private static bool _running = true;

        #endregion
        #region Methods

        /// <summary>
        /// Only request[0] is read; an empty array is reported as BadRequest with the
        /// invalid-request message.
        /// </summary>
        public void ProcessRequest(string[] request)
        {
            if (request.Length == 0)
            {
                ResultManager.ProcessResult(StatusCode.BadRequest, null, Strings.error_message_invalid_request);
                return;
            }
            // A null Action, or a null conversion result, leaves action null, and the
            // invalid-action BadRequest after the switch is reported instead.
            var action = JsonConvert.DeserializeObject<DeviceRequest>(request[0]).Action?.FromSnakeCase<RequestActions>();
            if (action != null)
            {
                switch (action)
                {
                    case RequestActions.GetDevices:
                        try
                        {
                            var devicesManager = new DevicesManager();
                            var connectedDevices = devicesManager.GetConnectedDevices();
                            ResultManager.ProcessResult(StatusCode.Success, connectedDevices, "");
                        }
                        catch (Exception ex)
                        {
                            // Any failure while listing devices is reported as GeneralError
                            // carrying the exception message.
                            ResultManager.ProcessResult(StatusCode.GeneralError, null, ex.Message);
                        }
                        return;
                    case RequestActions.GetDeviceStorages:
                        var getDeviceStorages = JsonConvert.DeserializeObject<GetDeviceStoragesRequest>(request[0]);
                        try
                        {
                            // A null DeviceId throws WpdDeviceNotExists right here, which the
                            // catch below reports as UnknownDevice.
                            var volumesManager = new VolumesManager(getDeviceStorages.DeviceId
                                                                    ?? throw new WpdDeviceNotExists(getDeviceStorages.DeviceId));
                            ResultManager.ProcessResult(StatusCode.Success, volumesManager.ListVolumes(), "");
                        }
                        catch (NullParameterException ex)
                        {
                            ResultManager.ProcessResult(StatusCode.BadRequest, null, ex.Message);
                        }
                        catch (WpdDeviceNotExists ex)
                        {
                            ResultManager.ProcessResult(StatusCode.UnknownDevice, null, ex.Message);
                        }
                        catch (Exception ex)
                        {
                            // Other failures get a status derived from the exception by
                            // HResultStatusResolver rather than a fixed GeneralError.
                            ResultManager.ProcessResult(HResultStatusResolver.ResolveStatus(ex), null, ex.Message);
                        }
                        return;
                    case RequestActions.UploadFile:
                        try
                        {

                            var uploadRequest = JsonConvert.DeserializeObject<UploadFileRequest>(request[0]);
                            // A null or empty DeviceId is reported as UnknownDevice before any
                            // thread starts.
                            if (uploadRequest.DeviceId.IsNullOrEmpty())
                                throw new WpdDeviceNotExists(uploadRequest.DeviceId);

                            var uploadManager = new UploadManager(uploadRequest.DeviceId);

                            // The transfer runs on its own thread so this thread can keep reading
                            // the manager's progress while it works.
                            var thread = new Thread(() => UploadTask(uploadRequest, uploadManager));
                            thread.Start();

                            // Starting from 0 and None means nothing is reported until the
                            // manager's state moves off that baseline.
                            var lastProgressPercentage = 0;
                            var lastStatusState = StatusCode.None;
                            // This loop polls without sleeping until the transfer reports a
                            // final status; _running is set again for each transfer.
                            _running = true;
                            while (_running)
                            {
                                var uploadInfo = uploadManager.GetUploadInfo();
                                var status = uploadInfo.Status;
                                var progressPercentage = uploadInfo.Progress;
                                var message = uploadInfo.Message;

                                // Reports only on change: polls returning InProgress 10,
                                // InProgress 10, then Success 100 produce two results, one for 10
                                // and one for 100.
                                if (lastProgressPercentage != uploadInfo.Progress ||
                                    lastStatusState != status)
                                {
                                    ResultManager.ProcessResult(status,
                                        new RunningActionInfo()
                                        {
                                            Progress = uploadInfo.Progress
                                        },
                                        message ?? "");
                                }

                                lastProgressPercentage = progressPercentage;
                                lastStatusState = status;

                                // None counts as not yet started, so only a status other than None
                                // and InProgress, such as Success or an error code, ends the loop.
                                if (status != StatusCode.InProgress && status != StatusCode.None)
                                {
                                    _running = false;
                                }
                            }
                            // Waits for the worker thread to finish after its final status has
                            // been reported.
                            thread.Join();
                        }
                        catch (WpdDeviceNotExists ex)
                        {
                            ResultManager.ProcessResult(StatusCode.UnknownDevice, null, ex.Message);
                        }
                        catch (Exception ex)
                        {
                            ResultManager.ProcessResult(StatusCode.GeneralError, null, ex.Message);
                        }
                        return;
                    case RequestActions.ExportFile:
                        try
                        {
                            var exportRequest = JsonConvert.DeserializeObject<ExportFileRequest>(request[0]);
                            if (exportRequest.DeviceId.IsNullOrEmpty())
                                throw new WpdDeviceNotExists(exportRequest.DeviceId);

                            // Same polling scheme as UploadFile, reading GetExportInfo from the
                            // export manager instead.
                            var exportManager = new ExportManager(exportRequest.DeviceId);

                            var thread = new Thread(() => ExportTask(exportRequest, exportManager));
                            thread.Start();

                            var lastProgressPercentage = 0;
                            var lastStatusState = StatusCode.None;
                            _running = true;
                            while (_running)
                            {
                                var exportInfo = exportManager.GetExportInfo();
                                var status = exportInfo.Status;
                                var progressPercentage = exportInfo.Progress;
                                var message = exportInfo.Message;

                                if (lastProgressPercentage != exportInfo.Progress ||
                                    lastStatusState != status)
                                {
                                    ResultManager.ProcessResult(status,
                                        new RunningActionInfo()
                                        {
                                            Progress = exportInfo.Progress
                                        },
                                        message ?? "");
                                }

                                lastProgressPercentage = progressPercentage;
                                lastStatusState = status;

                                if (status != StatusCode.InProgress && status != StatusCode.None)
                                {
                                    _running = false;
                                }
                            }
                            thread.Join();
                        }
                        catch (WpdDeviceNotExists ex)
                        {
                            ResultManager.ProcessResult(StatusCode.UnknownDevice, null, ex.Message);
                        }
                        catch (Exception ex)
                        {
                            ResultManager.ProcessResult(StatusCode.GeneralError, null, ex.Message);
                        }
                        return;
                    case RequestActions.Version:
                        // An anonymous object with the version and description, passed as the
                        // result data.
                        var data = new
                        {
                            Version = AppVersion.GetAppVersion(),
                            Description = AppVersion.GetAppDescription()
                        };

                        ResultManager.ProcessResult(StatusCode.Success, data, "");

                        return;
                    // An action value with no case returns without reporting any result.
                    default:
                        return;
                }
            }
            // Reached only when action is null, since every case above returns.
            ResultManager.ProcessResult(StatusCode.BadRequest, null, Strings.error_message_invalid_action);
        }

        /// <summary>
        /// Runs on the worker thread; the polling loop in ProcessRequest reads its progress through
        /// GetUploadInfo.
        /// </summary>
        private static void UploadTask(UploadFileRequest uploadRequest, UploadManager uploadManager)
        {
            uploadManager.Upload(uploadRequest.SourcePath, uploadRequest.StorageId,
                uploadRequest.DestinationPath);
        }

        /// <summary>
        /// Runs on the worker thread; the polling loop in ProcessRequest reads its progress through
        /// GetExportInfo.
        /// </summary>
        private static void ExportTask(ExportFileRequest exportFileRequest, ExportManager exportManager)
        {
            exportManager.Export(exportFileRequest.SourcePath, exportFileRequest.StorageId,
                exportFileRequest.DestinationPath);
        }
        #endregion
    }
}
