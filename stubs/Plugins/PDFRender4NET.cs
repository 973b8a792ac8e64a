// Stand-in for O2S Components' PDFRender4NET library (not its vendor's code): PDFFile.Open and
// GetPageImage, rendering through poppler-utils' pdftoppm (see Poppler in PdfRenderer.cs).
using System;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace O2S.Components.PDFRender4NET
{
    public class PDFFile
    {
        readonly byte[] bytes;

        PDFFile(byte[] bytes) { this.bytes = bytes; }

        /// <summary>Reads the rest of the stream as the PDF file.</summary>
        public static PDFFile Open(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return new PDFFile(memory.ToArray());
            }
        }

        /// <summary>The page at a zero-based index, drawn at the given resolution.</summary>
        public Bitmap GetPageImage(int pageIndex, float dpi)
        {
            if (pageIndex < 0) throw new ArgumentOutOfRangeException(nameof(pageIndex));
            byte[] png = Poppler.RenderPng(bytes, string.Empty, pageIndex, "-r " + dpi.ToString("R", CultureInfo.InvariantCulture));
            // A Bitmap needs its stream for as long as it lives; this in-memory copy is left to the GC with it.
            return new Bitmap(new MemoryStream(png));
        }
    }
}
