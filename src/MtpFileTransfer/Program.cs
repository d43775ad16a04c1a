using MtpFileTransfer.Controllers;

namespace MtpFileTransfer
{
    /// <summary>
    /// Starts the program with one JSON request as its first argument.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            new RequeustController().ProcessRequest(args);
        }
    }
}
