// Stand-in for the PDF toolkit library the programs were written against: passwords and
// permissions set on a PDF, written with PdfSharpCore's 128-bit encryption.
using PdfSharpCore.Pdf.Security;

namespace Aquaforest.PDF
{
    /// <summary>
    /// A new permission set permits nothing.
    /// </summary>
    public class PDFPermission
    {
        public bool AllowPrinting { get; set; }
        public bool AllowDegradedPrinting { get; set; }
        public bool AllowModifyContents { get; set; }
        public bool AllowModifyAnnotations { get; set; }
        public bool AllowFillInForm { get; set; }
        public bool AllowExtractForAccessibility { get; set; }
        public bool AllowExtractContents { get; set; }
        public bool AllowAssembly { get; set; }
    }

    public class PDFSecurity
    {
        public PDFPermission Permission { get; set; }
        public string OwnerPassword { get; set; }
        public string UserPassword { get; set; }

        /// <summary>
        /// Writes the document at target, encrypted: the user password opens it, the owner password
        /// gives full rights, and only the permissions granted are set.
        /// </summary>
        public void SecurePDF(PDFDocument doc, string target)
        {
            PdfSharpCore.Pdf.PdfDocument secured = doc.Copy();
            PdfSecuritySettings settings = secured.SecuritySettings;
            settings.DocumentSecurityLevel = PdfDocumentSecurityLevel.Encrypted128Bit;
            settings.UserPassword = UserPassword;
            settings.OwnerPassword = OwnerPassword;
            // Printing at full quality needs the print permission as well; degraded printing is
            // the print permission alone.
            settings.PermitPrint = Permission.AllowPrinting || Permission.AllowDegradedPrinting;
            settings.PermitFullQualityPrint = Permission.AllowPrinting;
            settings.PermitModifyDocument = Permission.AllowModifyContents;
            settings.PermitAnnotations = Permission.AllowModifyAnnotations;
            settings.PermitFormsFill = Permission.AllowFillInForm;
            settings.PermitAccessibilityExtractContent = Permission.AllowExtractForAccessibility;
            settings.PermitExtractContent = Permission.AllowExtractContents;
            settings.PermitAssembleDocument = Permission.AllowAssembly;
            PDFToolkit.Save(secured, target);
        }
    }
}
