/*
 * Matches an exception's HResult exactly against eight Win32 error codes and folds them into three
 * StatusCode values, with GeneralError for anything else, so the caller gets a status without
 * inspecting exception types.
 */
using MtpFileTransfer.Models.Data;

namespace MtpFileTransfer.Utils
{
    /// <summary>
    /// Turns the Win32 error carried in an exception's HResult into the status reported to the caller.
    /// </summary>
    public static class HResultStatusResolver
    {
        /// <summary>
        /// unchecked lets these literals, which are above int.MaxValue, keep their bit pattern as
        /// negative ints, so they compare equal to Exception.HResult, which is an int.
        /// </summary>
        private const int ErrorFileExists = unchecked((int)0x80070050);
        private const int ErrorAlreadyExists = unchecked((int)0x800700B7);
        private const int ErrorDiskFull = unchecked((int)0x80070070);
        private const int ErrorHandleDiskFull = unchecked((int)0x80070027);
        private const int ErrorBusy = unchecked((int)0x800700AA);
        private const int ErrorNotReady = unchecked((int)0x80070015);
        private const int ErrorGenFailure = unchecked((int)0x8007001F);
        private const int ErrorDeviceNotConnected = unchecked((int)0x8007048F);

        public static StatusCode ResolveStatus(Exception exception)
        {
            switch (exception.HResult)
            {
                case ErrorFileExists:
                case ErrorAlreadyExists:
                    return StatusCode.FileExists;
                case ErrorDiskFull:
                case ErrorHandleDiskFull:
                    return StatusCode.NoEnoughSpace;
                case ErrorBusy:
                case ErrorNotReady:
                case ErrorGenFailure:
                case ErrorDeviceNotConnected:
                    return StatusCode.Unavailable;
                // Any other HResult lands here, such as 0x80070005 in the tests.
                default:
                    return StatusCode.GeneralError;
            }
        }
    }
}
