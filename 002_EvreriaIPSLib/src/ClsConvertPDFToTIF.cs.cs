/*
 * Renders every page of a PDF into its own Group 4 compressed TIFF file in a working directory,
 * using PdfXpress to rasterize pages and ImagXpress to encode and save them. Init builds a
 * PdfXpress engine held in a static field and marks the instance ready, and Execute refuses to run
 * before that. Execute validates its inputs, loads the PDF into the engine's document collection
 * and passes the document index to CreateFiles, which returns the page file names. Failures are
 * either rethrown wrapped in ClsException, or, when _ContinueOnConvertError is set, logged,
 * recorded in FoundConvertError and LastErrorMessage and answered with null.
 */
using System;
using System.Windows.Forms;
using System.IO;

using Accusoft.PdfXpressSdk;
using Accusoft.ImagXpressSdk;

using Evreria.Exceptions;
using Evreria.Logging;
using Evreria.Resources;
using System.Drawing;

namespace Evreria.IPSLib
{
    public class ClsConvertPDFToTIF
    {        
        #region Variables        
        /// <summary>
        /// Per-instance flag set only at the end of a successful Init; Execute throws
        /// NotInitialized while it is false.
        /// </summary>
        private bool mIsInitialized;
        /// <summary>
        /// Static, so one engine and one Documents collection serve every instance; any instance's
        /// Init replaces it for all of them.
        /// </summary>
        private static PdfXpress _pdfXpress = null;
        #endregion

        #region Constructors...        
        /// <summary>
        /// Convert a PDF to Tif class 
        /// standard Constructor
        /// </summary>        
        public ClsConvertPDFToTIF()
        {
            // _ContinueOnConvertError keeps its default false here, so conversion errors are
            // rethrown rather than swallowed.
            _LastErrorMessage = "";
            _FoundConvertError = false;
        }

        /// <summary>
        /// Convert a PDF to Tif class 
        /// Constructor, defines the behaviour on convert errors
        /// </summary> 
        /// <param name="stopOnConvertError">if true continue checks on convertErrors</param>       
        public ClsConvertPDFToTIF(bool stopOnConvertError)
        {
            // The argument is stored as _ContinueOnConvertError: true makes load and render
            // failures return null with the error recorded, and false rethrows them.
            _ContinueOnConvertError = stopOnConvertError;
            _LastErrorMessage = "";
        }
        #endregion

        #region Properties        
        /// <summary>
        /// Set to true only where a caught load or render error is swallowed; Execute clears it
        /// after its input checks pass.
        /// </summary>
        private bool _FoundConvertError;
        public bool FoundConvertError
        {
            get { return _FoundConvertError; }
        }

        private bool _ContinueOnConvertError;

        /// <summary>
        /// Holds the swallowed error's message; PdfXpress errors get " (errorcode N)" appended, so
        /// a message-less library error reads just that suffix.
        /// </summary>
        private string _LastErrorMessage;
        public string LastErrorMessage
        {
            get { return _LastErrorMessage; }
            set { _LastErrorMessage = value; }
        }

        /// <summary>
        /// Optional; when null, caught conversion errors are not logged.
        /// </summary>
        private Evreria.Logging.ClsLogManager2 _LogManager;
        public Evreria.Logging.ClsLogManager2 LogManager
        {
            get { return _LogManager; }
            set { _LogManager = value; }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// converts a pdf file to tif files with given documentname.
        /// </summary>
        /// <param name="pPDFFileName">PDF Filename to convert</param>
        /// <returns>string array with generated Tif Filenames</returns>        
        public string[] Execute(string pPDFFileName, string pWorkingPath, string pMediumName, string pDocumentName, int pDPI)
        {            
            //lokale Variable
            string aktModulFunction = "Start";

            // aktModulFunction names the current step, so each wrapped exception reports where the
            // failure occurred.
            try
            {
                if (!mIsInitialized) throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NotInitialized"), aktModulFunction);

                if (string.IsNullOrEmpty(pPDFFileName)) throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference",  "pPDFFileName"),aktModulFunction);
                if (!File.Exists(pPDFFileName)) throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("PDFNotExists", pPDFFileName), aktModulFunction);
                // Only 200 to 300 DPI inclusive passes; 199 or 301 is rejected before any file
                // work.
                if (pDPI > 300 || pDPI < 200) throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("InvalidDPI", pDPI), aktModulFunction);

                // CreateFiles joins path and file name by plain concatenation, so "C:\work" must
                // become "C:\work\" here, or the output would be written as "C:\workscan_0.TIF"
                // one directory up.
                string strWorkingPath = pWorkingPath;
                if (!strWorkingPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    strWorkingPath += Path.DirectorySeparatorChar;
                }

                // Checked after the separator is added; a null pWorkingPath fails earlier at
                // EndsWith and surfaces through the outer catch as MethodFailed.
                if (!Directory.Exists(strWorkingPath)) throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("WorkingPathNotExists", strWorkingPath), aktModulFunction);

                _FoundConvertError = false;
                _LastErrorMessage = "";
                try
                {                    
                    // Repeats Init's engine setup whenever the shared engine is null.
                    if (_pdfXpress == null)
                    {
                        _pdfXpress = new PdfXpress();
                        // PDFExpress licensing
                        aktModulFunction = "License PDF-Runtime";
                        _pdfXpress.Licensing.UnlockRuntime(0, 0, 0, 0);
                        _pdfXpress.Licensing.LicenseEdition = LicenseChoice.ServerLicense;

                        aktModulFunction = "PDFExpress Initialize";
                        _pdfXpress.Initialize();
                    }
                    //Clear the error flag before every conversion
                    _FoundConvertError = false;
                    _LastErrorMessage = "";
                    
                    // PDFExpress - load your PDF file
                    aktModulFunction = "PDFXpress clear documents";
                    // Clears the shared collection so the new document is the only one and index 0
                    // refers to it.
                    _pdfXpress.Documents.Clear();

                    OpenOptions oo = new OpenOptions();
                    aktModulFunction = "Set oo.Filename";
                    oo.Filename = pPDFFileName;
                    oo.Password = "";
                    // Opens with an empty password and asks PdfXpress to repair damaged files
                    // while loading.
                    oo.Repair = true;
                    // Only used after a successful Add; every failed load returns or throws before
                    // it is read.
                    int intDocIndex = 0;
                    try
                    {
                        aktModulFunction = "Load PDF";
                        Document doc = new Document(_pdfXpress, oo);
                        aktModulFunction = "Add PDF";
                        intDocIndex = _pdfXpress.Documents.Add(doc);
                    }
                    catch (PdfXpressLibraryException pe)
                    {
                        // PdfXpressLibraryException is caught ahead of the general handler so its
                        // ErrorCode can be added to the stored message.
                        if (_LogManager != null)
                        {
                            _LogManager.Log(new ClsException(pe,aktModulFunction), ClsLogging.enEntryTyp.Err);
                        }
                        // Swallow path: the caller gets null and must read FoundConvertError and
                        // LastErrorMessage to learn why.
                        if (_ContinueOnConvertError)
                        {
                            _FoundConvertError = true;
                            _LastErrorMessage = "";
                            if (!string.IsNullOrEmpty(pe.Message)) _LastErrorMessage = pe.Message;
                            _LastErrorMessage += " (errorcode" + pe.ErrorCode + ")";
                            return null;
                        }
                        else
                        {
                            // Rethrown errors reach the catch blocks below, which wrap them with
                            // the PDF, medium and document names.
                            throw pe;
                        }
                    }
                    catch (Exception e)
                    {
                        if (_LogManager != null)
                        {
                            _LogManager.Log(new ClsException(e, aktModulFunction), ClsLogging.enEntryTyp.Err);
                        }
                        if (_ContinueOnConvertError)
                        {
                            _FoundConvertError = true;
                            _LastErrorMessage = "";
                            if (!string.IsNullOrEmpty(e.Message)) _LastErrorMessage = e.Message;                            
                            return null;
                        }
                        else
                        {
                            throw e;
                        }
                    }                   
            
                    // Stays null when no document is in the collection.
                    string[] strTIFFiles = null;

                    if (_pdfXpress.Documents.Count > 0)
                    {
                        // The TIFF files are written to the working path.
                        string tmpy = strWorkingPath;                                                
                        aktModulFunction = "CreateFiles";
                        strTIFFiles = CreateFiles(tmpy , pPDFFileName, intDocIndex, pDPI);                                                
                    }

                    aktModulFunction = "PDFXpress clear documents after work";
                    // Disposes every loaded document and empties the collection so the PDF is
                    // released before returning; if an earlier step throws, this is skipped and
                    // the next Execute's Clear removes the leftovers.
                    foreach (Accusoft.PdfXpressSdk.Document lDocument in _pdfXpress.Documents)
                        lDocument.Dispose();
                    _pdfXpress.Documents.Clear();
                                                
                    // Forces a collection and waits for finalizers so bitmaps and library objects
                    // from rendering are released before returning.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                                        
                    // Null when no document was loaded or when CreateFiles swallowed an error;
                    // otherwise one file name per page, without the directory.
                    return strTIFFiles;

                }
                catch (ClsException cex)
                {
                    // Adds the ConvertPDFToTIFFailed context here; the outer catch then wraps it
                    // again with MethodFailed, so callers see two layers.
                    ClsException cex2 = cex;
                    throw new ClsException(cex2,
                                               ClsIpsGlobal.Rm.GetMessage("ConvertPDFToTIFFailed",
                                                                           pPDFFileName,
                                                                           pMediumName,
                                                                           pDocumentName),
                                               aktModulFunction);
                }
                catch (System.Exception ex)
                {
                    System.Exception ex2 = ex;
                    throw new ClsException(ex2,
                                           ClsIpsGlobal.Rm.GetMessage("ConvertPDFToTIFFailed",
                                                                       pPDFFileName,
                                                                       pMediumName,
                                                                       pDocumentName),
                                           aktModulFunction);
                }
            }
            catch (ClsExplicitException cExpEx)
            {
                // Input-validation failures land here and are wrapped once, without the
                // MethodFailed message.
                throw new ClsException(cExpEx);
            }
            catch (ClsException cex)
            {
                ClsException cex2 = cex;
                throw new ClsException(cex2,
                                           ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsConvertPDFToTIF.Execute"),
                                           aktModulFunction);
            }
            catch (System.Exception ex)
            {
                System.Exception ex2 = ex;
                throw new ClsException(ex2,
                                       ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsConvertPDFToTIF.Execute"),
                                       aktModulFunction);
            }
        }

        /// <summary>
        /// gets the single pdf pages and generates tif's for every page
        /// </summary>
        /// <param name="pSavePath"></param>
        /// <returns></returns>
        private string[] CreateFiles(string pSavePath, string pPDFFile, int pIndex, int pDPI)
        {
            // Renders each page of the document at pIndex and saves it as a TIFF under pSavePath,
            // returning the file names in page order, or null when an error is swallowed.
            string aktModulFunction = "Start";
            ImagXpress imgX = null;
            try
            {
                // Repeats Execute's file checks, since the name is also used to build the output
                // file names.
                if (string.IsNullOrEmpty(pPDFFile)) throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pPDFFile"), aktModulFunction);
                if (!File.Exists(pPDFFile)) throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("PDFNotExists", pPDFFile), aktModulFunction);


                // One slot per page, so slot i holds the file for zero-based page i.
                string[] strFilenames = new string[_pdfXpress.Documents[pIndex].PageCount];               
                aktModulFunction = "License";
                // A fresh ImagXpress instance per call; the finally block disposes it on every
                // exit path, including the swallowed-error returns.
                imgX = new ImagXpress();
                aktModulFunction = "Unlock";
                imgX.Licensing.UnlockRuntime(0, 0, 0, 0);


                RenderOptions rdrOptions = new RenderOptions();

                // Create only a System Drawing based image when the IX dll is missing.
                // The IX dll automatically ignores this flag.
                rdrOptions.ProduceDibSection = false;

                // DPI
                rdrOptions.ResolutionX = pDPI;
                // Sets both axes to the same DPI, so rendered pixel size is page inches times DPI.
                rdrOptions.ResolutionY = pDPI;

                Accusoft.ImagXpressSdk.SaveOptions svOptions = new Accusoft.ImagXpressSdk.SaveOptions();
                svOptions.Format = ImageXFormat.Tiff;
                // Output is TIFF with CCITT Group 4 compression.
                svOptions.Tiff.Compression = Compression.Group4;
                try
                {                    
                    for (int i = 0; i < _pdfXpress.Documents[pIndex].PageCount; i++)
                    {
                        aktModulFunction = "FromBitmap";
                        // Renders page i as a System.Drawing bitmap; it is disposed once
                        // ImageX.FromBitmap has produced the ImagXpress image.
                        Bitmap tmpBM = _pdfXpress.Documents[pIndex].RenderPageToBitmap(i, rdrOptions);
                        aktModulFunction = "FromBitmap";
                        ImageX img = ImageX.FromBitmap(imgX, tmpBM);
                        tmpBM.Dispose();

                        // Rejects pages wider than 10000 or taller than 14200 pixels: an A4 page
                        // at 300 DPI is about 2480 by 3508 and passes, while a 40-inch-wide page
                        // at 300 DPI is 12000 pixels and fails. The exception is caught by the
                        // general handler below, so with _ContinueOnConvertError set it too is
                        // swallowed.
                        if (img.ImageXData.Width > 10000 || img.ImageXData.Height > 14200)
                        {
                            // Size is read before Dispose because the message reports the
                            // one-based page number i + 1 with width and height.
                            int imgHeight = img.ImageXData.Height;
                            int imgWidth = img.ImageXData.Width;
                            img.Dispose();
                            throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("InvalidImageSize", i + 1, imgWidth, imgHeight), aktModulFunction);
                        }

                        string fileName = "";
                        try
                        {
                            // Base name plus zero-based index: "scan.pdf" page 0 becomes
                            // "scan_0.TIF".
                            fileName = System.IO.Path.GetFileNameWithoutExtension(pPDFFile) + "_" + i.ToString() + ".TIF";
                        }
                        catch (Exception ex) //happens if there are illegal characters in filename
                        {
                            aktModulFunction = "RemoveIllegalFileChars";
                            // The fallback passes the whole path, not only the name, to
                            // ClsPathTools.RemoveIllegalFileChars.
                            fileName = ClsPathTools.RemoveIllegalFileChars(pPDFFile) + "_" + i.ToString() + ".TIF";
                        }


                        // Deletes an existing file of the same name so output from an earlier run
                        // of the same PDF is replaced.
                        if (System.IO.File.Exists(pSavePath + fileName))
                        {
                            aktModulFunction = "Delete";
                            System.IO.File.Delete(pSavePath + fileName);
                        }
                        aktModulFunction = "Save";
                        img.Save(pSavePath + fileName, svOptions);
                        // Stores only the file name; callers must join it with the working path.
                        strFilenames[i] = fileName;
                        aktModulFunction = "Dispose";
                        img.Dispose();
                    }
                }
                catch (OutOfMemoryException pe)
                {
                    // Caught ahead of the general handler so out-of-memory is never swallowed,
                    // even when continuing on errors; the outer catch wraps it with MethodFailed.
                    throw pe;
                }
                catch (PdfXpressLibraryException pe)
                {
                    if (_LogManager != null)
                    {
                        _LogManager.Log(new ClsException(pe, aktModulFunction), ClsLogging.enEntryTyp.Err);
                    }
                    // Returning null discards the names collected so far, though pages saved
                    // before the failure remain on disk.
                    if (_ContinueOnConvertError)
                    {
                        _FoundConvertError = true;
                        _LastErrorMessage = "";
                        if (!string.IsNullOrEmpty(pe.Message)) _LastErrorMessage = pe.Message;
                        _LastErrorMessage += " (errorcode" + pe.ErrorCode + ")";
                        return null;
                    }
                    else
                    {
                        throw pe;
                    }
                }
                catch (Exception e)
                {
                    if (_LogManager != null)
                    {
                        _LogManager.Log(new ClsException(e, aktModulFunction), ClsLogging.enEntryTyp.Err);
                    }
                    // Same swallow rule as the PdfXpress case, but without an error code in the
                    // message.
                    if (_ContinueOnConvertError)
                    {
                        _FoundConvertError = true;
                        _LastErrorMessage = "";
                        if (!string.IsNullOrEmpty(e.Message)) _LastErrorMessage = e.Message;                        
                        return null;
                    }
                    else
                    {
                        throw e;
                    }
                }

                return strFilenames;

            }
            catch (ClsExplicitException cExpEx)
            {
                // Reached by the two input checks at the top and by rethrown size-limit errors.
                throw new ClsException(cExpEx);
            }
            catch (ClsException cex)
            {
                ClsException cex2 = cex;
                throw new ClsException(cex2,
                                           ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsConvertPDFToTIF.CreateFiles"),
                                           aktModulFunction);
            }
            catch (System.Exception ex)
            {
                System.Exception ex2 = ex;
                throw new ClsException(ex2,
                                       ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsConvertPDFToTIF.CreateFiles"),
                                       aktModulFunction);
            }
            finally
            {
                // Runs on every exit, so the ImagXpress instance is released whether pages were
                // saved, an error was swallowed, or an exception propagates.
                if (imgX != null) imgX.Dispose();
                imgX = null;
            }

        }

        /// <summary>
        /// disposes resources
        /// </summary>
        public void Dispose()
        {
            //lokale Variable
            string aktModulFunction = "Start";

            try
            {
                
                aktModulFunction = "dispose PdfXpress";
                                
            }
            catch (Exception ex)
            {
              throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("DisposeFailed"), aktModulFunction);
            }
        }

        /// <summary>
        /// initializes IPS Componentes 
        /// (needed to convert PDF to Tif file)
        /// </summary>        
        public void Init()
        {
            //lokale Variable
            string aktModulFunction = "Init";

            try
            {
                aktModulFunction = "PdfXpress Licensing";
                // Creates a new engine on every call and stores it in the static field, replacing
                // the one used by every other instance.
                _pdfXpress = new PdfXpress();
                // PDFExpress licensing
                _pdfXpress.Licensing.UnlockRuntime(0, 0, 0, 0);
                // Selects the server license edition before Initialize is called.
                _pdfXpress.Licensing.LicenseEdition = LicenseChoice.ServerLicense;

                aktModulFunction = "PdfXpress.Initialize";
                // mIsInitialized becomes true only after Initialize returns, so a failed Init
                // leaves Execute refusing to run.
                _pdfXpress.Initialize();
                                
                // set success: all Components initialized successfully
                mIsInitialized = true;
            }
            catch (ClsExplicitException cExpEx)
            {
                throw new ClsException(cExpEx);
            }
            catch (ClsException cex)
            {
                // Wraps failures with the InitFailed message and the step that was running.
                throw new ClsException(cex,
                                            ClsIpsGlobal.Rm.GetMessage("InitFailed"),
                                            aktModulFunction);
            }
            catch (Exception ex)
            {
                throw new ClsException(ex,
                                            ClsIpsGlobal.Rm.GetMessage("InitFailed"),
                                            aktModulFunction);
            }
        }
       #endregion
    }
}
