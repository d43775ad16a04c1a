/// <summary>
/// Holds two version-string constants for the build tools applied to this assembly.
/// </summary>
internal class MtpFileTransfer_ProcessedByFody
{
    internal const string FodyVersion = "6.8.2.0";

    internal const string Costura = "6.0.0";
}
