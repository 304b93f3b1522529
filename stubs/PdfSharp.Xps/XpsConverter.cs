// Stand-in for the PdfSharp.Xps library (not served by the package registry here). It does not
// render XPS: it counts the pages of the XPS package and writes a valid one-page PDF saying that
// the document was produced by this stand-in and how many pages the input held.
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;

namespace PdfSharp.Pdf
{
    /// <summary>Only there so that the namespace exists for its using directives.</summary>
    internal static class PdfNamespace
    {
    }
}

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        private const string FixedPageContentType = "application/vnd.ms-package.xps-fixedpage+xml";

        public static void Convert(Stream xpsIn, Stream pdfOut, bool closePdfStream)
        {
            int pageCount;
            using (var package = Package.Open(xpsIn, FileMode.Open, FileAccess.Read))
            {
                pageCount = package.GetParts().Count(p => p.ContentType == FixedPageContentType);
            }

            var text = string.Format(
                CultureInfo.InvariantCulture,
                "Produced by the PdfSharp.Xps stand-in: the XPS document had {0} page(s), which are not rendered.",
                pageCount);
            var bytes = OnePagePdf(text);
            pdfOut.Write(bytes, 0, bytes.Length);
            pdfOut.Flush();
            if (closePdfStream)
            {
                pdfOut.Close();
            }
        }

        /// <summary>An A4 page with one line of Helvetica text (ASCII only).</summary>
        private static byte[] OnePagePdf(string text)
        {
            var escaped = text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
            var contents = "BT /F1 11 Tf 50 790 Td (" + escaped + ") Tj ET";
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 5 0 R >> >> /Contents 4 0 R >>",
                "<< /Length " + contents.Length + " >>\nstream\n" + contents + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new int[objects.Length];
            for (var i = 0; i < objects.Length; i++)
            {
                offsets[i] = pdf.Length;
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }

            var xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            }

            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n")
                .Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
