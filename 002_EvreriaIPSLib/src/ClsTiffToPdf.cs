/*
 * Turns scanned page images into searchable PDF or PDF/A files with the FREngine OCR library. Each
 * construction creates two temporary folders under the shared application-data folder and obtains
 * an engine. Each OCRImg overload fills the page list (and, in the display-image overloads, a
 * parallel display list), recognizes every page and saves its layout as a .lay file. It then calls
 * the exporter with this instance as the page source. During export the exporter calls back into
 * get_ImageDocument and get_Layout, which reopen the page images and layout files by index, so
 * both lists and all .lay files must exist until export ends. CleanUp then removes the layout
 * files and the temporary page files, and Log collects a progress text across runs until ClearLog.
 */
using System;
using System.IO;
using FREngine;
using System.Runtime.InteropServices;
using System.Reflection;
using Evreria.Exceptions;
using System.Drawing;
using System.Drawing.Imaging;

namespace Evreria.IPSLib
{
    /// <summary>
    /// Implements IRecognizedPages so that ExportPagesEx can pull each page's image and layout back
    /// from this instance. Every run stores its page lists and flags in instance fields, so one
    /// instance handles one conversion at a time.
    /// </summary>
    public class ClsTiffToPDF : FREngine.IRecognizedPages
    {
        /// <summary>
        /// 0 - No Pdfa
        /// 1 - ISO 19005-1:2005 (Pdfa1a)
        /// 2 - ISO 19005-1:2005 (Pdfa1b)
        /// </summary>
        public enum enPDFAMode
        {
            /// <summary>
            /// Selects the plain PDF export branch with its own PDFExportParams.
            /// </summary>
            NoPDFa,
            /// <summary>
            /// Selects the PDF/A branch and sets WritePDFA1A on its export params.
            /// </summary>
            Pdfa1a,
            /// <summary>
            /// Also selects the PDF/A branch, but leaves WritePDFA1A at whatever value the new
            /// PDFAExportParams object starts with.
            /// </summary>
            Pdfa1b,
        }


        //Globals
        private IEngine mEngine = null;
        /// <summary>
        /// Paths of the pages recognized in the current run, in page order; the page index the
        /// exporter passes to the callbacks is an index into this list. It also names each page's
        /// layout file, and it is not reset after a run, so Count keeps reporting the last run's
        /// pages.
        /// </summary>
        private StringsCollection mPageFiles = null;
        /// <summary>
        /// Display images parallel to mPageFiles by index, filled only by the overloads that take
        /// display images and set to null by the other two. CleanUp and the callbacks read it with
        /// the same index as mPageFiles.
        /// </summary>
        private StringsCollection mPageJpegFiles = null;
        /// <summary>
        /// Passed by ref to every PrepareImage and PrepareAndOpenImage call and to
        /// AnalyzeAndRecognizePage, so the engine can replace or update it from call to call; the
        /// callbacks reuse whatever value the last run left.
        /// </summary>
        private documentInfo mDocInfo = null;

        /// <summary>
        /// PrepareImage writes the split pages here; CleanUp deletes a page file only when its path
        /// starts with this folder, which keeps caller-supplied images out of the deletion.
        /// </summary>
        private string mDirTmpPages = "";
        /// <summary>
        /// Holds one layout file per page, named after the page file's name without extension plus
        /// ".lay"; written during recognition, read by get_Layout and deleted by CleanUp. Page
        /// files within one run therefore need distinct base names, or their layouts share one
        /// file.
        /// </summary>
        private string mDirTmpLayouts = "";

        /// <summary>
        /// Full log text of all runs since the last ClearLog, lines joined with Environment.NewLine
        /// by Log.
        /// </summary>
        private string mProgressMsg = "";
        /// <summary>
        /// Only the text passed to the most recent Log call, without the line break.
        /// </summary>
        private string mLastProgressMsg = "";

        private Evreria.Logging.ClsLogManager2 _LogManager;
        /// <summary>
        /// When set, get_ImageDocument gives the exporter the display image from mPageJpegFiles
        /// instead of the OCR page, so that list must have been filled by a display-image overload.
        /// </summary>
        private bool mUseJpeg; //If TRUE, the OCR-Engine will use the jpeg document images.
        /// <summary>
        /// Copied into RecognizerParams.FastMode for every page of every run; defaults to true.
        /// </summary>
        private bool mFastMode = true;
        /// <summary>
        /// Set by the two display-image overloads when the OCR path and the display path are equal
        /// (the array overload compares only the first entries). get_Layout then takes the layout
        /// name from the display list.
        /// </summary>
        private bool mOCRImageIsDisplayImage = false;

        /// <summary>
        /// Both constructors reset this to NoPDFa; the export step of every overload branches on
        /// it.
        /// </summary>
        private enPDFAMode _PdfaMode;
        /// <summary>
        /// The field starts false, but both constructors set it to true before the instance is
        /// returned.
        /// </summary>
        private bool mDetectOrientation = false;

        //Dll Function
        static UInt32 GetEngineObject(String devSN, String reserved1, String reserved2, ref IEngine engine)
        { return FREngine.EngineLoader.GetEngineObject(devSN, reserved1, reserved2, ref engine); }


        /// <summary>
        /// Set detecting page Orientation on/off
        /// </summary>
        public bool DetectOrientation
        {
            get
            {
                return mDetectOrientation;
            }
            set
            {
                mDetectOrientation = value;
            }
        }
        /// <summary>
        /// Gets the count of the pages.
        /// </summary>
        public int Count
        {
            // Returns 0 before the first run; afterwards, the number of pages of the last run.
            get
            {
                if (mPageFiles != null)
                {
                    return mPageFiles.Count;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Get or set to use fast mode
        /// </summary>
        public bool FastMode
        {
            get
            {
                return mFastMode;
            }
            set
            {
                mFastMode = value;
            }
        }
        /// <summary>
        /// Gets the progress message (LOG).
        /// </summary>
        public string ProgressMsg
        {
            get
            {
                return mProgressMsg;
            }
        }
        /// <summary>
        /// Gets the last progress message.
        /// </summary>
        public string LastProgressMsg
        {
            get
            {
                return mLastProgressMsg;
            }
        }

        /// <summary>
        /// Gets or sets the UseJpeg property.
        /// </summary>
        public bool UseJpeg
        {
            get
            {
                return mUseJpeg;
            }
            set
            {
                mUseJpeg = value;
            }
        }

        /// <summary>
        /// Gets or sets the PdfaMode.
        /// </summary>
        public enPDFAMode PdfaMode
        {
            get
            {
                return _PdfaMode;
            }
            set
            {
                _PdfaMode = value;
            }
        } //PdfaMode

        /// <summary>
        /// Gets or sets an instance of the ClsLogManager object.
        /// </summary>
        public Evreria.Logging.ClsLogManager2 LogManager
        {
            get
            {
                return _LogManager;
            }

            set
            {
                _LogManager = value;
            }
        }

        /// <summary>
        /// ClsTiffToPDF object.
        /// </summary>
        /// <exception cref="Evreria.Exceptions.ClsException"></exception>
        public ClsTiffToPDF()
        {
            // progressState records the last step reached, so the ClsException thrown on failure
            // tells which step broke.
            string progressState = "Start";

            try
            {
                progressState = "GetFolderPath";
                // CommonApplicationData is a per-machine folder, so every process and user on the
                // machine shares the same OCRTiffToPDF temporary folders.
                String sAppPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + "OCRTiffToPDF";
                mDirTmpPages = sAppPath + Path.DirectorySeparatorChar + "TmpPages";
                // Directory.CreateDirectory also creates the missing OCRTiffToPDF parent, so the
                // first run on a machine needs no setup.
                if (Directory.Exists(mDirTmpPages) == false) { progressState = "CreateDirectory(DirTmpPages)"; Directory.CreateDirectory(mDirTmpPages); }

                mDirTmpLayouts = sAppPath + Path.DirectorySeparatorChar + "TmpLayouts";
                if (Directory.Exists(mDirTmpLayouts) == false) { progressState = "CreateDirectory(DirTmpLayouts)"; Directory.CreateDirectory(mDirTmpLayouts); }

                // Dev SN has to be reported for the dev license
                UInt32 status = GetEngineObject(LoadDevSN(), null, null, ref mEngine);
                // Any non-zero status means no engine was created; the exception carries the code
                // and is wrapped into a ClsException by the catch below.
                if (status != 0)
                {
                    throw new Exception("Error on creating the engine (Code: " + status + ")");
                }

                // No PDFA
                _PdfaMode = enPDFAMode.NoPDFa;

                // Detecting orientation on
                mDetectOrientation = true;
            }
            catch (Exception ex)
            {
                // Every failure of the constructor, including a bad engine status, leaves as a
                // ClsException carrying the resource message and progressState.
                throw new ClsException(ex,
                    ClsIpsGlobal.Rm.GetMessage("CreateTiffToPdfObjectFailed"),
                    progressState);
            }
        }

        /// <summary>
        /// ClsTiffToPDF object.
        /// </summary>
        /// <exception cref="Evreria.Exceptions.ClsException"></exception>
        public ClsTiffToPDF(bool pUseJpeg)
        {
            // Same setup as the parameterless constructor, plus the UseJpeg choice taken from
            // pUseJpeg.
            string progressState = "Start";
            try
            {
                progressState = "GetFolderPath";
                String sAppPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + "OCRTiffToPDF";
                mDirTmpPages = sAppPath + Path.DirectorySeparatorChar + "TmpPages";
                if (Directory.Exists(mDirTmpPages) == false) { progressState = "CreateDirectory(DirTmpPages)"; Directory.CreateDirectory(mDirTmpPages); }

                mDirTmpLayouts = sAppPath + Path.DirectorySeparatorChar + "TmpLayouts";
                if (Directory.Exists(mDirTmpLayouts) == false) { progressState = "CreateDirectory(DirTmpLayouts)"; Directory.CreateDirectory(mDirTmpLayouts); }

                // Dev SN has to be reported for the dev license
                progressState = "GetEngineObject";
                // Here progressState names the engine step, so an engine failure is reported as
                // GetEngineObject rather than as the last folder step.
                UInt32 status = GetEngineObject(LoadDevSN(), null, null, ref mEngine);
                if (status != 0)
                {
                    throw new Exception("Error on creating the engine (Code: " + status + ")");
                }

                // The only difference from the parameterless constructor; the other fields get the
                // same defaults.
                mUseJpeg = pUseJpeg;

                // No PDFa
                _PdfaMode = enPDFAMode.NoPDFa;

                // Detecting orientation on
                mDetectOrientation = true;
            }
            catch (Exception ex)
            {
                throw new ClsException(ex,
                    ClsIpsGlobal.Rm.GetMessage("CreateTiffToPdfObjectFailed"),
                    progressState);
            }
        }

        /// <summary>
        /// Returns the developer serial number of the OCR engine.
        /// </summary>
        /// <returns></returns>
        private String LoadDevSN()
        {
            // Returns a fixed serial string, which the constructors pass to GetEngineObject;
            // engine creation depends on it.
            return "YOUR-DEVELOPER-SERIAL-NUMBER";
        }

        /// <param name="sImgPath"></param>
        /// <returns></returns>
        public String OCRImg(String sImgPath)
        {
            // Converts one image file, possibly multi-page, into a PDF beside it and returns that
            // PDF's path. PrepareImage splits the source into temporary pages, every page is
            // recognized and its layout saved, and all pages are then exported in a single call.
            string progressState = "Start";
            try
            {
                Log("Beginne Konvertierung ...");
                // Example: for scans\letter.tif the result is scans\letter.pdf; the base name is
                // taken after illegal file characters are removed.
                String sPdfPath = Path.GetDirectoryName(sImgPath)
                    + Path.DirectorySeparatorChar
                    + Path.GetFileNameWithoutExtension(ClsPathTools.RemoveIllegalFileChars(sImgPath)) + ".pdf";

                //Check PDF
                progressState = "Check pdf file";
                // An existing PDF ends the call early and its path is returned without any OCR, so
                // a rerun reuses the earlier result until that PDF is deleted.
                if (File.Exists(sPdfPath))
                {
                    Log("    File " + sPdfPath + " existiert bereits" );
                    return sPdfPath;
                }

                Log("  OCRing Image '" + sImgPath + "' ...");
                progressState = "PrepareImage 1";
                // The split pages land in mDirTmpPages and their paths become mPageFiles, which
                // CleanUp later deletes because they lie inside that folder.
                mPageFiles = mEngine.PrepareImage(sImgPath, mDirTmpPages, null, -1, null, ref mDocInfo);
                // No display images in this run: an earlier run's list must not be used.
                mPageJpegFiles = null;

                DateTime dtTotalStart = DateTime.Now;
                // Each pass handles one page completely: open it, recognize it, save its layout
                // and release its objects before the next page is loaded.
                for (int i = 0; i < mPageFiles.Count; i++)
                {
                    DateTime dt = DateTime.Now;  // Start

                    //OCRing
                    String sTiffPagePath = mPageFiles.Item(i);

                    progressState = "PrepareImage";
                    FREngine.ImageDocument ImageDoc = mEngine.PrepareAndOpenImage(mPageFiles.Item(i), null, null, ref mDocInfo);

                    progressState = "CreateLayout";
                    Layout Layout = mEngine.CreateLayout();
                    PageAnalysisParams PageAnalysisParams = mEngine.CreatePageAnalysisParams();
                    // Pictures are not detected as separate blocks, tables are; the language is
                    // set to German for every page.
                    PageAnalysisParams.DetectPictures = false;
                    PageAnalysisParams.DetectTables = true; //Tabellen erkennen
                    PageAnalysisParams.DetectOrientation = mDetectOrientation;
                    RecognizerParams RecognizerParams = mEngine.CreateRecognizerParams();
                    RecognizerParams.FastMode = mFastMode;
                    RecognizerParams.SetPredefinedTextLanguage("German"); //German

                    PageProcessingParams PageProcessingParams = mEngine.CreatePageProcessingParams();
                    PageProcessingParams.PageAnalysisParams = PageAnalysisParams;
                    PageProcessingParams.RecognizerParams = RecognizerParams;

                    progressState = "Engine.AnalyzeAndRecognizePage";
                    // Recognition fills Layout; SaveModified then stores the image document's
                    // changes before all references to it are dropped.
                    mEngine.AnalyzeAndRecognizePage(ImageDoc, PageProcessingParams, Layout, mDocInfo);
                    ImageDoc.SaveModified();

                    progressState = "SaveToFile";
                    // Example: a page file named page1.tif yields TmpLayouts\page1.lay, which is
                    // the name get_Layout and CleanUp rebuild from the same list.
                    string PathLayout = mDirTmpLayouts + Path.DirectorySeparatorChar
                        + Path.GetFileNameWithoutExtension(mPageFiles.Item(i)) + ".lay";
                    Layout.SaveToFile(PathLayout);
                    // Dropping the references, resetting the analyzer and forcing a collection
                    // with pending finalizers lets the runtime release this page's engine objects
                    // before the next page is opened.
                    Layout = null; ImageDoc = null; RecognizerParams = null; PageAnalysisParams = null;
                    mEngine.CleanDocumentAnalyzer();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    TimeSpan ts = DateTime.Now.Subtract(dt);
                    // Logs the finish time and the seconds spent on this zero-based page.
                    Log("    " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " - Page " + i + ": " + ts.TotalSeconds + " sec");
                }

                //Create PDF - Alle Seiten auf einmal exportieren
                if (_PdfaMode == enPDFAMode.NoPDFa)
                {
                    //Export PDF
                    PDFExportParams objPdfExportParams = mEngine.CreatePDFExportParams();
                    // With image-on-text export the page image covers a text layer taken from the
                    // layout, giving a searchable PDF that still looks like the scan.
                    objPdfExportParams.ExportMode = PDFExportModeEnum.PEM_ImageOnText; //werden die Bilder überlappend exportiert d.h. Bild auf Text. und das Bild wird vom Layout gerendert (exakte Darstellung)
                    objPdfExportParams.KeepTextAndBackgroundColor = true;
                    // CCITT4 is a black-and-white compression, used for the bilevel pages of this
                    // overload; the display-image overloads use JpegColor instead.
                    objPdfExportParams.PictureFormat = ExportPictureFormatEnum.EPF_CCITT4;
                    objPdfExportParams.PictureResolution = 300; //umso höher umso besser ist die Qualität vom Bild im PDF aber umso größer wird die Datei
                    objPdfExportParams.Author = "dalsaria AG - OCRTiffToPDF (" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + ")";

                    Exporter objExporter = mEngine.CreateExporter();
                    progressState = "ExportPagesEx";
                    // Passing this as the page source makes the exporter call get_ImageDocument,
                    // get_Layout and ReleasePage for the pages, so mPageFiles and the .lay files
                    // must still exist here.
                    objExporter.ExportPagesEx(FileExportFormatEnum.FEF_PDF, sPdfPath, 0, this, objPdfExportParams);
                }
                else
                {
                    //Export PDFA
                    PDFAExportParams objPdfaExportParams = mEngine.CreatePDFAExportParams();
                    // Pdfa1b reaches this branch too but skips this line, which is the only
                    // difference between the two PDF/A modes.
                    if (_PdfaMode == enPDFAMode.Pdfa1a)
                        objPdfaExportParams.WritePDFA1A = true;
                    objPdfaExportParams.ExportMode = PDFExportModeEnum.PEM_ImageOnText; //werden die Bilder überlappend exportiert d.h. Bild auf Text. und das Bild wird vom Layout gerendert (exakte Darstellung)
                    objPdfaExportParams.PictureFormat = ExportPictureFormatEnum.EPF_CCITT4;
                    objPdfaExportParams.PictureResolution = 300; //umso höher umso besser ist die Qualität vom Bild im PDF aber umso größer wird die Datei
                    objPdfaExportParams.Author = "dalsaria AG - OCRTiffToPDF (" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + ")";

                    Exporter objExporter = mEngine.CreateExporter();
                    progressState = "ExportPagesEx";
                    objExporter.ExportPagesEx(FileExportFormatEnum.FEF_PDFA, sPdfPath, 0, this, objPdfaExportParams);
                }

                // Forces the release of the objects the exporter created through the callbacks
                // before the temporary files are deleted.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                progressState = "CleanUp";
                // CleanUp must follow the export, because the exporter reads the layout and page
                // files that CleanUp deletes.
                CleanUp(); //Aufräumen

                TimeSpan tsTotal = DateTime.Now.Subtract(dtTotalStart);
                Log("  Time needed: " + tsTotal.TotalSeconds + " sec == " + tsTotal.TotalMinutes + " min");

                // End 
                Log("  ");
                Log("Konvertierung beendet");
                Log(" ");
                // Returns the same path that the early exit returns when the PDF already exists.
                return sPdfPath;
            }
            catch (Exception ex)
            {
                // The exception text goes into the log before it is wrapped, so ProgressMsg still
                // shows what failed.
                Log("Exception: " + ex.Message);

                throw new ClsException(ex,
                    ClsIpsGlobal.Rm.GetMessage("OCRImgFaild"),
                    progressState);
            }
        }

        /// <summary>
        /// Builds one PDF from a list of page images supplied by the caller, at the given path. The
        /// images are used as they are, without PrepareImage, so array index z is the page index
        /// and CleanUp leaves them in place.
        /// </summary>
        public void OCRImg(String[] pImgPaths, String pCreatePDFPath)
        {
            string progressState = "Start";
            try
            {
                Log("Beginne Konvertierung ...");

                //Check PDF
                progressState = "Check pdf file";
                // Unlike the single-path overload, an existing PDF does not stop the run; it is
                // only logged and the export still targets that path.
                if (File.Exists(pCreatePDFPath))
                {
                    Log("File " + pCreatePDFPath + " existiert bereits");
                }

                progressState = "CreateStringsCollection";
                // A new engine collection holds the caller's paths in array order, so the
                // callbacks can look them up by the page index.
                mPageFiles = mEngine.CreateStringsCollection();
                // No display images in this run: an earlier run's list must not be used.
                mPageJpegFiles = null;

                DateTime dtTotalStart = DateTime.Now;  // Total Start
                for (int z = 0; z < pImgPaths.Length; z++)
                {
                    mPageFiles.Add(pImgPaths[z]);
                }

                // Same per-page steps as the single-path overload, indexed by the array position.
                for (int z = 0; z < pImgPaths.Length; z++)
                {
                    Log("OCRing Image '" + pImgPaths[z] + "' ...");
                    DateTime dt = DateTime.Now;  // Start

                    #region OCRing

                    String sTiffPagePath = mPageFiles.Item(z);

                    progressState = "OCRing Image";
                    FREngine.ImageDocument ImageDoc = mEngine.PrepareAndOpenImage(mPageFiles.Item(z), null, null, ref mDocInfo);

                    progressState = "Engine.CreateLayout";
                    Layout Layout = mEngine.CreateLayout();
                    PageAnalysisParams PageAnalysisParams = mEngine.CreatePageAnalysisParams();
                    PageAnalysisParams.DetectPictures = false;
                    PageAnalysisParams.DetectTables = true; //Tabellen erkennen
                    PageAnalysisParams.DetectOrientation = mDetectOrientation;
                    RecognizerParams RecognizerParams = mEngine.CreateRecognizerParams();
                    RecognizerParams.FastMode = mFastMode;
                    RecognizerParams.SetPredefinedTextLanguage("German"); //German

                    PageProcessingParams PageProcessingParams = mEngine.CreatePageProcessingParams();
                    PageProcessingParams.PageAnalysisParams = PageAnalysisParams;
                    PageProcessingParams.RecognizerParams = RecognizerParams;

                    progressState = "Engine.AnalyzeAndRecognizePage";
                    mEngine.AnalyzeAndRecognizePage(ImageDoc, PageProcessingParams, Layout, mDocInfo);
                    ImageDoc.SaveModified();

                    progressState = "SaveToFile";
                    string PathLayout = mDirTmpLayouts + Path.DirectorySeparatorChar
                        + Path.GetFileNameWithoutExtension(mPageFiles.Item(z)) + ".lay";
                    Layout.SaveToFile(PathLayout);
                    // Releases this page's objects before the next page is opened; the forced
                    // collection follows the timing log here.
                    Layout = null; ImageDoc = null; RecognizerParams = null; PageAnalysisParams = null;
                    mEngine.CleanDocumentAnalyzer();
                    TimeSpan ts = DateTime.Now.Subtract(dt);
                    Log("    " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " - Page " + z + ": " + ts.TotalSeconds + " sec");

                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    #endregion
                }

                #region Create PDF
                //PDF - Alle Seiten auf einmal exportieren
                if (_PdfaMode == enPDFAMode.NoPDFa)
                {
                    //Export PDF
                    PDFExportParams objPdfExportParams = mEngine.CreatePDFExportParams();
                    objPdfExportParams.ExportMode = PDFExportModeEnum.PEM_ImageOnText; //werden die Bilder überlappend exportiert d.h. Bild auf Text. und das Bild wird vom Layout gerendert (exakte Darstellung)
                    objPdfExportParams.KeepTextAndBackgroundColor = true;
                    objPdfExportParams.PictureFormat = ExportPictureFormatEnum.EPF_CCITT4;
                    objPdfExportParams.PictureResolution = 300; //umso höher umso besser ist die Qualität vom Bild im PDF aber umso größer wird die Datei
                    objPdfExportParams.Author = "dalsaria AG - OCRTiffToPDF (" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + ")";

                    Exporter objExporter = mEngine.CreateExporter();
                    progressState = "ExportPagesEx";
                    // The exporter reads the caller's images and the layout files through the
                    // callbacks.
                    objExporter.ExportPagesEx(FileExportFormatEnum.FEF_PDF, pCreatePDFPath, 0, this, objPdfExportParams);
                }
                else
                {
                    //Export PDFA
                    PDFAExportParams objPdfaExportParams = mEngine.CreatePDFAExportParams();
                    if (_PdfaMode == enPDFAMode.Pdfa1a)
                        objPdfaExportParams.WritePDFA1A = true;
                    objPdfaExportParams.ExportMode = PDFExportModeEnum.PEM_ImageOnText; //werden die Bilder überlappend exportiert d.h. Bild auf Text. und das Bild wird vom Layout gerendert (exakte Darstellung)
                    objPdfaExportParams.PictureFormat = ExportPictureFormatEnum.EPF_CCITT4;
                    objPdfaExportParams.PictureResolution = 300; //umso höher umso besser ist die Qualität vom Bild im PDF aber umso größer wird die Datei
                    objPdfaExportParams.Author = "dalsaria AG - OCRTiffToPDF (" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + ")";

                    Exporter objExporter = mEngine.CreateExporter();
                    progressState = "ExportPagesEx";
                    objExporter.ExportPagesEx(FileExportFormatEnum.FEF_PDFA, pCreatePDFPath, 0, this, objPdfaExportParams);
                }
                #endregion

                GC.Collect();
                GC.WaitForPendingFinalizers();

                progressState = "CleanUp";
                // Only the layout files are removed here, since the caller's images normally lie
                // outside mDirTmpPages.
                CleanUp(); //Aufräumen

                TimeSpan tsTotal = DateTime.Now.Subtract(dtTotalStart);
                Log("  Time needed: " + tsTotal.TotalSeconds + " sec == " + tsTotal.TotalMinutes + " min");

                // End
                Log("  ");
                Log("Konvertierung beendet");
            }
            catch (Exception ex)
            {
                throw new ClsException(ex,
                    ClsIpsGlobal.Rm.GetMessage("OCRImgFaild"),
                    progressState);
            }
        }

        /// <param name="pImgPaths">OCR Image path list.</param>
        /// <param name="pDisplayPaths">Display Jpeg Image list.</param>
        /// <param name="pCreatePDFPath">Result PDF path.</param>
        public void OCRImg(String[] pImgPaths, String[] pDisplayPaths, String pCreatePDFPath)
        {
            // Builds one PDF from OCR images and matching display images: text comes from the OCR
            // images, while each layout is sized to its display image and the export uses
            // JpegColor pictures. pDisplayPaths[z] is read for every pImgPaths[z], so it needs at
            // least as many entries.
            string progressState = "Start";
            //Check input string. It shouldn't be empty.
            try
            {
                // These checks run inside the try, so each one reaches the caller wrapped in a
                // ClsException.
                if (pImgPaths == null || pImgPaths.Length == 0) throw new Exception("No images");
                if (pDisplayPaths == null || pDisplayPaths.Length == 0) throw new Exception("No display images");
                if (String.IsNullOrEmpty(pCreatePDFPath)) throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pCreatePDFPath"), progressState);
                
                Log("Beginne Konvertierung ...");


                //Check PDF
                progressState = "Check pdf file";
                if (File.Exists(pCreatePDFPath))
                {
                    Log("File " + pCreatePDFPath + " existiert bereits");
                }

                // Only the first pair is compared; the flag then chooses which list get_Layout
                // takes layout names from for every page.
                if (pImgPaths[0].Equals(pDisplayPaths[0]))
                    mOCRImageIsDisplayImage = true;
                else
                    mOCRImageIsDisplayImage = false;

                progressState = "CreateStringsCollection";
                mPageFiles = mEngine.CreateStringsCollection();

                DateTime dtTotalStart = DateTime.Now;  // Total Start
                for (int z = 0; z < pImgPaths.Length; z++)
                {
                    mPageFiles.Add(pImgPaths[z]);
                }

                // jpeg
                mPageJpegFiles = mEngine.CreateStringsCollection();

                for (int z = 0; z < pDisplayPaths.Length; z++)
                {
                    mPageJpegFiles.Add(pDisplayPaths[z]);
                }

                for (int z = 0; z < pImgPaths.Length; z++)
                {
                    progressState = "OCRing Image";
                    Log("OCRing Image '" + pImgPaths[z] + "' ...");
                    DateTime dt = DateTime.Now;  // Start

                    #region OCRing

                    String sTiffPagePath = mPageFiles.Item(z);

                    progressState = "Engine.PrepareAndOpenImage";
                    FREngine.ImageDocument ImageDoc = mEngine.PrepareAndOpenImage(mPageFiles.Item(z), null, null, ref mDocInfo);

                    // Change dpi
                    progressState = "Change dpi " + z.ToString();
                    // Gives the display image the OCR page's horizontal resolution before the
                    // engine opens it, so both images are described with the same dpi.
                    ClsImageTools.ChangeDPI(mPageJpegFiles.Item(z), ImageDoc.BlackWhiteImage.XResolution);

                    // The display image is opened only to read its pixel size for the layout
                    // below.
                    FREngine.ImageDocument ImageJpegDocument = mEngine.PrepareAndOpenImage(mPageJpegFiles.Item(z), null, null, ref mDocInfo);

                    progressState = "Engine.CreateLayout";
                    Layout Layout = mEngine.CreateLayout();
                    PageAnalysisParams PageAnalysisParams = mEngine.CreatePageAnalysisParams();
                    PageAnalysisParams.DetectPictures = false;
                    PageAnalysisParams.DetectTables = true; //Tabellen erkennen
                    PageAnalysisParams.DetectOrientation = mDetectOrientation;
                            
                    RecognizerParams RecognizerParams = mEngine.CreateRecognizerParams();
                    RecognizerParams.FastMode = mFastMode;
                    RecognizerParams.SetPredefinedTextLanguage("German"); //German

                    PageProcessingParams PageProcessingParams = mEngine.CreatePageProcessingParams();
                    PageProcessingParams.PageAnalysisParams = PageAnalysisParams;
                    PageProcessingParams.RecognizerParams = RecognizerParams;

                    progressState = "Engine.AnalyzeAndRecognizePage";
                    mEngine.AnalyzeAndRecognizePage(ImageDoc, PageProcessingParams, Layout, mDocInfo);
                    ImageDoc.SaveModified();

                    // The layout takes the display image's pixel size. Example: an OCR page of
                    // 2480 x 3508 with a display image of 1240 x 1754 is saved as a 1240 x 1754
                    // layout.
                    Layout.Height = ImageJpegDocument.BlackWhiteImage.Height;
                    Layout.Width = ImageJpegDocument.BlackWhiteImage.Width;

                    progressState = "SaveToFile";
                    string PathLayout = mDirTmpLayouts + Path.DirectorySeparatorChar
                        + Path.GetFileNameWithoutExtension(mPageFiles.Item(z)) + ".lay";
                    Layout.SaveToFile(PathLayout);
                    // Both image documents are dropped together with the layout before the
                    // analyzer reset and the forced collection.
                    Layout = null; ImageDoc = null; ImageJpegDocument = null; RecognizerParams = null; PageAnalysisParams = null;
                    mEngine.CleanDocumentAnalyzer();
                    TimeSpan ts = DateTime.Now.Subtract(dt);
                    Log("    " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " - Page " + z + ": " + ts.TotalSeconds + " sec");

                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    #endregion
                }

                #region Create PDF
                //PDF - Alle Seiten auf einmal exportieren
                if (_PdfaMode == enPDFAMode.NoPDFa)
                {
                    //Export PDF
                    PDFExportParams objPdfExportParams = mEngine.CreatePDFExportParams();
                    objPdfExportParams.ExportMode = PDFExportModeEnum.PEM_ImageOnText; //werden die Bilder überlappend exportiert d.h. Bild auf Text. und das Bild wird vom Layout gerendert (exakte Darstellung)
                    objPdfExportParams.KeepTextAndBackgroundColor = true;
                    // Color JPEG pictures, unlike the CCITT4 of the overloads without display
                    // images; which image the exporter gets depends on UseJpeg.
                    objPdfExportParams.PictureFormat = ExportPictureFormatEnum.EPF_JpegColor;
                    objPdfExportParams.PictureResolution = 300; //umso höher umso besser ist die Qualität vom Bild im PDF aber umso größer wird die Datei
                    objPdfExportParams.Author = "dalsaria AG - OCRTiffToPDF (" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + ")";

                    Exporter objExporter = mEngine.CreateExporter();
                    progressState = "ExportPagesEx";
                    objExporter.ExportPagesEx(FileExportFormatEnum.FEF_PDF, pCreatePDFPath, 0, this, objPdfExportParams);
                }
                else
                {
                    //Export PDFA
                    PDFAExportParams objPdfaExportParams = mEngine.CreatePDFAExportParams();
                    if (_PdfaMode == enPDFAMode.Pdfa1a)
                        objPdfaExportParams.WritePDFA1A = true;
                    objPdfaExportParams.ExportMode = PDFExportModeEnum.PEM_ImageOnText; //werden die Bilder überlappend exportiert d.h. Bild auf Text. und das Bild wird vom Layout gerendert (exakte Darstellung)
                    objPdfaExportParams.PictureFormat = ExportPictureFormatEnum.EPF_JpegColor;
                    objPdfaExportParams.PictureResolution = 300; //umso höher umso besser ist die Qualität vom Bild im PDF aber umso größer wird die Datei
                    objPdfaExportParams.Author = "dalsaria AG - OCRTiffToPDF (" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + ")";

                    Exporter objExporter = mEngine.CreateExporter();
                    progressState = "ExportPagesEx";
                    objExporter.ExportPagesEx(FileExportFormatEnum.FEF_PDFA, pCreatePDFPath, 0, this, objPdfaExportParams);
                }
                #endregion

                GC.Collect();
                GC.WaitForPendingFinalizers();

                progressState = "CleanUp";
                // Removes the layout files; caller images outside mDirTmpPages, OCR and display
                // alike, stay.
                CleanUp(); //Aufräumen


                TimeSpan tsTotal = DateTime.Now.Subtract(dtTotalStart);
                Log("  Time needed: " + tsTotal.TotalSeconds + " sec == " + tsTotal.TotalMinutes + " min");

                //	End
                Log("  ");
                Log("Konvertierung beendet");
            }
            catch (Exception ex)
            {
                Log("Exception: " + ex.Message);

                throw new ClsException(ex,
                    ClsIpsGlobal.Rm.GetMessage("OCRImgFaild"),
                    progressState);
            }
        }

        /// <param name="sImgPath"></param>
        /// <param name="pJpegPath"></param>
        /// <returns></returns>
        public String OCRImg(String sImgPath, String pJpegPath)
        {
            // Converts one image together with one display image into a PDF beside the image and
            // returns its path. Both files are split by PrepareImage into the temporary folder,
            // and page i of one is paired with page i of the other.
            string progressState = "Start";

            try
            {
                // A null sImgPath throws here, inside the try, so it reaches the caller as a
                // ClsException.
                if (sImgPath.Equals(pJpegPath))
                    mOCRImageIsDisplayImage = true;
                else
                    mOCRImageIsDisplayImage = false;

                Log("Beginne Konvertierung ...");
                // Unlike the first single-path overload, the name is not cleaned of illegal file
                // characters before the .pdf path is built.
                String sPdfPath = Path.GetDirectoryName(sImgPath)
                    + Path.DirectorySeparatorChar
                    + Path.GetFileNameWithoutExtension(sImgPath) + ".pdf";

                //Check PDF
                progressState = "Check PDF";
                // An existing PDF again ends the call early with its path and without OCR.
                if (File.Exists(sPdfPath))
                {
                    Log("    File " + sPdfPath + " existiert bereits");
                    return sPdfPath;
                }

                Log("  OCRing Image '" + sImgPath + "' ...");
                progressState = "PrepareImage tiff";
                mPageFiles = mEngine.PrepareImage(sImgPath, mDirTmpPages, null, -1, null, ref mDocInfo);
                progressState = "PrepareImage jpeg";
                // Both splits use the same temporary folder; the loop runs over the OCR page count
                // and indexes the display pages with it, so the display file needs at least as
                // many pages.
                mPageJpegFiles = mEngine.PrepareImage(pJpegPath, mDirTmpPages, null, -1, null, ref mDocInfo);

                DateTime dtTotalStart = DateTime.Now;
                for (int i = 0; i < mPageFiles.Count; i++)
                {
                    DateTime dt = DateTime.Now;  // Start

                    //OCRing
                    String sTiffPagePath = mPageFiles.Item(i);

                    progressState = "Engine.PrepareAndOpenImage";
                    FREngine.ImageDocument ImageDoc = mEngine.PrepareAndOpenImage(mPageFiles.Item(i), null, null, ref mDocInfo);

                    Layout Layout = mEngine.CreateLayout();
                    PageAnalysisParams PageAnalysisParams = mEngine.CreatePageAnalysisParams();
                    PageAnalysisParams.DetectPictures = false;
                    PageAnalysisParams.DetectTables = true; //Tabellen erkennen
                    PageAnalysisParams.DetectOrientation = mDetectOrientation;
                    RecognizerParams RecognizerParams = mEngine.CreateRecognizerParams();
                    RecognizerParams.FastMode = mFastMode;
                    RecognizerParams.SetPredefinedTextLanguage("German"); //German

                    PageProcessingParams PageProcessingParams = mEngine.CreatePageProcessingParams();
                    PageProcessingParams.PageAnalysisParams = PageAnalysisParams;
                    PageProcessingParams.RecognizerParams = RecognizerParams;

                    progressState = "Engine.AnalyzeAndRecognizePage";
                    mEngine.AnalyzeAndRecognizePage(ImageDoc, PageProcessingParams, Layout, mDocInfo);
                    ImageDoc.SaveModified();
                    // The OCR image is released before the display image is opened, so only one of
                    // them is open at a time.
                    ImageDoc = null;
                    FREngine.ImageDocument ImageJpegDocument = mEngine.PrepareAndOpenImage(mPageJpegFiles.Item(i), null, null, ref mDocInfo);
                    // Sizes the layout in display-image pixels, as in the array overload with
                    // display images.
                    Layout.Height = ImageJpegDocument.BlackWhiteImage.Height;
                    Layout.Width = ImageJpegDocument.BlackWhiteImage.Width;
                    ImageJpegDocument = null;

                    progressState = "SaveToFile";
                    string PathLayout = mDirTmpLayouts + Path.DirectorySeparatorChar
                        + Path.GetFileNameWithoutExtension(mPageFiles.Item(i)) + ".lay";
                    Layout.SaveToFile(PathLayout);
                    // The layout reference is dropped after saving so the collection below can
                    // release it.
                    Layout = null;
                    mEngine.CleanDocumentAnalyzer();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    TimeSpan ts = DateTime.Now.Subtract(dt);
                    Log("    " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " - Page " + i + ": " + ts.TotalSeconds + " sec");
                }

                //Create PDF - Alle Seiten auf einmal exportieren
                if (_PdfaMode == enPDFAMode.NoPDFa)
                {
                    //Export PDF
                    PDFExportParams objPdfExportParams = mEngine.CreatePDFExportParams();
                    objPdfExportParams.ExportMode = PDFExportModeEnum.PEM_ImageOnText; //werden die Bilder überlappend exportiert d.h. Bild auf Text. und das Bild wird vom Layout gerendert (exakte Darstellung)
                    // This branch sets Quality to 100 and keeps the resolution and the text and
                    // background color settings at the export params' starting values, unlike the
                    // other overloads.
                    objPdfExportParams.Quality = 100;
                    objPdfExportParams.PictureFormat = ExportPictureFormatEnum.EPF_JpegColor;

                    objPdfExportParams.Author = "dalsaria AG - OCRTiffToPDF (" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + ")";

                    Exporter objExporter = mEngine.CreateExporter();
                    progressState = "Creating ExportPagesEx";
                    objExporter.ExportPagesEx(FileExportFormatEnum.FEF_PDF, sPdfPath, 0, this, objPdfExportParams);
                }
                else
                {
                    //Export PDFA
                    PDFAExportParams objPdfaExportParams = mEngine.CreatePDFAExportParams();
                    if (_PdfaMode == enPDFAMode.Pdfa1a)
                        objPdfaExportParams.WritePDFA1A = true;
                    objPdfaExportParams.ExportMode = PDFExportModeEnum.PEM_ImageOnText; //werden die Bilder überlappend exportiert d.h. Bild auf Text. und das Bild wird vom Layout gerendert (exakte Darstellung)
                    // Same picture settings as the plain PDF branch of this overload.
                    objPdfaExportParams.Quality = 100;
                    objPdfaExportParams.PictureFormat = ExportPictureFormatEnum.EPF_JpegColor;

                    objPdfaExportParams.Author = "dalsaria AG - OCRTiffToPDF (" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + ")";

                    Exporter objExporter = mEngine.CreateExporter();
                    progressState = "Creating ExportPagesEx";
                    objExporter.ExportPagesEx(FileExportFormatEnum.FEF_PDFA, sPdfPath, 0, this, objPdfaExportParams);
                }

                GC.Collect();
                GC.WaitForPendingFinalizers();

                progressState = "CleanUp";
                // Both lists point into mDirTmpPages here, so CleanUp deletes the split OCR and
                // display pages as well as the layouts.
                CleanUp(); //Aufräumen

                TimeSpan tsTotal = DateTime.Now.Subtract(dtTotalStart);
                Log("  Time needed: " + tsTotal.TotalSeconds + " sec == " + tsTotal.TotalMinutes + " min");

                // End 
                Log("  ");
                Log("Konvertierung beendet");
                Log(" ");
                return sPdfPath;
            }
            catch (Exception ex)
            {
                // Unlike the other overloads, the log entry also names the step that failed.
                Log("Exception: " + ex.Message + " " + progressState);

                throw new ClsException(ex,
                    ClsIpsGlobal.Rm.GetMessage("OCRImgFaild"),
                    progressState);
            }
        }

        /// <summary>
        /// Deletes, for every index of mPageFiles, that page's layout file and any page or display
        /// file lying inside mDirTmpPages. A failure to delete a page file is ignored; a failure to
        /// delete a layout file propagates into the calling overload's catch. The lists themselves
        /// are kept.
        /// </summary>
        private void CleanUp()
        {
            if (mPageFiles != null)
            {
                for (int i = 0; i < mPageFiles.Count; i++)
                {
                    // Delete layout file
                    if (File.Exists(mDirTmpLayouts + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(mPageFiles.Item(i)) + ".lay"))
                    {
                        // The layout path is rebuilt from the page name exactly as the recognition
                        // loop built it, so every layout written in the run is found here.
                        File.Delete(mDirTmpLayouts + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(mPageFiles.Item(i)) + ".lay");
                    }

                    // Delete tiff temp file; the caller's own images of the array overloads stay
                    if (File.Exists(mPageFiles.Item(i)) && mPageFiles.Item(i).StartsWith(mDirTmpPages))
                    {
                        try
                        {
                            // A failed deletion leaves the temporary page file behind and the run
                            // still counts as successful.
                            File.Delete(mPageFiles.Item(i));
                        }
                        catch
                        {
                        }
                    }

                    // Delete jpeg temp file
                    if (mPageJpegFiles != null)
                    {
                        // Uses the same index i as mPageFiles, so the display list is read as if
                        // it had the same length.
                        if (File.Exists(mPageJpegFiles.Item(i)) && mPageJpegFiles.Item(i).StartsWith(mDirTmpPages))
                        {
                            try
                            {
                                File.Delete(mPageJpegFiles.Item(i));
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            else
            {
            }
        }

        /// <summary>
        /// Appends the message as a new line.
        /// </summary>
        private void Log(String sMsg)
        {
            Log(sMsg, false);
        }

        private void Log(String sMsg, bool bNoNewLine)
        {
            // The first message gets no leading line break. Example: with "A" logged, Log("B")
            // gives "A" + NewLine + "B", while Log("B", true) gives "AB".
            if (mProgressMsg != "" && bNoNewLine == false)
            {
                mProgressMsg = mProgressMsg + Environment.NewLine;
            }

            mProgressMsg = mProgressMsg + sMsg;
            mLastProgressMsg = sMsg;
        }

        /// <summary>
        /// Clears only the accumulated text; LastProgressMsg keeps the last message.
        /// </summary>
        public void ClearLog() { mProgressMsg = ""; }


        #region IRecognizedPages Members
        /// <summary>
        /// Page-release callback of IRecognizedPages; it ignores iPage and forces a collection so
        /// that objects handed out for the page can be released.
        /// </summary>
        public void ReleasePage(int iPage)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        /// <summary>
        /// Returns a freshly opened image document for page iPage from the list that mUseJpeg
        /// selects. The file is reopened on every call, so it must still exist during export.
        /// </summary>
        public FREngine.ImageDocument get_ImageDocument(int iPage)
        {
            if (mEngine != null)
            {
                try
                {
                    // mUseJpeg reads mPageJpegFiles, which only the display-image overloads fill;
                    // the other overloads set it to null.
                    if (mUseJpeg)
                        return mEngine.PrepareAndOpenImage(mPageJpegFiles.Item(iPage), null, null, ref mDocInfo);
                    else
                        return mEngine.PrepareAndOpenImage(mPageFiles.Item(iPage), null, null, ref mDocInfo);
                }
                catch (Exception ex)
                {
                    // Rethrows the caught exception to the exporter.
                    throw ex;
                }
            }
            else
            {
                throw new Exception("Engine wurde noch nicht initialisiert");
            }
        }
        
        /// <summary>
        /// Loads a new layout from the .lay file saved for page iPage, named after the page file's
        /// name without extension. When mUseJpeg and mOCRImageIsDisplayImage are both set, the name
        /// comes from the display list, while the layouts were saved under names from mPageFiles,
        /// so both lists must give the same base name for that page.
        /// </summary>
        public FREngine.Layout get_Layout(int iPage)
        {
            if (mEngine != null)
            {
                FREngine.Layout objLayout = mEngine.CreateLayout();
                try
                {
                    if (mUseJpeg)
                        if (mOCRImageIsDisplayImage)
                            objLayout.LoadFromFile(mDirTmpLayouts + "\\" + Path.GetFileNameWithoutExtension(mPageJpegFiles.Item(iPage)) + ".lay");
                        else
                            objLayout.LoadFromFile(mDirTmpLayouts + "\\" + Path.GetFileNameWithoutExtension(mPageFiles.Item(iPage)) + ".lay");
                    else
                        objLayout.LoadFromFile(mDirTmpLayouts + "\\" + Path.GetFileNameWithoutExtension(mPageFiles.Item(iPage)) + ".lay");
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                // The caller receives a new layout object on every call; nothing is cached between
                // pages.
                return objLayout;
            }
            else
            {
                // Reached when no engine is held by this instance.
                throw new Exception("Engine wurde noch nicht initialisiert");
            }
        }
        #endregion
    }
}
