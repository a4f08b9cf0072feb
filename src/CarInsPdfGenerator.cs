/*
 * Produces an offer PDF from one or two model sessions and writes it to the given file.
 * CreateOfferPdf builds a Casco document and then a KGFB document through CreateDocument, merges
 * them with MergePdfForms and writes the result. CreateDocument fills an XML data template from
 * the model in PrepareOfferInputs, then renders it with an XSL stylesheet whose name the model
 * also supplies. Failures inside CreateDocument are logged and shown by WriteLog, and reach the
 * caller only as a 0 return. The assemblyPath field, set by CreateOfferPdf, decides where WriteLog
 * puts its log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Rentador.Document.Pdf;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Rentador.Vpms
{
    public class CarInsPdfGenerator
    {
        public CarInsPdfGenerator() { }

        /// <summary>
        /// Folder of the executing assembly, set by CreateOfferPdf and read by WriteLog to place
        /// its log file.
        /// </summary>
        private string assemblyPath;
        /// <summary>
        /// Creates the offer PDF. This is the entry point of the offer generation.
        /// </summary>
        /// <param name="cascoHandle">The CASCO handle.</param>
        /// <param name="kgfbHandle">The KGFB handle.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>Returns 1 if the operation was success, 0 otherwise</returns>
        public int CreateOfferPdf(int cascoHandle, int kgfbHandle, string fileName)
        {
            // Starts as success and drops to 0 at the first failed step; every later step checks
            // it, so a failure stops the remaining work and no file is written.
            int returnValue = 1;
            assemblyPath = string.Empty;
            // The current directory is switched to the assembly folder because CreateDocument
            // takes its font and import roots from it. The old directory is put back when it
            // returns or throws.
            string oldCurDir = Directory.GetCurrentDirectory();
            assemblyPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            Directory.SetCurrentDirectory(assemblyPath);
            try
            {
                List<byte[]> offerPdfs = new List<byte[]>();
                // A negative handle skips that product, e.g. cascoHandle -1 with kgfbHandle 5
                // yields a KGFB-only offer; the Casco document is built first, so its pages come
                // first in the merged file.
                if (cascoHandle > -1)
                {
                    byte[] cascoPdf = CreateDocument(cascoHandle, 0, fileName);
                    if (cascoPdf == null)
                        returnValue = 0;
                    else
                        offerPdfs.Add(cascoPdf);
                }

                // KGFB is only built when the Casco step succeeded or was skipped.
                if ((returnValue != 0) && kgfbHandle > -1)
                {
                    byte[] kgfbPdf = CreateDocument(kgfbHandle, 1, fileName);
                    if (kgfbPdf == null)
                        returnValue = 0;
                    else
                        offerPdfs.Add(kgfbPdf);
                }

                if (returnValue != 0)
                {
                    // With both handles negative the list is empty, MergePdfForms returns null and
                    // the result is 0 with no file written; a single document is written
                    // unchanged.
                    byte[] mergedPdf = this.MergePdfForms(offerPdfs);

                    if (mergedPdf != null)
                    {
                        // FileMode.Create overwrites an existing file of that name.
                        using (FileStream r = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                        {
                            using (MemoryStream ms = new MemoryStream(mergedPdf))
                            {
                                ms.WriteTo(r);
                            }
                        }
                    }
                    else
                        returnValue = 0;
                }
            }
            finally
            {
                Directory.SetCurrentDirectory(oldCurDir);
            }
            return returnValue;
        }


        /// <summary>
        /// productNum 1 loads the KGFB description and any other value loads Casco. Any exception
        /// is logged and shown, and null is returned, which the caller treats as failure.
        /// </summary>
        private byte[] CreateDocument(int modelHandle, int productNum, string fileName)
        {
            byte[] pdf = null;

            try
            {
                // The parameter set is disposed once the PDF bytes are taken or when an exception
                // leaves the block.
                using (CarInsModelParameters modelParameters = new CarInsModelParameters(modelHandle, productNum))
                {
                    XmlDocument offerInputs = PrepareOfferInputs(modelParameters.ModelHandler);
                    // The stylesheet name is computed only after PrepareOfferInputs has filled the
                    // data from the same model handler.
                    string xslFileName = modelParameters.ModelHandler.ComputeVpms("f_GetPDFCreatorXslName");

                    using (ConvertToPdf pdfConvert = new ConvertToPdf())
                    {
                        // Fonts are expected in a fonts subfolder of the current directory, while
                        // the import root is that directory itself.
                        pdfConvert.FontRoot = Path.Combine(Directory.GetCurrentDirectory(), "fonts");
                        pdfConvert.ImportRoot = Directory.GetCurrentDirectory();
                        pdfConvert.XslFileName = xslFileName;

                        using (MemoryStream writeStream = pdfConvert.CreatePdfFromXmlV2(offerInputs))
                        {
                            // The rendered stream is copied to an array so the bytes outlive the
                            // disposed stream.
                            pdf = writeStream.ToArray();
                            writeStream.Close();
                        }
                    }
                    offerInputs = null;
                }
            }
            catch (Exception e)
            {
                WriteLog(fileName, e.Message);
            }
            return pdf;
        }

        private void WriteLog(string fileName, string Message)
        {
            StreamWriter sw = null;
            try
            {
                // Appends to CarInsPdfGeneratorErrorlog.txt in code page 1250; with assemblyPath
                // empty the bare name resolves against the current directory.
                sw = new StreamWriter((String.IsNullOrEmpty(assemblyPath) ? "" : assemblyPath + "\\") + 
                          "CarInsPdfGeneratorErrorlog.txt", true, System.Text.Encoding.GetEncoding(1250));
            }
            catch (Exception e)
            {
                // Only a missing or unwritable folder triggers a second attempt next to the output
                // file named by fileName; any other error, or a failed second attempt, leaves sw
                // null and nothing is logged.
                if (e is DirectoryNotFoundException || e is UnauthorizedAccessException) // If the current dir is readonly
                {
                    string errorFilePath = Path.GetDirectoryName(fileName) + "\\" + "CarInsPdfGeneratorErrorlog.txt";
                    try
                    {
                        sw = new StreamWriter(errorFilePath, true, System.Text.Encoding.GetEncoding(1250));
                    }
                    catch (Exception)
                    { } // If the output path's directory is readonly, do nothing
                }
            }

            if (sw != null)
            {
                // Each entry is a header with the output file name and the local time and date,
                // then the message, then a dashed separator line.
                sw.WriteLine("Log Entry : {0} {1} {2}", fileName, DateTime.Now.ToLongTimeString(), DateTime.Now.ToShortDateString());
                sw.WriteLine("  :");
                sw.WriteLine(String.Format("  :{0}", Message));
                sw.WriteLine("-------------------------------");
                sw.Close();
                sw.Dispose();
            }
            // The message box is shown whether or not the log could be written, and it blocks
            // until the user closes it.
            MessageBox.Show(Message, System.Reflection.Assembly.GetExecutingAssembly().FullName);
        }


        /// <summary>
        /// Should generate a merged PDF Document containing all documents given as input
        /// </summary>
        /// <param name="files">Input documents as byte array</param>
        /// <returns>Merged pdf document containing the form fields of the input documents</returns>
        public byte[] MergePdfForms(List<byte[]> files)
        {
            // Two or more inputs are copied page by page into a new PDF 1.7 document built in
            // memory.
            if (files.Count > 1)
            {
                // step 1: creation of a document-object
                PdfReader reader;
                iTextSharp.text.Document document;
                MemoryStream msOutput = new MemoryStream();
                using (reader = new PdfReader(files[0]))
                using (document = new iTextSharp.text.Document())
                using (PdfSmartCopy copy = new PdfSmartCopy(document, msOutput))
                {
                    copy.PdfVersion = PdfWriter.VERSION_1_7;
                    document.Open();
                    //step 3: we add content
                    for (int i = 0; i < files.Count; i++)
                    {
                        // A throwaway reader is used only for the page count; PdfReader numbers
                        // pages from 1, hence the loop from 1 to pageCount.
                        PdfReader sourceReader = new PdfReader(files[i]);
                        int pageCount = sourceReader.NumberOfPages;
                        sourceReader.Close();
                        for (int page = 1; page < pageCount + 1; page++)
                        {
                            // For each page the whole source file is stamped again into a
                            // temporary stream with every form field renamed by the file index.
                            // For example, field Name in the second input becomes Name_file1, so
                            // same-named fields from different inputs stay separate in the merged
                            // form.
                            MemoryStream tempStream = new MemoryStream();
                            PdfReader r = new PdfReader(files[i]);
                            PdfStamper stamp = new PdfStamper(r, tempStream);
                            String[] keys = new String[stamp.AcroFields.Fields.Keys.Count];
                            stamp.AcroFields.Fields.Keys.CopyTo(keys, 0);
                            foreach (String key in keys)
                                stamp.AcroFields.RenameField(key, key + "_file" + i.ToString());

                            stamp.Close();
                            // The page of the current number is imported from the renamed copy,
                            // and FreeReader then releases the writer's data for that copy.
                            reader = new PdfReader(tempStream.ToArray());
                            copy.AddPage(copy.GetImportedPage(reader, page));
                            copy.FreeReader(reader);
                        }
                    }
                    reader.Close();
                    copy.Close();
                    document.Close();
                }

                return msOutput.ToArray();
            }
            // A single input is returned as it is, with its field names untouched, and an empty
            // list gives null.
            if (files.Count == 1)
                return files[0];
            return null;
        }

        /// <summary>
        /// Prepares the offer inputs for PDF creation
        /// </summary>
        public XmlDocument PrepareOfferInputs(ModelHandler modelHandler)
        {
            XmlDocument inputDocumentToPdf;
            // Names matching this pattern, ignoring case, go straight to the model through
            // ComputeVpms or ChoiceDirect. The pattern takes names starting with f_ or fn_, or
            // with one character of [o,i,p], an underscore, one to three characters and another
            // underscore, e.g. i_str_LogoBmpPath. Other names are treated as entries of
            // ModelParameters and go through Compute or Choice.
            string vpmsNameConvention = @"^((f{1}_.*$)|(f[n]{1}_.*$)|([o,i,p]_.{1,3}_.*$))";
            // The attribute stays 1 for the value and choice passes below and is set back to 0
            // before the logo lookup.
            modelHandler.SetAttribute("PrintProcessWork", "1");
            // The template's path is computed by the model; its VALUE, DESC_VALUE, CHOICE and
            // VALUE_FROM_CHOICE elements are filled in place and the same document is returned.
            string dataFile = modelHandler.ComputeVpms("f_GetPDFCreatorDataXmlName");
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.CloseInput = true;
            using (XmlReader reader = XmlReader.Create(dataFile, settings))
            {
                inputDocumentToPdf = new XmlDocument();
                inputDocumentToPdf.PreserveWhitespace = false;
                inputDocumentToPdf.Load(reader);
                reader.Close();
            }

            string postFix, vpmsName, result;
            // Each VALUE or DESC_VALUE element is named by its first attribute and receives the
            // computed result as its content; an element whose name is unknown, or whose result is
            // empty, keeps its template content.
            foreach (XmlNode valueNode in inputDocumentToPdf.SelectNodes("//VALUE | //DESC_VALUE"))
            {
                postFix = string.Empty;
                vpmsName = valueNode.Attributes[0].Value;
                
                // try to find the input parameter, if not found set input parameter to empty
                if (!System.Text.RegularExpressions.Regex.IsMatch(vpmsName, vpmsNameConvention, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    if (!modelHandler.ModelParameters.Contains(vpmsName, out postFix) &&
                        !modelHandler.ModelParameters.Contains(vpmsName, out postFix))
                    {
                        vpmsName = null;
                    }
                    if (!string.IsNullOrEmpty(vpmsName) && valueNode.Name == "DESC_VALUE")
                    {
                        // For DESC_VALUE the public name is swapped for the VPMS name of its
                        // input-only property, so it then takes the direct path when that name
                        // matches the pattern; e.g. a public name mapped to i_str_X is computed as
                        // i_str_X.ValueText.
                        vpmsName = modelHandler.ModelParameters.GetModelProperty(vpmsName, PropertyType.InputOnly).VpmsName;
                    }
                }

                if (!string.IsNullOrEmpty(vpmsName))
                {
                    // retrieve the attribute value from associated application
                    if (System.Text.RegularExpressions.Regex.IsMatch(vpmsName, vpmsNameConvention, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    {
                        // Only DESC_VALUE asks for the .ValueText form; VALUE gets the plain
                        // result.
                        if (valueNode.Name == "DESC_VALUE")
                            vpmsName += ".ValueText";
                        result = modelHandler.ComputeVpms(vpmsName);
                    }
                    else
                    {
                        result = modelHandler.Compute(vpmsName);
                    }
                    if (!string.IsNullOrEmpty(result))
                    {
                        try
                        {
                            // The result is first taken as XML markup; if it does not parse, it is
                            // stored as plain text with control characters below 32 other than
                            // tab, newline and carriage return dropped, e.g. A&B fails as markup
                            // and is stored as the text A&B.
                            valueNode.InnerXml = result;
                        }
                        catch (Exception)
                        {
                            valueNode.InnerText = "";
                            foreach (char ch in result)
                                if (ch >= 32 || ch == '\t' || ch == '\n' || ch == '\r')
                                    valueNode.InnerText += ch;
                        }
                    }
                }
            }

            Rentador.Types.ChoiceItemList choice;
            // Each CHOICE or VALUE_FROM_CHOICE element, named by its id attribute, gets an ITEMS
            // child with one ITEM per option the model returns.
            foreach (XmlNode choiceNode in inputDocumentToPdf.SelectNodes("//CHOICE | //VALUE_FROM_CHOICE"))
            {
                postFix = string.Empty;
                string parenthesis = null;
                string calcFieldName = null;
                vpmsName = choiceNode.Attributes.GetNamedItem("id").InnerText;
                bool realChoice = choiceNode.Name == "CHOICE";

                if ((!System.Text.RegularExpressions.Regex.IsMatch(vpmsName, vpmsNameConvention, System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
                {
                    if (!modelHandler.ModelParameters.Contains(vpmsName, out postFix) &&
                        !modelHandler.ModelParameters.Contains(vpmsName, out postFix))
                    {
                        vpmsName = null;
                    }
                }

                // A calc attribute names a field computed once per option; a trailing [] or ()
                // means the option key is inserted as an index or an argument.
                if (choiceNode.Attributes.GetNamedItem("calc") != null)
                {
                    calcFieldName = choiceNode.Attributes.GetNamedItem("calc").InnerText;

                    if (!string.IsNullOrEmpty(calcFieldName))
                    {
                        // E.g. calc o_num_Price[] becomes the name o_num_Price with format [{0}],
                        // so option key 3 computes o_num_Price[3]; with () it would compute
                        // o_num_Price(3).
                        if (calcFieldName.EndsWith("()") || calcFieldName.EndsWith("[]"))
                        {
                            parenthesis = calcFieldName.Substring(calcFieldName.Length - 2);
                            calcFieldName = calcFieldName.Substring(0, calcFieldName.Length - 2);
                        }
                        // A calc name outside the pattern that ModelParameters does not know is
                        // dropped, and the options are then listed without computed values.
                        if (!System.Text.RegularExpressions.Regex.IsMatch(calcFieldName, vpmsNameConvention, System.Text.RegularExpressions.RegexOptions.IgnoreCase) &&
                            !modelHandler.ModelParameters.Contains(calcFieldName, out postFix) &&
                            !modelHandler.ModelParameters.Contains(calcFieldName, out postFix))
                        {
                            calcFieldName = null;
                        }
                        if (!string.IsNullOrEmpty(parenthesis))
                        {
                            if (parenthesis == "[]")
                                parenthesis = "[{0}]";
                            else
                                parenthesis = "({0})";
                        }
                    }
                    else
                    {
                        // An empty calc reuses the element's own name as an indexed field, e.g. id
                        // x with option key 2 computes x[2].
                        calcFieldName = vpmsName;
                        parenthesis = "[{0}]";
                    }
                }

                // An element with an unknown name gets no ITEMS child at all; a known name always
                // gets ITEMS, left empty when the model returns no options.
                if (!string.IsNullOrEmpty(vpmsName))
                {
                    // retrieve the attribute value from associated application
                    if (System.Text.RegularExpressions.Regex.IsMatch(vpmsName, vpmsNameConvention, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                        choice = modelHandler.ChoiceDirect(vpmsName);
                    else
                        choice = modelHandler.Choice(vpmsName);

                    XmlNode itemsNode = inputDocumentToPdf.CreateElement("ITEMS");
                    choiceNode.AppendChild(itemsNode);
                    if (choice != null)
                    {
                        choice.ForEach(choiceItem =>
                        {
                            XmlNode itemNode = inputDocumentToPdf.CreateElement("ITEM");
                            // CHOICE items carry the trimmed option text, the key as value and,
                            // with a calc field, its result in in_value. VALUE_FROM_CHOICE items
                            // carry only the value attribute and put a non-empty calc result in
                            // their content, as markup or, failing that, as text.
                            if (realChoice)
                            {
                                itemNode.Attributes.Append(inputDocumentToPdf.CreateAttribute("text")).InnerText = choiceItem.Value.Trim();
                            }
                            itemNode.Attributes.Append(inputDocumentToPdf.CreateAttribute("value")).InnerText = choiceItem.Key;

                            if (!string.IsNullOrEmpty(calcFieldName))
                            {
                                string calcResult;
                                
                                string indexedCalcFieldName = calcFieldName;
                                if (!string.IsNullOrEmpty(parenthesis))
                                {
                                    indexedCalcFieldName += String.Format(parenthesis, choiceItem.Key);
                                }
                                // The pattern test uses the bare calc name, so an index suffix
                                // never changes which compute path is taken.
                                if (System.Text.RegularExpressions.Regex.IsMatch(calcFieldName, vpmsNameConvention, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                                {
                                    calcResult = modelHandler.ComputeVpms(indexedCalcFieldName);
                                }
                                else
                                {
                                    calcResult = modelHandler.Compute(indexedCalcFieldName);
                                }
                                if (realChoice)
                                {
                                    itemNode.Attributes.Append(inputDocumentToPdf.CreateAttribute("in_value")).InnerText = calcResult;
                                }
                                else if (!string.IsNullOrEmpty(calcResult))
                                {
                                    try
                                    {
                                        itemNode.InnerXml = calcResult;
                                    }
                                    catch (Exception)
                                    {
                                        itemNode.InnerText = calcResult;
                                    }
                                }
                            }
                            itemsNode.AppendChild(itemNode);
                        });
                    }
                }
            }
            modelHandler.SetAttribute("PrintProcessWork", "0");

            // The logo path comes from i_str_LogoBmpPath when that file exists, else from
            // o_str_LogoName, and is written into HeaderLogo only if that file exists; otherwise
            // HeaderLogo keeps its template text.
            if (inputDocumentToPdf.SelectSingleNode("//HeaderLogo") != null)
            {
                result = modelHandler.ComputeVpms("i_str_LogoBmpPath");
                if (result.Length > 0 && !File.Exists(result))
                    result = string.Empty;
                if (string.IsNullOrEmpty(result))
                    result = modelHandler.ComputeVpms("o_str_LogoName");

                if (result.Length > 0 && File.Exists(result))
                    inputDocumentToPdf.SelectSingleNode("//HeaderLogo").InnerText = result;
            }
            // DealerPath, when present, is emptied.
            if (inputDocumentToPdf.SelectSingleNode("//DealerPath") != null)
                inputDocumentToPdf.SelectSingleNode("//DealerPath").InnerText = "";
            return inputDocumentToPdf;
        }
    }
}
