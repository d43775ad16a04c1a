/*
 * Exception that carries no message of its own and is built without arguments.
 */
namespace MtpFileTransfer.Exceptions
{
    public class RequestActionNotExists : Exception
    {
        public RequestActionNotExists()
        {
        }
    }
}
