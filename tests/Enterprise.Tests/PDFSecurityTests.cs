/*
 * Runs the PDF security program, which encrypts a PDF with user and owner passwords and a named
 * set of permissions, and checks both passwords and the permission bits written into the
 * encryption dictionary. The second test re-encrypts an already protected file with
 * /FormerPassword and checks the errors for a wrong former password and for missing or unknown
 * permissions.
 */
using System;
using System.IO;
using UglyToad.PdfPig.Tokens;
using Xunit;

namespace Enterprise.Tests
{
    public class PDFSecurityTests
    {
        const string App = "007_PDFSecurityAPP/PDFSecurity";

        /// <summary>
        /// The permission bits 3-6 and 9-12 of the /P entry of the encryption dictionary.
        /// </summary>
        static int Permissions(string path, string password)
        {
            // The output is encrypted, so it opens only with a password.
            using (var document = UglyToad.PdfPig.PdfDocument.Open(path, new UglyToad.PdfPig.ParsingOptions { Password = password }))
            {
                // The trailer points at the encryption dictionary by reference, which is resolved
                // to read its P entry.
                var reference = (IndirectReferenceToken)document.Structure.Trailer.EncryptionToken;
                var encryption = (DictionaryToken)document.Structure.GetObject(reference.Data).Data;
                // 0xF3C keeps bits 3-6 and 9-12 and drops the others, whose values the PDF
                // standard fixes whatever permissions are chosen.
                return (int)((NumericToken)encryption.Data["P"]).Long & 0xF3C;
            }
        }

        [Fact]
        public void SetsPasswordsAndGrantsOnlyTheNamedPermissions()
        {
            string work = Programs.NewFolder();
            Programs.MakePdf(Path.Combine(work, "in", "doc.pdf"), "Secret text");

            var run = Programs.Run(work, App, "/Source=in/doc.pdf", "/Target=out", "/UserPassword=u1", "/OwnerPassword=o1", "/Permissions=AllowPrinting,AllowFillInForm");
            Assert.Equal(0, run.Code);
            // Both names are recognised, so both are counted.
            Assert.Contains("INFORMATION: You have specified 2 Permissions. [:]", run.Output);
            string output = Path.Combine(work, "out", "doc.pdf");
            // With a user password set, opening without one fails.
            Assert.ThrowsAny<Exception>(() => Programs.PageTexts(output));
            Assert.Contains("Secret text", Programs.PageTexts(output, "u1")[0]);
            Assert.Contains("Secret text", Programs.PageTexts(output, "o1")[0]);
            // Print (bit 3), fill in forms (bit 9) and print at full quality (bit 12) alone.
            Assert.Equal(0x4 | 0x100 | 0x800, Permissions(output, "u1"));
        }

        [Fact]
        public void FormerPasswordAndPermissionChecks()
        {
            string work = Programs.NewFolder();
            Programs.MakePdf(Path.Combine(work, "doc.pdf"), "Secret text");
            // A first run that protects doc.pdf with u1 and o1.
            Programs.Run(work, App, "/Source=doc.pdf", "/Target=first", "/UserPassword=u1", "/OwnerPassword=o1", "/Permissions=AllowAssembly");
            string first = Path.Combine(work, "first", "doc.pdf");

            // /FormerPassword opens the protected source; the new passwords and permissions
            // replace the old ones.
            var run = Programs.Run(work, App, "/Source=" + first, "/Target=again", "/FormerPassword=u1", "/UserPassword=u2", "/OwnerPassword=o2", "/Permissions=AllowExtractContents");
            Assert.Equal(0, run.Code);
            Assert.Contains("Secret text", Programs.PageTexts(Path.Combine(work, "again", "doc.pdf"), "u2")[0]);
            // 0x10 is bit 5 alone, copying and extracting content, so AllowAssembly from the first
            // run is gone.
            Assert.Equal(0x10, Permissions(Path.Combine(work, "again", "doc.pdf"), "u2"));
            // The dash form, and no owner password: the user password still protects the file.
            Programs.Run(work, App, "-Source", Path.Combine("first", "doc.pdf"), "-Target", "again:2", "/FormerPassword=u1", "/UserPassword=u2", "/Permissions=AllowAssembly");
            Assert.Contains("Secret text", Programs.PageTexts(Path.Combine(work, "again:2", "doc.pdf"), "u2")[0]);

            // A wrong former password cannot open the source, so the file is reported as
            // protected.
            run = Programs.Run(work, App, "/Source=" + first, "/Target=wrong", "/FormerPassword=nope", "/UserPassword=u2", "/Permissions=AllowAssembly");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: doc.pdf is protected", run.Output);

            // Unknown permission names leave none to grant.
            run = Programs.Run(work, App, "/Source=doc.pdf", "/Target=out", "/Permissions=Nothing");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: No Valid Permissions Specified. [:]", run.Output);

            // No /Permissions at all is a separate error.
            run = Programs.Run(work, App, "/Source=doc.pdf", "/Target=out");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR: No Permissions Specified. [:]", run.Output);
        }
    }
}
