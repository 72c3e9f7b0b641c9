// Stand-in for the PDF toolkit library the programs were written against: the licence key.

namespace Aquaforest.PDF
{
    public static class PDFToolkit
    {
        /// <summary>
        /// Kept as the program hands it in. The stand-in has no way to check a key, so it accepts
        /// none and always runs unlicensed.
        /// </summary>
        public static string LicenseKey { get; set; }
    }
}
