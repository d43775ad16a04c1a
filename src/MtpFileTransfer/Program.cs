using Costura;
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
            // Before anything touches a dependency, so the ones packed into this exe are found.
            AssemblyLoader.Attach(true);
            new RequeustController().ProcessRequest(args);
        }
    }
}
