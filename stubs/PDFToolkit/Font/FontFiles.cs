// Stand-in for the PDF toolkit library the programs were written against: PdfSharpCore's font
// resolving, extended to serve the bytes of TrueType files loaded by path and to leave every
// other family name to PdfSharpCore's default resolver.
using System.Collections.Generic;
using System.IO;
using PdfSharpCore.Fonts;

namespace Aquaforest.PDF.Font
{
    internal class FontFiles : IFontResolver
    {
        private static readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        private readonly IFontResolver Default;

        private FontFiles(IFontResolver fallback)
        {
            Default = fallback;
        }

        /// <summary>
        /// Reads the font file and returns the family name that draws with it: its full path.
        /// </summary>
        internal static string Register(string path)
        {
            string name = Path.GetFullPath(path);
            lock (Files)
            {
                Files[name] = File.ReadAllBytes(name);
                // PdfSharpCore takes a resolver only before it has resolved its first font.
                if (!(GlobalFontSettings.FontResolver is FontFiles))
                    GlobalFontSettings.FontResolver = new FontFiles(GlobalFontSettings.FontResolver);
            }
            return name;
        }

        public string DefaultFontName => Default.DefaultFontName;

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            lock (Files)
            {
                if (Files.ContainsKey(familyName))
                    return new FontResolverInfo(familyName);
            }
            return Default.ResolveTypeface(familyName, isBold, isItalic);
        }

        public byte[] GetFont(string faceName)
        {
            lock (Files)
            {
                if (Files.TryGetValue(faceName, out byte[] bytes))
                    return bytes;
            }
            return Default.GetFont(faceName);
        }
    }
}
