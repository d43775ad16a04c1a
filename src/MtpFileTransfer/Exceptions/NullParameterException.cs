/*
 * Exception whose message is the resource format string error_message_null_parameter, filled in
 * with the given parameter name.
 */
using MtpFileTransfer.Resources;

namespace MtpFileTransfer.Exceptions
{
    public class NullParameterException : Exception
    {
        public NullParameterException(string parameterName) : base(string.Format(Strings.error_message_null_parameter, parameterName))
        {
        }
    }
}
