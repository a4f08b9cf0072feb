/*
 * Tests the PDF side: CarInsPdfGenerator.MergePdfForms and ConvertToPdf.CreatePdfFromXmlV2.
 * FormPdf builds a one-page PDF with a paragraph and a form field called Name, so merging two such
 * files gives a clash of field names to resolve. PageText returns a page's raw content stream, in
 * which iTextSharp writes the page's strings in parentheses.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Rentador.Document.Pdf;
using Rentador.Vpms;
using Xunit;

namespace Rentador.Vpms.Tests
{
    public class PdfTests
    {
        private static byte[] FormPdf(string text)
        {
            MemoryStream output = new MemoryStream();
            iTextSharp.text.Document document = new iTextSharp.text.Document();
            PdfWriter writer = PdfWriter.GetInstance(document, output);
            document.Open();
            document.Add(new Paragraph(text));
            writer.AddAnnotation(new TextField(writer, new Rectangle(100, 600, 300, 620), "Name").GetTextField());
            document.Close();
            return output.ToArray();
        }

        public static string PageText(PdfReader reader, int page)
        {
            // Code page 1252 maps every byte to one character, so strings such as "(first)" can be
            // searched for as they stand.
            return Encoding.GetEncoding(1252).GetString(reader.GetPageContent(page));
        }

        [Fact]
        public void MergeRenamesTheFieldsOfEachInput()
        {
            CarInsPdfGenerator generator = new CarInsPdfGenerator();
            // An empty list gives null, and a single input comes back as the very same array.
            Assert.Null(generator.MergePdfForms(new List<byte[]>()));
            byte[] first = FormPdf("first");
            Assert.Same(first, generator.MergePdfForms(new List<byte[]> { first }));

            // Each input's fields get "_file" plus the input's zero-based position, so the two
            // Name fields become Name_file0 and Name_file1 instead of clashing.
            PdfReader merged = new PdfReader(generator.MergePdfForms(new List<byte[]> { first, FormPdf("second") }));
            Assert.Equal(2, merged.NumberOfPages);
            for (int page = 1; page <= 2; page++)
            {
                Assert.Contains(page == 1 ? "(first)" : "(second)", PageText(merged, page));
                PdfArray annotations = merged.GetPageN(page).GetAsArray(PdfName.Annots);
                PdfDictionary widget = annotations.GetAsDict(0);
                Assert.Equal("Name_file" + (page - 1), widget.GetAsString(PdfName.T).ToUnicodeString());
            }
        }

        [Fact]
        public void ConvertToPdfLaysOutTheTransformedXml()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "offer.xsl"),
                "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>" +
                "<xsl:template match='/'><itext><xsl:for-each select='//VALUE'>" +
                "<paragraph><xsl:value-of select='.' /></paragraph></xsl:for-each></itext></xsl:template>" +
                "</xsl:stylesheet>");
            XmlDocument data = new XmlDocument();
            data.LoadXml("<OFFER><VALUE id='a'>ABC-123</VALUE><VALUE id='b'>42000</VALUE></OFFER>");

            using (ConvertToPdf convert = new ConvertToPdf())
            {
                // This fonts folder is never created, so font registration is skipped.
                convert.FontRoot = Path.Combine(folder, "fonts");
                convert.ImportRoot = folder;
                // The stylesheet writes one paragraph per VALUE, so both values must appear on the
                // first page.
                convert.XslFileName = "offer.xsl";
                using (MemoryStream pdf = convert.CreatePdfFromXmlV2(data))
                {
                    string text = PageText(new PdfReader(pdf.ToArray()), 1);
                    Assert.Contains("(ABC-123)", text);
                    Assert.Contains("(42000)", text);
                }
            }
            Directory.Delete(folder, true);
        }
    }
}
