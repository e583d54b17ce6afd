/*
 * Builds a PDF/A document from a list of image files, with one page per file. InitializePDFExpress
 * must run first, because it creates and unlocks the PdfXpress instance in _PDFXpress on which
 * Start builds each Document. One Execute overload writes an ICC profile next to the target PDF,
 * converts with it and deletes it afterwards. The other uses a profile path supplied by the caller
 * and leaves that file alone. Start creates every page, places each image on its page, converts
 * the document to PDF/A with the profile and saves it with Overwrite set, while an optional log
 * manager receives debug entries between steps.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Evreria.IPSLib
{
    public class ClsConvertTIFToPDFA_Pegasus
    {

        #region Members

        /// <summary>
        /// Optional, since every logging call checks it for null, so conversions run without it.
        /// </summary>
        Evreria.Logging.ClsLogManager2 _LogManager;
        /// <summary>
        /// Set only by InitializePDFExpress and passed to every Document that Start creates.
        /// </summary>
        Accusoft.PdfXpressSdk.PdfXpress _PDFXpress;
        #endregion Members

        #region Properties

        public Evreria.Logging.ClsLogManager2 LogManager
        {
            set { _LogManager = value; }
            get { return _LogManager; }
        }

        #endregion Properties

        #region Constructor and Initializing

        public ClsConvertTIFToPDFA_Pegasus()
        {
        }

        /// <summary>
        /// Returns true only when creating, unlocking, setting the edition and initializing all
        /// succeed. Any exception is swallowed and yields false, so the caller gets no reason for
        /// the failure. Calling it again replaces _PDFXpress with a new instance.
        /// </summary>
        public bool InitializePDFExpress()
        {
            string methodName = "Start";
            bool erg = false;
            try
            {
                // Initialize the PDFXpress control
                _PDFXpress = new Accusoft.PdfXpressSdk.PdfXpress();

                // Unlock the SDK.
                // Obtain your unlock codes at http://www.accusoft.com/accusoft/company/licenses/visitor.asp

                methodName = "UnlockRuntime";

                if (_LogManager != null)
                    _LogManager.Log(new Evreria.Messages.ClsMessage("Start Licensing PdfXpress", String.Empty, 0, methodName), Evreria.Logging.ClsLogging.enEntryTyp.Debug);

                // Unlocking comes before Initialize, and the edition is set between the two.
                _PDFXpress.Licensing.UnlockRuntime(352501940, 995610738, 1963072528, 28194);  // PDFXpress Multi Threaded Version (SetProcessorsUsed)


                _PDFXpress.Licensing.LicenseEdition = Accusoft.PdfXpressSdk.LicenseChoice.X4;


                methodName = "Initialize";

                if (_LogManager != null)
                    _LogManager.Log(new Evreria.Messages.ClsMessage("Initialize",String.Empty,0,methodName), Evreria.Logging.ClsLogging.enEntryTyp.Debug);
                    

                // Initialize the SDK.
                _PDFXpress.Initialize(); // PDFXpress Multi Threaded Version I have to delete this only for Single thrreaded

                // Reached only if Initialize returned without throwing.
                erg = true;
            }
            catch
            {
            }
            finally
            {
            }

            return erg;

        }



        #endregion Constructor and Initializing


        #region Main method: Execute

        public void Execute(string[] pFiles, string pPdfFileName)
        {
            string methodName = "Start";
            // Stays null if argument validation fails, and the finally block checks for that, so
            // nothing is deleted then.
            string iccProfileName = null;
            try
            {
                if (pFiles == null)
                    throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileName"), methodName);

                if (string.IsNullOrEmpty(pPdfFileName))
                    throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pPdfFile"), methodName);

                // The profile sits in the output folder under a name taken from the PDF's, so
                // conversions into the same folder each have their own profile file.
                iccProfileName = System.IO.Path.GetDirectoryName(pPdfFileName) + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileName(pPdfFileName) + ".sRGB_IEC61966-2-1_withBPC.icc";



                methodName = "Load Assembly";
                // The profile is written from the assembly that contains this class.
                System.Reflection.Assembly ass = this.GetType().Module.Assembly;

                methodName = "WriteICCFile";
                // The profile path is already set when this runs, so a file left behind by a
                // failed write is still removed in the finally block. For pPdfFileName out\doc.pdf
                // the profile is out\doc.pdf.sRGB_IEC61966-2-1_withBPC.icc.
                ClsImageTools.WriteICCFile(iccProfileName, ass);

                methodName = "Start";
                Start(pFiles, pPdfFileName,iccProfileName);
            }
            catch (Evreria.Exceptions.ClsExplicitException ex)
            {
                // Validation failures stay ClsExplicitException, while other failures get the
                // MethodFailed message and the last step name.
                throw new Evreria.Exceptions.ClsExplicitException(ex);
            }
            catch (Evreria.Exceptions.ClsException ex)
            {
                throw new Evreria.Exceptions.ClsException(ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsConvertTIFToPDFA_Pegasus.Execute(string[], string)"), methodName);
            }
            catch (Exception ex)
            {
                throw new Evreria.Exceptions.ClsException(ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsConvertTIFToPDFA_Pegasus.Execute(string[], string)"), methodName);
            }
            finally
            {
                // The profile is deleted once Start has returned or failed, because the PDF/A
                // conversion reads it from disk.
                if (iccProfileName != null && System.IO.File.Exists(iccProfileName))
                {
                    methodName = "Delete icc file";
                    // An exception thrown here leaves the finally block and takes the place of any
                    // exception already on its way out.
                    System.IO.File.Delete(iccProfileName);
                }
            }
        }

        /// <summary>
        /// Leaves the profile file to the caller, so it is neither created nor deleted here, and
        /// the argument checks happen inside Start.
        /// </summary>
        public void Execute(string[] pFiles, string pPdfFileName, string pIccProfileName)
        {
            string methodName = "Start";
            try
            {
                Start(pFiles, pPdfFileName, pIccProfileName);
            }
            catch (Evreria.Exceptions.ClsExplicitException ex)
            {
                throw new Evreria.Exceptions.ClsExplicitException(ex);
            }
            catch (Evreria.Exceptions.ClsException ex)
            {
                throw new Evreria.Exceptions.ClsException(ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsConvertTIFToPDFA_Pegasus.Execute(string[], string, string)"), methodName);
            }
            catch (Exception ex)
            {
                throw new Evreria.Exceptions.ClsException(ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsConvertTIFToPDFA_Pegasus.Execute(string[], string, string)"), methodName);
            }
        }

        #endregion Main method: Execute


        /// <summary>
        /// Needs _PDFXpress to have been set up by InitializePDFExpress. fileName records the image
        /// being added so a failure message can name it, and it stays empty if the failure happens
        /// before any image is added.
        /// </summary>
        private void Start(string[] files, string pdfFileName, string iccProfileName)
        {
            string methodName = "Start";
            string fileName = "";
            try
            {
                if (files == null)
                    throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileName"), methodName);

                if (string.IsNullOrEmpty(pdfFileName))
                    throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pPdfFile"), methodName);



                methodName = "CreateSaveOptions";
                // Set up save options
                Accusoft.PdfXpressSdk.SaveOptions saveOptions = new Accusoft.PdfXpressSdk.SaveOptions();

                if (_LogManager != null)
                    _LogManager.Log(new Evreria.Messages.ClsMessage("After create save options", String.Empty, 0, methodName), Evreria.Logging.ClsLogging.enEntryTyp.Debug);


                saveOptions.Filename = pdfFileName;
                // Lets a repeat run replace an earlier PDF at the same path.
                saveOptions.Overwrite = true;
                // Page index passed to CreatePage. It starts at -1, rises by one per file, and is
                // reset to 0 for the AddImage loop.
                int i = -1;
                int pageNumber = 1;


                if (_LogManager != null)
                    _LogManager.Log(new Evreria.Messages.ClsMessage("Create new Document", String.Empty, 0, methodName), Evreria.Logging.ClsLogging.enEntryTyp.Debug);
                // Create a new document
                using (Accusoft.PdfXpressSdk.Document curDoc = new Accusoft.PdfXpressSdk.Document(_PDFXpress))
                {
                    // Setup page and add image



                    Accusoft.PdfXpressSdk.PageOptions pageOptions = new Accusoft.PdfXpressSdk.PageOptions();
                    // Every page gets this fixed media size. Each image is given the full page
                    // area from the origin and placed with MaximumProportional.
                    pageOptions.MediaWidth = 595.0;
                    pageOptions.MediaHeight = 842.0;
                    double x = 0.0, y = 0.0;
                    double width = pageOptions.MediaWidth, height = pageOptions.MediaHeight;
                    Accusoft.PdfXpressSdk.ImageFitSettings fitSetting = Accusoft.PdfXpressSdk.ImageFitSettings.MaximumProportional;
                    bool spread = true;

                    // All pages are created before any image is added. With three files CreatePage
                    // receives -1, 0 and 1, and the later AddImage calls use pages 0, 1 and 2, so
                    // file index n lands on page index n.
                    foreach (var fn in files)
                    {
                        methodName = "CreatePage (" + i.ToString() + ")";

                        if (_LogManager != null)
                            _LogManager.Log(new Evreria.Messages.ClsMessage("CreatePage", String.Empty, 0, methodName), Evreria.Logging.ClsLogging.enEntryTyp.Debug);



                        // Create a page
                        curDoc.CreatePage(i, pageOptions);
                        
                        i++;
                    }

                    i = 0;

                    foreach (var fn in files)
                    {

                        methodName = "AddImage pagenumber=" + i.ToString();
                        fileName = fn;

                        // Add the image to the page
                        curDoc.AddImage(i, x, y, width, height, fitSetting, fn, 0);

                        i++;
                    }




                    Accusoft.PdfXpressSdk.ConvertOptions convertOptions = new Accusoft.PdfXpressSdk.ConvertOptions();
                    convertOptions.PdfType = Accusoft.PdfXpressSdk.PdfType.PdfA;
                    // The profile must still exist on disk when ConvertToPdfA reads it, which is
                    // why the first Execute overload deletes it only after Start returns.
                    convertOptions.IccProfileFilename = iccProfileName;

                    methodName = "ConvertToPdfA";

                    // Conversion runs on the in-memory document before Save, so the file written
                    // is the converted document.
                    curDoc.ConvertToPdfA(convertOptions);


                    if (_LogManager != null)
                        _LogManager.Log(new Evreria.Exceptions.ClsException(new Exception("Dispose:" + DateTime.Now.ToString())), Evreria.Logging.ClsLogging.enEntryTyp.Debug);


                    // Save the document
                    curDoc.Save(saveOptions);

                    if (_LogManager != null)
                        _LogManager.Log(new Evreria.Messages.ClsMessage("AfterSave", String.Empty, 0, methodName), Evreria.Logging.ClsLogging.enEntryTyp.Debug);

                } // Using block - Dispose of Document



            }
            catch (Evreria.Exceptions.ClsException ex)
            {
                // Both handlers wrap the failure with the name of the image last being added, or
                // an empty name if the failure came before that.
                throw new Evreria.Exceptions.ClsException(ex, ClsIpsGlobal.Rm.GetMessage("ConvertTIFFToPDF_Pegasus_Failed", fileName), methodName);
            }
            catch (Exception ex)
            {
                throw new Evreria.Exceptions.ClsException(ex, ClsIpsGlobal.Rm.GetMessage("ConvertTIFFToPDF_Pegasus_Failed", fileName), methodName);
            }
        }



    }
}
