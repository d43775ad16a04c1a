/*
 * Status codes sent with each result, valued like HTTP numbers; None (0) means no status has been
 * reported yet.
 */
namespace MtpFileTransfer.Models.Data
{
    public enum StatusCode
    {
        None = 0,
        Success = 200,
        InProgress = 202,
        UnknownDevice = 404,
        BadRequest = 405,
        UnknownSource = 406,
        UnknownDestination = 407,
        FileExists = 409,
        GeneralError = 500,
        Unavailable = 503,
        NoEnoughSpace = 507
    }
}
