/*
 * Converts a PDF into one JPEG per page using the PdfXpress and ImagXpress libraries. Init must
 * run first to create and unlock the PdfXpress instance. Execute then checks the inputs, loads the
 * PDF into that instance's Documents collection and passes the document index to CreateFiles,
 * which renders, reduces and saves each page and returns the file names. The Documents collection
 * and the error flags are instance state, so one object runs one conversion at a time, and after
 * Dispose Init is needed again. A failure is either rethrown wrapped in ClsException or, when
 * continue-on-error is set, recorded in FoundConvertError and LastErrorMessage, and the call
 * returns null.
 */
using System;
using System.Drawing;


using Evreria.Logging;
using Evreria.Messages;
using Evreria.Resources;
using Evreria.Exceptions;

using Accusoft.PdfXpressSdk;
using Accusoft.ImagXpressSdk;

namespace Evreria.IPSLib
{
    /// <summary>
    /// Keeps one PdfXpress instance across calls, while CreateFiles creates and disposes its own
    /// ImagXpress instance on every run.
    /// </summary>
    public class ClsConvertPDFToJPEG
    {
        // ImagXpress runtime unlock codes
        private const int cIX_UNLOCK_1 = 0;
        private const int cIX_UNLOCK_2 = 0;
        private const int cIX_UNLOCK_3 = 0;
        private const int cIX_UNLOCK_4 = 0;

        // PdfXpress runtime unlock codes
        private const int cPDFX_UNLOCK_1 = 0;
        private const int cPDFX_UNLOCK_2 = 0;
        private const int cPDFX_UNLOCK_3 = 0;
        private const int cPDFX_UNLOCK_4 = 0;

        /// <summary>
        /// Created by Init and released by Dispose. Execute and CreateFiles both work through its
        /// Documents collection, so neither may run before Init.
        /// </summary>
        private Accusoft.PdfXpressSdk.PdfXpress mPdfXpress = null;
        /// <summary>
        /// Set to true only at the end of a successful Init and cleared by Dispose. Execute refuses
        /// to run while it is false.
        /// </summary>
        private bool mIsInitialized;


        private bool _FoundConvertError;
        /// <summary>
        /// When true, a failure while loading or rendering is logged and becomes a null result plus
        /// FoundConvertError and LastErrorMessage, instead of an exception.
        /// </summary>
        private bool _ContinueOnConvertError;
        private string _LastErrorMessage;


        /// <summary>
        /// True after an Execute call that swallowed a failure under continue-on-error. It is reset
        /// by the next Execute that gets past input validation, so it describes only the most
        /// recent conversion.
        /// </summary>
        public bool FoundConvertError
        {
            get { return _FoundConvertError; }
        }

        /// <summary>
        /// Holds the library message of the last swallowed failure, or an empty string. PdfXpress
        /// failures also carry their error code.
        /// </summary>
        public string LastErrorMessage
        {
            get { return _LastErrorMessage; }
            set { _LastErrorMessage = value; }
        }

        /// <summary>
        /// Continue-on-error is off, so every conversion failure reaches the caller as an
        /// exception.
        /// </summary>
        public ClsConvertPDFToJPEG()
        {
            _ContinueOnConvertError = false;
            _LastErrorMessage = "";
        }

        /// <summary>
        /// The argument is stored as the continue-on-error flag. True makes conversion failures
        /// return null and set FoundConvertError instead of throwing.
        /// </summary>
        public ClsConvertPDFToJPEG(bool stopOnConvertError)
        {
            _ContinueOnConvertError = stopOnConvertError;
            _LastErrorMessage = "";
        }

        /// <summary>
        /// Returns the saved JPEG paths indexed by page, with element 0 for page 1. It returns null
        /// when the collection is empty after loading or when a failure was swallowed under
        /// continue-on-error. A validation failure raises ClsExplicitException, which the outer
        /// catch wraps in ClsException. A failure after loading is wrapped twice: first with
        /// ConvertPDFToTIFFailed, then with MethodFailed. Both layers carry cFUNCTION_NAME, the
        /// step that was running.
        /// </summary>
        public string[] Execute(string pPDFFileName, string pWorkingPath, string pMediumName, string pDocumentName, int chrominance, int luminance, int Dpi, ClsConvertTools.BitPerPixel Bpp, ClsLogManager2 logmanager)
        {
            string cFUNCTION_NAME = "Start";

            //'''''''''''''''''''''''''''''''''''''''''''''''''''''
            //Func: Execute
            //'''''''''''''''''''''''''''''''''''''''''''''''''''''


            string lWorkingPath;

            try
            {
                // Rejects calls made before Init or after Dispose, when mPdfXpress would be null.
                if (!(mIsInitialized)) throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NotInitialized"), cFUNCTION_NAME);

                if (string.IsNullOrEmpty(pPDFFileName))
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pPDFFileName"), cFUNCTION_NAME);

                //check source
                if (!(System.IO.File.Exists(pPDFFileName)))
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("PDFNotExists", pPDFFileName), cFUNCTION_NAME);

                //check target
                lWorkingPath = pWorkingPath;
                // Normalises the path so that "C:\work" and "C:\work\" are checked the same way.
                if (!lWorkingPath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                {
                    lWorkingPath = lWorkingPath + System.IO.Path.DirectorySeparatorChar;
                }

                if (!System.IO.Directory.Exists(lWorkingPath))
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("WorkingPathNotExists", lWorkingPath), cFUNCTION_NAME);

                try
                {
                    // Cleared here so each call reports only its own failure. A validation failure
                    // above throws before this reset and leaves the previous values in place.
                    _FoundConvertError = false;
                    _LastErrorMessage = "";


                    cFUNCTION_NAME = "PDFXpress clear documents";
                    // Removes any documents left in the shared collection, so the new PDF is the
                    // only document when CreateFiles reads it by index.
                    mPdfXpress.Documents.Clear();


                    Accusoft.PdfXpressSdk.OpenOptions oo;
                    oo = new Accusoft.PdfXpressSdk.OpenOptions();


                    // input pdf file
                    cFUNCTION_NAME = "Set oo.Filename";
                    oo.Filename = pPDFFileName;
                    oo.Password = "";
                    // Repair lets PdfXpress attempt to open a damaged file; no password is
                    // supplied.
                    oo.Repair = true;

                    // add pdf as document 
                    Int32 lDocIndex = 0;
                    try
                    {
                        cFUNCTION_NAME = "Load PDF";
                        var _with1 = mPdfXpress;
                        Accusoft.PdfXpressSdk.Document PdfDoc = new Accusoft.PdfXpressSdk.Document(_with1, oo);
                        // The index returned by Add is what CreateFiles uses to read the page
                        // count and render the pages.
                        lDocIndex = _with1.Documents.Add(PdfDoc);
                    }
                    catch (Accusoft.PdfXpressSdk.PdfXpressLibraryException ex)
                    {
                        if (logmanager != null)
                        {
                            logmanager.Log(new ClsException(ex, cFUNCTION_NAME), ClsLogging.enEntryTyp.Error, 0);
                        }
                        // Under continue-on-error a load failure ends the call with null. The
                        // finally block below still disposes whatever was loaded.
                        if (_ContinueOnConvertError)
                        {
                            _FoundConvertError = true;
                            _LastErrorMessage = "";

                            if (!String.IsNullOrEmpty(ex.Message))
                                _LastErrorMessage = ex.Message;

                            // Example: Message "File is corrupt" with ErrorCode 7 gives "File is
                            // corrupt (errorcode7)", with no space before the number. An empty
                            // message gives " (errorcode7)".
                            _LastErrorMessage = this._LastErrorMessage + " (errorcode" + ex.ErrorCode + ")";
                            return null;
                        }
                        else
                        {
                            // A rethrown error reaches the catch blocks below and is wrapped with
                            // ConvertPDFToTIFFailed.
                            throw ex;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (logmanager != null)
                        {
                            logmanager.Log(new ClsException(ex, cFUNCTION_NAME), ClsLogging.enEntryTyp.Error, 0);
                        }
                        if (_ContinueOnConvertError)
                        {
                            _FoundConvertError = true;
                            _LastErrorMessage = "";

                            if (!String.IsNullOrEmpty(ex.Message))
                                _LastErrorMessage = ex.Message;

                            // Unlike the PdfXpress branch, no error code is appended here.
                            return null;
                        }
                        else
                        {
                            throw ex;
                        }
                    }


                    // Create Images
                    string[] tifFiles = null;
                    // After a successful Add the count is at least one. If it is zero, tifFiles
                    // stays null and null is returned.
                    if (mPdfXpress.Documents.Count > 0)
                    {
                        cFUNCTION_NAME = "GetFileNameWithoutExtension";
                        string lMediumNameBase = "";
                        try
                        {
                            // Example: "Scan01.tif" becomes "Scan01", and any folder part is
                            // dropped too. A null pMediumName gives null, which CreateFiles then
                            // rejects as a null reference. If this call throws on characters the
                            // path APIs reject, the fallback strips them instead.
                            lMediumNameBase = System.IO.Path.GetFileNameWithoutExtension(pMediumName);
                        }
                        catch (Exception)
                        {
                            cFUNCTION_NAME = "RemoveIllegalFileChars";
                            lMediumNameBase = ClsPathTools.RemoveIllegalFileChars(pMediumName);
                        }

                        if (logmanager != null)
                        {
                            ClsMessage Message = new ClsMessage(ClsIpsGlobal.Rm.GetMessage("StartCreateFiles", (object)pDocumentName, (object)lMediumNameBase), cFUNCTION_NAME);
                            logmanager.Log(Message, ClsLogging.enEntryTyp.Start, 0);
                        }

                        //Conversion!
                        cFUNCTION_NAME = "CreateFiles";
                        // tifFiles is null when CreateFiles swallowed a failure under
                        // continue-on-error.
                        tifFiles = CreateFiles(pPDFFileName, lMediumNameBase, lDocIndex, chrominance, luminance, Dpi, Bpp, logmanager);
                    }

                    // Returning from inside the try still runs the finally block first, so the
                    // documents are disposed whether the call succeeds, returns null or throws.
                    return tifFiles;
                }
                catch (ClsException ex)
                {
                    // Both branches add the same context message. The outer catches then wrap it
                    // once more with MethodFailed.
                    throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("ConvertPDFToTIFFailed",
                                                      pPDFFileName, pMediumName, pDocumentName), cFUNCTION_NAME);
                }
                catch (Exception ex)
                {
                    throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("ConvertPDFToTIFFailed",
                                                      pPDFFileName, pMediumName, pDocumentName), cFUNCTION_NAME);
                }
                finally
                {
                    // The loaded documents are disposed and the collection cleared on every exit
                    // path so that loaded PDF pages do not stay held between calls; the
                    // collection itself serves the next call.
                    foreach (Accusoft.PdfXpressSdk.Document lDocument in mPdfXpress.Documents)
                        lDocument.Dispose();
                    mPdfXpress.Documents.Clear();

                    // Forces a full collection and waits for pending finalizers, so objects
                    // released during the conversion are finalized before Execute returns.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }
            catch (ClsExplicitException ex)
            {
                // A validation failure becomes a ClsException built directly from the explicit
                // exception, without the MethodFailed message.
                throw new ClsException(ex);
            }
            catch (ClsException ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsConvertPDFToJPEG.Execute"), cFUNCTION_NAME);
            }
            catch (Exception ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsConvertPDFToJPEG.Execute"), cFUNCTION_NAME);
            }

        }


        /// <summary>
        /// Renders every page of document pIndex at Dpi and saves each page as pMediumName_N.JPG,
        /// numbered from 1, in the PDF's folder. pMediumName comes without its extension.
        /// </summary>
        private string[] CreateFiles(string pPDFFile, string pMediumName, int pIndex, int chrominance,
                                     int luminance, Int32 Dpi, ClsConvertTools.BitPerPixel Bpp, ClsLogManager2 logmanager)
        {
            string cFUNCTION_NAME = "Start";

            // Each call creates its own ImagXpress instance. It and the last Processor are
            // disposed in the outer finally, even on failure.
            Accusoft.ImagXpressSdk.ImagXpress lImagXpress = null;
            Accusoft.ImagXpressSdk.Processor Processor = null;

            try
            {
                try
                {
                    if (string.IsNullOrEmpty(pPDFFile))
                        throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pPDFFile"), cFUNCTION_NAME);
                    if (string.IsNullOrEmpty(pMediumName))
                        throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pMediumName"), cFUNCTION_NAME);
                    if (!(System.IO.File.Exists(pPDFFile)))
                        throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("PDFNotExists", pPDFFile), cFUNCTION_NAME);

                    // One slot per page, filled in page order as each JPEG is saved. On failure
                    // the array is discarded, but JPEGs already written stay on disk.
                    string[] tifFiles = new string[mPdfXpress.Documents[pIndex].PageCount];

                    cFUNCTION_NAME = "License";

                    //rasterize PDF
                    lImagXpress = new ImagXpress();
                    cFUNCTION_NAME = "Unlock";
                    // Unlocked right after creation, before any image is made from it.
                    lImagXpress.Licensing.UnlockRuntime(cIX_UNLOCK_1, cIX_UNLOCK_2, cIX_UNLOCK_3, cIX_UNLOCK_4);

                    Accusoft.PdfXpressSdk.RenderOptions renderOptions = new Accusoft.PdfXpressSdk.RenderOptions();
                    renderOptions.ProduceDibSection = false;
                    renderOptions.ResolutionX = Dpi;
                    renderOptions.ResolutionY = Dpi;

                    // Only Bpp2 asks PdfXpress for a bitonal render, which the Binarize step below
                    // then processes. Every other depth is rendered without that reduction and
                    // converted afterwards.
                    if (Bpp == ClsConvertTools.BitPerPixel.Bpp2)
                        renderOptions.ReduceToBitonal = true;
                    else
                        renderOptions.ReduceToBitonal = false;


                    Accusoft.ImagXpressSdk.SaveOptions Options;
                    Options = new Accusoft.ImagXpressSdk.SaveOptions();
                    Options.Format = Accusoft.ImagXpressSdk.ImageXFormat.Jpeg;
                    // Chrominance and luminance come straight from the caller and are not
                    // range-checked here.
                    Options.Jpeg.Chrominance = chrominance;
                    Options.Jpeg.Luminance = luminance;

                    Processor = null;


                    try
                    {
                        // PageCount is read from the document on every pass. Pages are zero-based
                        // here and one-based in file names and messages.
                        for (int pPage = 0; pPage < mPdfXpress.Documents[pIndex].PageCount; pPage++)
                        {
                            cFUNCTION_NAME = "RenderPageToBitmap " + pPage;
                            Bitmap lBitmap = (Bitmap)mPdfXpress.Documents[pIndex].RenderPageToBitmap(pPage, renderOptions);
                            cFUNCTION_NAME = "FromBitmap2 " + pPage;
                            Accusoft.ImagXpressSdk.ImageX inImage = Accusoft.ImagXpressSdk.ImageX.FromBitmap(lImagXpress, lBitmap);
                            // The Bitmap is disposed as soon as ImageX.FromBitmap has returned, so
                            // only inImage is kept for the page.
                            lBitmap.Dispose();

                            // A new Processor is made for each page; the previous page's one is
                            // disposed here and the last one in finally.
                            if (Processor != null)
                                Processor.Dispose();
                            Processor = new Accusoft.ImagXpressSdk.Processor(lImagXpress, inImage);
                            //check image size
                            if ((inImage.ImageXData.Width > 10000) || (inImage.ImageXData.Height > 14200))
                            {
                                int height = inImage.ImageXData.Height;
                                int width = inImage.ImageXData.Width;
                                inImage.Dispose();

                                // Example: a page rendered 10200 pixels wide, or 14300 high, fails
                                // and reports page number pPage + 1. This ClsExplicitException
                                // lands in the catch (Exception) below, so under continue-on-error
                                // it also yields null instead of an exception.
                                throw new ClsExplicitException
                                       (ClsIpsGlobal.Rm.GetMessage("InvalidImageSize",
                                       (pPage + 1), width, height), cFUNCTION_NAME);
                            }


                            // A Bpp value other than the three handled cases leaves the image at
                            // the depth it was rendered at.
                            switch (Bpp)
                            {
                                case ClsConvertTools.BitPerPixel.Bpp2:
                                    {
                                        try
                                        {
                                            cFUNCTION_NAME = "Binarize";
                                            // The fixed arguments select quick-text binarization
                                            // without blur. If that throws, only a warning is
                                            // logged, and the page is still reduced to one bit
                                            // below using error-diffusion dithering.
                                            Processor.Binarize(BinarizeMode.QuickText, 140, 140, 0, 1, 0, 100, BinarizeBlur.NoBlur);
                                        }
                                        catch (System.Exception ex)
                                        {
                                            ClsException clsEx = new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("AutoBinarizeMemoryFailed"), cFUNCTION_NAME);
                                            if (logmanager != null)
                                                logmanager.Log(clsEx, ClsLogging.enEntryTyp.Warning, 0);
                                            cFUNCTION_NAME = "ColorDepth 1";
                                            Processor.ColorDepth(1, PaletteType.OptimizedPalette, DitherType.JarvisDitherErrorDiffusion);
                                        }
                                        break;
                                    }
                                case ClsConvertTools.BitPerPixel.Bpp8:
                                    cFUNCTION_NAME = "ColorDepth 8";
                                    // Both colour depths use an optimized palette with Jarvis
                                    // error-diffusion dithering, as the one-bit fallback does.
                                    Processor.ColorDepth(8, PaletteType.OptimizedPalette, DitherType.JarvisDitherErrorDiffusion);
                                    break;
                                case ClsConvertTools.BitPerPixel.Bpp24:
                                    cFUNCTION_NAME = "ColorDepth 24";
                                    Processor.ColorDepth(24, PaletteType.OptimizedPalette, DitherType.JarvisDitherErrorDiffusion);
                                    break;
                            }

                            cFUNCTION_NAME = "Create save file name";
                            string lMediumRealName = "";
                            try
                            {
                                // Example: pPDFFile "C:\in\doc.pdf", pMediumName "scan" and pPage
                                // 0 give "C:\in\scan_1.JPG". The separator is a literal backslash,
                                // not DirectorySeparatorChar.
                                lMediumRealName = string.Concat(System.IO.Path.GetDirectoryName(pPDFFile),
                                                                "\\", pMediumName, "_", (pPage + 1).ToString(), ".JPG");
                            }
                            catch(Exception)
                            {
                                cFUNCTION_NAME = "RemoveIllegalFileChars";
                                // Retries after stripping rejected characters from both the PDF
                                // path and the medium name.
                                lMediumRealName = string.Concat(System.IO.Path.GetDirectoryName(ClsPathTools.RemoveIllegalFileChars(pPDFFile)),
                                                                "\\", ClsPathTools.RemoveIllegalFileChars(pMediumName), "_", (pPage + 1).ToString(), ".JPG");
                            }

                            if (logmanager != null)
                            {
                                ClsMessage Message = new ClsMessage(ClsIpsGlobal.Rm.GetMessage("SaveFile", lMediumRealName), cFUNCTION_NAME);
                                logmanager.Log(Message, ClsLogging.enEntryTyp.Start, 0);
                            }


                            // A file of the same name, for example from an earlier run, is deleted
                            // so that Save writes a fresh one.
                            if (System.IO.File.Exists(lMediumRealName))
                            {
                                cFUNCTION_NAME = "Delete";
                                System.IO.File.Delete(lMediumRealName);
                            }

                            cFUNCTION_NAME = "Save";
                            // Saves the image the Processor worked on, using the JPEG options set
                            // before the loop, then records its path under the page index.
                            Processor.Image.Save(lMediumRealName, Options);
                            tifFiles[pPage] = lMediumRealName;

                            cFUNCTION_NAME = "Dispose";
                            inImage.Dispose();
                        }
                    }
                    catch (System.OutOfMemoryException ex)
                    {
                        // Out-of-memory is neither logged nor swallowed under continue-on-error.
                        // It goes straight to the outer catch and is wrapped with MethodFailed.
                        throw ex;
                    }
                    catch (Accusoft.PdfXpressSdk.PdfXpressLibraryException ex)
                    {
                        if (logmanager != null)
                        {
                            logmanager.Log(new ClsException(ex, cFUNCTION_NAME), ClsLogging.enEntryTyp.Error, 0);
                        }
                        // Same handling as in Execute: log at Error level with the step name, then
                        // either return null with FoundConvertError set, or rethrow.
                        if (_ContinueOnConvertError)
                        {
                            _FoundConvertError = true;
                            _LastErrorMessage = "";

                            if (!String.IsNullOrEmpty(ex.Message))
                                _LastErrorMessage = ex.Message;

                            _LastErrorMessage = this._LastErrorMessage + " (errorcode" + ex.ErrorCode + ")";
                            return null;
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (logmanager != null)
                        {
                            logmanager.Log(new ClsException(ex, cFUNCTION_NAME), ClsLogging.enEntryTyp.Error, 0);
                        }
                        if (_ContinueOnConvertError)
                        {
                            _FoundConvertError = true;
                            _LastErrorMessage = "";

                            if (!String.IsNullOrEmpty(ex.Message))
                                _LastErrorMessage = ex.Message;

                            // For failures other than PdfXpress ones, LastErrorMessage holds only
                            // the message, with no error code.
                            return null;
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                    


                    // Reached only when every page was saved, so each element holds that page's
                    // JPEG path.
                    return tifFiles;
                }
                catch (ClsExplicitException ex)
                {
                    // A ClsExplicitException from validation or the image-size check, when not
                    // swallowed, is wrapped without the MethodFailed message.
                    throw new ClsException(ex);
                }
                catch (ClsException ex)
                {
                    throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsConvertPDFToJPEG.CreateFiles"), cFUNCTION_NAME);
                }
                catch (Exception ex)
                {
                    throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsConvertPDFToJPEG.CreateFiles"), cFUNCTION_NAME);
                }
            }
            finally
            {
                try
                {
                    // Errors during disposal are swallowed so they cannot replace the exception or
                    // result already on its way out.
                    if (Processor != null)
                        Processor.Dispose();
                    Processor = null;
                    if (lImagXpress != null)
                        lImagXpress.Dispose();
                    lImagXpress = null;
                }
                catch { }
            }

        }


        /// <summary>
        /// Releases the PdfXpress instance and marks the object uninitialized, so Execute throws
        /// NotInitialized until Init is called again.
        /// </summary>
        public void Dispose()
        {
            string cFUNCTION_NAME = "Start";

            try
            {
                cFUNCTION_NAME = "dispose PdfXpress";
                if (mPdfXpress != null) mPdfXpress.Dispose();
                mPdfXpress = null;
                mIsInitialized = false;
            }
            catch (Exception ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("DisposeFailed"), cFUNCTION_NAME);
            }
        }


        /// <summary>
        /// Must run before Execute. It creates the PdfXpress instance, unlocks its runtime, selects
        /// the conversion license edition and initializes it. mIsInitialized is set only if all of
        /// these succeed, so after a failed Init, Execute still refuses to run.
        /// </summary>
        public void Init()
        {
            string cFUNCTION_NAME = "Init";

            //'''''''''''''''''''''''''''''''''''''''''''''''''''''
            //Func : Init
            //'''''''''''''''''''''''''''''''''''''''''''''''''''''

            try
            {

                cFUNCTION_NAME = "PdfXpress Licensing";
                mPdfXpress = new Accusoft.PdfXpressSdk.PdfXpress();
                mPdfXpress.Licensing.UnlockRuntime(cPDFX_UNLOCK_1, cPDFX_UNLOCK_2, cPDFX_UNLOCK_3, cPDFX_UNLOCK_4);
                mPdfXpress.Licensing.LicenseEdition = Accusoft.PdfXpressSdk.LicenseChoice.Conversion;


                cFUNCTION_NAME = "PdfXpress.Initialize";
                mPdfXpress.Initialize();

                mIsInitialized = true;
            }
            catch (ClsExplicitException ex)
            {
                throw new ClsException(ex);
            }
            catch (ClsException ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("InitFailed"), cFUNCTION_NAME);
            }
            catch (Exception ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("InitFailed"), cFUNCTION_NAME);
            }
        }
    }
}
