/*
 * Runs each HResult in a table through ResolveStatus, covering every listed constant and one
 * unlisted code that must fall to GeneralError.
 */
using MtpFileTransfer.Models.Data;
using MtpFileTransfer.Utils;
using Xunit;

namespace MtpFileTransfer.Tests
{
    public class HResultStatusResolverTests
    {
        [Fact]
        public void ResolveStatus_MapsWin32ErrorsOntoStatuses()
        {
            // The keys are uint, so hex literals above int.MaxValue need no cast.
            var table = new Dictionary<uint, StatusCode>
            {
                [0x80070050] = StatusCode.FileExists,
                [0x800700B7] = StatusCode.FileExists,
                [0x80070070] = StatusCode.NoEnoughSpace,
                [0x80070027] = StatusCode.NoEnoughSpace,
                [0x800700AA] = StatusCode.Unavailable,
                [0x80070015] = StatusCode.Unavailable,
                [0x8007001F] = StatusCode.Unavailable,
                [0x8007048F] = StatusCode.Unavailable,
                [0x80070005] = StatusCode.GeneralError
            };

            foreach (var entry in table)
            {
                // The IOException constructor's second argument sets HResult, and unchecked turns
                // each uint key, such as 0x80070050, into the same bits as a negative int.
                Assert.Equal(entry.Value, HResultStatusResolver.ResolveStatus(new IOException("", unchecked((int)entry.Key))));
            }
        }
    }
}
