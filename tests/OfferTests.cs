/*
 * Tests CarInsPdfGenerator through the engine DLL: offers with both products, one product or none,
 * a failing product, and the XML data prepared for the offer template. Sessions are opened here
 * with loadsession on model files beside the generator assembly, and each session gets the same
 * Rendszam value so each page can be checked for it. The class joins a collection with parallel
 * runs disabled because some tests change the process-wide current directory.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using iTextSharp.text.pdf;
using Rentador.Vpms;
using Xunit;

namespace Rentador.Vpms.Tests
{
    /// <summary>
    /// xUnit already runs the tests of one collection one after another; DisableParallelization
    /// also keeps this collection from running alongside any other, which matters because the
    /// current directory is shared by the whole process.
    /// </summary>
    [CollectionDefinition("Current directory", DisableParallelization = true)]
    public class CurrentDirectoryCollection
    {
    }

    /// <summary>
    /// The test does the host's part: it opens the stand-in's sessions with loadsession.
    /// </summary>
    [Collection("Current directory")]
    public class OfferTests
    {
        [DllImport("VpmsDl32.dll")]
        private static extern int loadsession(string modelFileName);

        [DllImport("VpmsDl32.dll")]
        private static extern int setvar(int handle, string name, string value);

        /// <summary>
        /// Holds the model files and the error log the tests read.
        /// </summary>
        private static readonly string Folder = Path.GetDirectoryName(typeof(CarInsPdfGenerator).Assembly.Location);

        private static int Open(string model)
        {
            // The model path is made absolute so loading does not depend on the current directory,
            // which some tests change.
            int handle = loadsession(Path.Combine(Folder, model));
            setvar(handle, "i_str_Rendszam", "ABC-123");
            return handle;
        }

        private static string NewPdfName()
        {
            // The file does not exist until the generator writes it, which NoProductGivesNoFile
            // relies on.
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
        }

        [Fact]
        public void BothProductsMergeCascoFirst()
        {
            string file = NewPdfName();
            // A result of 1 means success; the casco handle is the first argument and its page
            // comes first, the KGFB page second.
            Assert.Equal(1, new CarInsPdfGenerator().CreateOfferPdf(Open("Casco.vpm"), Open("Kgfb.vpm"), file));
            PdfReader offer = new PdfReader(file);
            Assert.Equal(2, offer.NumberOfPages);
            Assert.Contains("(o_str_TermekNev: Casco)", PdfTests.PageText(offer, 1));
            Assert.Contains("(Rendszam: ABC-123)", PdfTests.PageText(offer, 1));
            Assert.Contains("(o_str_TermekNev: KGFB)", PdfTests.PageText(offer, 2));
            Assert.Contains("(Rendszam: ABC-123)", PdfTests.PageText(offer, 2));
        }

        [Fact]
        public void KgfbAlone()
        {
            string file = NewPdfName();
            // -1 in the casco place skips that product, leaving a single page.
            Assert.Equal(1, new CarInsPdfGenerator().CreateOfferPdf(-1, Open("Kgfb.vpm"), file));
            PdfReader offer = new PdfReader(file);
            Assert.Equal(1, offer.NumberOfPages);
            Assert.Contains("(KgfbDij: 41200)", PdfTests.PageText(offer, 1));

            // An output folder that does not exist throws, and the current directory is put back.
            string oldDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Path.GetTempPath());
            // Read back rather than taken from GetTempPath, whose trailing separator would make
            // the later comparison fail.
            string tempDirectory = Directory.GetCurrentDirectory();
            try
            {
                // The output's folder is a random name that was never created, so the write fails.
                Assert.ThrowsAny<IOException>(() => new CarInsPdfGenerator().CreateOfferPdf(-1, Open("Kgfb.vpm"), Path.Combine(NewPdfName(), "offer.pdf")));
                Assert.Equal(tempDirectory, Directory.GetCurrentDirectory());
            }
            finally
            {
                Directory.SetCurrentDirectory(oldDirectory);
            }
        }

        [Fact]
        public void NoProductGivesNoFile()
        {
            string file = NewPdfName();
            // With both products skipped the result is 0 and no file is written.
            Assert.Equal(0, new CarInsPdfGenerator().CreateOfferPdf(-1, -1, file));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void FailedProductIsLoggedAndShown()
        {
            string file = NewPdfName();
            string log = Path.Combine(Folder, "CarInsPdfGeneratorErrorlog.txt");
            // The log is seeded with an entry so the test can show the generator appends instead
            // of overwriting.
            File.WriteAllText(log, "earlier entry\n");
            int casco = Open("Casco.vpm");
            // Pointing this variable at a file that does not exist makes the casco product fail.
            setvar(casco, "f_GetPDFCreatorDataXmlName", "Missing.xml");
            int shown = 0;
            // The failure is shown in a window that would block the call; a Forms timer raises
            // Tick through the message loop, so ticks arrive while that window pumps messages, and
            // each one closes and counts the open forms.
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                // OpenForms is copied first because closing a form removes it from that collection
                // while the loop runs.
                Form[] forms = new Form[Application.OpenForms.Count];
                ((System.Collections.ICollection)Application.OpenForms).CopyTo(forms, 0);
                foreach (Form form in forms)
                {
                    shown++;
                    form.Close();
                }
            };
            timer.Start();
            // One failed product makes the whole call return 0 and write no file, even though KGFB
            // alone would succeed.
            Assert.Equal(0, new CarInsPdfGenerator().CreateOfferPdf(casco, Open("Kgfb.vpm"), file));
            timer.Stop();

            Assert.False(File.Exists(file));
            Assert.Equal(1, shown);
            string logged = File.ReadAllText(log);
            Assert.StartsWith("earlier entry", logged);
            // The entry names the output file and the missing data XML.
            Assert.Contains("Log Entry : " + file, logged);
            Assert.Contains("Missing.xml", logged);
        }

        [Fact]
        public void OfferTemplateIsFilledFromTheSession()
        {
            string oldDirectory = Directory.GetCurrentDirectory();
            // The finally block puts the old directory back even when an assertion fails.
            Directory.SetCurrentDirectory(Folder);
            try
            {
                int handle = Open("Casco.vpm");
                // The control character is dropped from the first value, the markup in the second
                // is kept as XML, and DB is a choice key whose text appears in DESC_VALUE.
                setvar(handle, "i_str_Alvazszam", "a < b\u0001");
                setvar(handle, "i_str_TulajdonosAzonositoSzam", "<b>12</b>");
                setvar(handle, "i_str_Kirendeltseg", "DB");
                ModelHandler handler = new CarInsModelParameters(handle, 0).ModelHandler;
                XmlDocument data = new CarInsPdfGenerator().PrepareOfferInputs(handler);

                // Ids are mostly public names, with Tulajdonos.AzonositoSzam dotted and
                // o_str_TermekNev an engine name; KgfbDij is present but empty for a casco
                // session.
                Assert.Equal("ABC-123", data.SelectSingleNode("//VALUE[@id='Rendszam']").InnerText);
                Assert.Equal("a < b", data.SelectSingleNode("//VALUE[@id='Alvazszam']").InnerText);
                Assert.Equal("<b>12</b>", data.SelectSingleNode("//VALUE[@id='Tulajdonos.AzonositoSzam']").InnerXml);
                Assert.Equal("Casco", data.SelectSingleNode("//VALUE[@id='o_str_TermekNev']").InnerText);
                Assert.Equal(string.Empty, data.SelectSingleNode("//VALUE[@id='KgfbDij']").InnerText);
                Assert.Equal("Debrecen", data.SelectSingleNode("//DESC_VALUE[@id='Kirendeltseg']").InnerText);
                Assert.Equal("no claims in the last five years", data.SelectSingleNode("//DESC_VALUE[@id='i_str_ElozoEsemenyekKodja']").InnerText);

                // XPath positions count from 1, so this is the second item; VALUE_FROM_CHOICE
                // items carry only value, with the text as element content.
                XmlElement item = (XmlElement)data.SelectSingleNode("//CHOICE/ITEMS/ITEM[2]");
                Assert.Equal("Debrecen", item.GetAttribute("text"));
                Assert.Equal("DB", item.GetAttribute("value"));
                Assert.Equal("4025 Debrecen, Piac utca 2.", item.GetAttribute("in_value"));
                item = (XmlElement)data.SelectSingleNode("//VALUE_FROM_CHOICE/ITEMS/ITEM[2]");
                Assert.Equal("Toro", item.GetAttribute("value"));
                Assert.False(item.HasAttribute("text"));
                Assert.Equal("10% deductible", item.InnerText);

                // HeaderLogo holds the logo name, DealerPath is empty, and preparing the data
                // leaves i_num_PrintProcessWork at 0.
                Assert.Equal("logo.png", data.SelectSingleNode("//HeaderLogo").InnerText);
                Assert.Equal(string.Empty, data.SelectSingleNode("//DealerPath").InnerText);
                Assert.Equal("0", handler.ComputeDirect("i_num_PrintProcessWork"));

                // With both logo variables naming files that do not exist, HeaderLogo becomes
                // empty instead of holding a name.
                setvar(handle, "i_str_LogoBmpPath", "nincs.bmp");
                setvar(handle, "o_str_LogoName", "nincs.png");
                data = new CarInsPdfGenerator().PrepareOfferInputs(handler);
                Assert.Equal(string.Empty, data.SelectSingleNode("//HeaderLogo").InnerText);
            }
            finally
            {
                Directory.SetCurrentDirectory(oldDirectory);
            }
        }
    }
}
