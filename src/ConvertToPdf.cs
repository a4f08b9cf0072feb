using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.xml;

namespace Rentador.Document.Pdf
{
    /// <summary>
    /// Turns an XML document into a PDF: the stylesheet XslFileName, relative to ImportRoot,
    /// writes iText's own XML, which iTextSharp lays out; image paths in it are relative to
    /// ImportRoot too. Fonts in FontRoot are registered when that folder exists.
    /// </summary>
    public class ConvertToPdf : IDisposable
    {
        private string fontRoot = string.Empty;
        private string importRoot = string.Empty;
        private string xslFileName = string.Empty;

        public string FontRoot
        {
            get { return fontRoot; }
            set { fontRoot = value; }
        }

        public string ImportRoot
        {
            get { return importRoot; }
            set { importRoot = value; }
        }

        public string XslFileName
        {
            get { return xslFileName; }
            set { xslFileName = value; }
        }

        /// <summary>
        /// Returns the whole PDF, positioned at its start.
        /// </summary>
        public MemoryStream CreatePdfFromXmlV2(XmlDocument xmlDocument)
        {
            if (Directory.Exists(fontRoot))
            {
                FontFactory.RegisterDirectory(fontRoot);
            }

            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load(Path.Combine(importRoot, xslFileName));
            XmlDocument iTextXml = new XmlDocument();
            using (XmlWriter writer = iTextXml.CreateNavigator().AppendChild())
            {
                transform.Transform(xmlDocument, writer);
            }

            // Image paths are relative to ImportRoot, as the stylesheet is.
            foreach (XmlElement image in iTextXml.GetElementsByTagName("image"))
            {
                image.SetAttribute("url", Path.GetFullPath(Path.Combine(importRoot, image.GetAttribute("url"))));
            }

            MemoryStream pdf = new MemoryStream();
            iTextSharp.text.Document document = new iTextSharp.text.Document();
            // The stream outlives the document, which XmlParser opens and closes.
            PdfWriter.GetInstance(document, pdf).CloseStream = false;
            XmlParser.Parse(document, iTextXml);
            pdf.Position = 0;
            return pdf;
        }

        public void Dispose()
        {
        }
    }
}
