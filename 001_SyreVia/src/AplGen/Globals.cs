namespace AplGen
{
    /// <summary>
    /// State shared across the library: QrCode holds the text that the QrCodeReader dialog read last.
    /// </summary>
    public static class Globals
    {
        public static string QrCode = string.Empty;
    }
}
