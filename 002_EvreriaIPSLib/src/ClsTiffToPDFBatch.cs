/*
 * Runs a background loop that scans a folder tree under the common application data folder for
 * .tif files. Each one is OCRed with the FineReader engine, a PDF with the recognized text is
 * written beside it, and the image is then renamed to .tuff so later scans skip it. Start launches
 * the worker thread and Stop clears the shared run flag, which both the per-image and the per-page
 * loops poll. For each image, pages are prepared into one temp folder and their layouts saved to
 * another. The engine's exporter then calls back into this object through the page interface
 * members to fetch each page's image and layout. Progress accumulates as text that callers can
 * read while the worker runs.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;
using System.Reflection;
using System.IO;
using FREngine;


namespace Evreria.IPSLib
{
    public class ClsTiffToPDFBatch : IRecognizedPages
    {
        /// <summary>
        /// Thin wrapper over the engine loader. Run treats any return value other than zero as
        /// failure.
        /// </summary>
        private static uint GetEngineObject(
         string devSN,
         string reserved1,
         string reserved2,
         ref IEngine engine) { return FREngine.EngineLoader.GetEngineObject(devSN, reserved1, reserved2, ref engine); }

        /// <summary>
        /// Created by Run on the worker thread. The page callbacks throw while it is still null.
        /// </summary>
        private IEngine mEngine = null;

        private Thread mThOCR = null;
        /// <summary>
        /// Image paths found in the current scan. The list is cleared and refilled on every pass of
        /// Run.
        /// </summary>
        private ArrayList mAlTIFs = null;
        /// <summary>
        /// Prepared page file paths of the image being converted. OCRImg, CleanUp, Count and the
        /// exporter callbacks all read it, so it must stay set until the export ends.
        /// </summary>
        private StringsCollection mPageFiles = null;
        /// <summary>
        /// Passed by reference into each engine call for the current image.
        /// </summary>
        private documentInfo mDocInfo = null;

        /// <summary>
        /// Starts as the root work folder. The constructor derives the two temp folders from it,
        /// then turns it into the Images subfolder that is scanned.
        /// </summary>
        private string mImgPath = "";
        private string mDirTmpPages = "";
        private string mDirTmpLayouts = "";
        
        

        /// <summary>
        /// Polled by Run and OCRImg. Stop clears it, and so does Start before replacing a worker.
        /// </summary>
        private bool mRun = true;
        private int mCurrImage = 0;

        /// <summary>
        /// Whole log text so far. Every logged line is appended and it is never cleared.
        /// </summary>
        private string mProgressMsg = "";
        private string mLastProgressMsg = "";

        private bool mFastMode = true;

        /// <summary>
        /// Builds TmpPages, TmpLayouts and Images under an OCRTiffToPDF folder in the common
        /// application data folder, creating any that are missing. Only Images is scanned for
        /// input.
        /// </summary>
        public ClsTiffToPDFBatch()
        {
            mAlTIFs = new ArrayList();
            mImgPath = (Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar +
                                    @"OCRTiffToPDF").ToString();
            mDirTmpPages = mImgPath + Path.DirectorySeparatorChar + @"TmpPages";
            if (!System.IO.Directory.Exists(mDirTmpPages))
            {
                System.IO.Directory.CreateDirectory(mDirTmpPages);
            }
            mDirTmpLayouts = mImgPath + Path.DirectorySeparatorChar + @"TmpLayouts";
            if (!System.IO.Directory.Exists(mDirTmpLayouts))
            {
                System.IO.Directory.CreateDirectory(mDirTmpLayouts);
            }
            mImgPath = mImgPath + Path.DirectorySeparatorChar + @"Images";
            if (!System.IO.Directory.Exists(mImgPath))
            {
                System.IO.Directory.CreateDirectory(mImgPath);
            }
        }

        /// <summary>
        /// Erzeugt den Engine-String
        /// </summary>
        private string LoadDevSN()
        {
            return "<FINEREADER-DEVELOPER-SERIAL>";
        }

        public void Start()
        {
            // A worker that is still ending after Stop is waited for, so only one runs, and the
            // flag is set before the worker starts, so a Stop right after Start is kept.
            if (this.mThOCR != null)
            {
                this.mRun = false;
                this.mThOCR.Join();
            }
            this.mRun = true;
            ThreadStart lTh = new ThreadStart(this.Run);

            this.mThOCR = new Thread(lTh);
            this.mThOCR.Name = "OCRTiffToPDF";
            this.mThOCR.Start();
        }

        /// <summary>
        /// Worker body. It loads the engine once, then repeats scan, convert and rename until mRun
        /// is false, pausing two seconds after each pass.
        /// </summary>
        private void Run()
        {
            // Create an instance of the FineReader Document Engine.
            uint uRet = GetEngineObject(LoadDevSN(), null, null, ref mEngine);
            if (uRet != 0)
                throw new Exception("Error on creating the engine.");

            while (this.mRun)
            {
                this.Log("Collecting Images ... ");
                // Each pass rebuilds the list from disk. Converted images no longer end in .tif,
                // so only new ones are found.
                this.mAlTIFs.Clear();
                this.CollectImgs(this.mImgPath, true);
                this.Log(this.mAlTIFs.Count.ToString() + " Images found");
                this.Log("  ");

                int i = 0;
                while (i < this.mAlTIFs.Count)
                {
                    if (i == 0)
                    {
                        this.Log("OCRing Images ...");
                    }

                    // Exposed as CurrImage, so a caller can show progress as CurrImage of
                    // ImageCount.
                    mCurrImage = i;

                    try
                    {
                        this.OCRImg(this.mAlTIFs[i].ToString());
                    }
                    catch (Exception)
                    {
                        // OCRImg has logged the error; the image is renamed like the others, so
                        // the batch goes on and does not try it again.
                    }

                    // Checked after each image, so Stop takes effect between images (OCRImg also
                    // checks between pages). The stopped image is not renamed and is found again
                    // after the next Start. If its PDF was already written, OCRImg then skips it
                    // and it is renamed.
                    if (this.mRun == false)
                    {
                        this.Log("Abbruch durch Benutzer");
                        break;
                    }

                    // The file is renamed even when OCRImg skipped it because its PDF already
                    // existed, so such images are not found again. A ".tuff" left by an earlier
                    // image of the same name is replaced.
                    string lDone = Path.GetDirectoryName(this.mAlTIFs[i].ToString()) + Path.DirectorySeparatorChar +
                        Path.GetFileNameWithoutExtension(this.mAlTIFs[i].ToString()) + @".tuff";
                    if (File.Exists(lDone))
                        File.Delete(lDone);
                    File.Move(this.mAlTIFs[i].ToString(), lDone);

                    i += 1;
                }

                // Marks the pass as complete for CurrImage before the pause.
                mCurrImage = mAlTIFs.Count;

                System.Threading.Thread.Sleep(2000);
            }
        }

        public void Stop()
        {
            this.mRun = false;
            // Waits at most 500 ms, so the worker may still be sleeping or converting when Stop
            // returns. This is why Start joins any earlier thread before starting another.
            this.mThOCR.Join(500);

            this.Log("Beende Konvertierung ...");
            this.Log(" ");
        }

        /// <summary>
        /// Adds every .tif file of a folder, then recurses into each subfolder when pRecursive is
        /// true. Files of a folder are listed before those of its subfolders.
        /// </summary>
        private void CollectImgs(string pPath, bool pRecursive)
        {
            string[] lFiles = Directory.GetFiles(pPath, "*.tif");

            int i = 0;
            while (i < lFiles.Length)
            {
                mAlTIFs.Add(lFiles[i]);
                Log("  Image '" + lFiles[i] + "' added");
                ++i;
            }

            if (pRecursive)
            {
                string[] lDirs = Directory.GetDirectories(pPath);
                i = 0;
                while (i < lDirs.Length)
                {
                    CollectImgs(lDirs[i], true);
                    ++i;
                }
            }
        }
        
        /// <summary>
        /// Converts one image into a PDF of the same name in the same folder; for example,
        /// D:\in\a.tif gives D:\in\a.pdf. When that PDF already exists, the image is skipped.
        /// Otherwise the image is split into page files, each page is recognized and its layout
        /// saved, all pages are exported through this object's callbacks, and the temp files are
        /// deleted.
        /// </summary>
        public void OCRImg(string sImgPath)
        {
            try
            {
                string lPdfOut = Path.GetDirectoryName(sImgPath) + Path.DirectorySeparatorChar + 
                                    Path.GetFileNameWithoutExtension(sImgPath) + ".pdf";

                if (File.Exists(lPdfOut))
                {
                    Log("    File " + lPdfOut + " existiert bereits.");
                    return;
                }

                Log("  OCRing Image '" + sImgPath + "' ...");

                // Writes one file per page into TmpPages and returns their paths. These replace
                // the previous image's list.
                this.mPageFiles = this.mEngine.PrepareImage(sImgPath, this.mDirTmpPages, null, -1, null, ref this.mDocInfo);
                DateTime lStart = DateTime.Now;

                int i = 0;
                while (i < this.mPageFiles.Count)
                {
                    DateTime t0 = DateTime.Now;

                    string lCurrFile = this.mPageFiles.Item(i);
                    // Each page is opened and analysed with picture detection off and table and
                    // orientation detection on. It is recognized as German, using the current
                    // FastMode setting.
                    ImageDocument lImgDoc = this.mEngine.PrepareAndOpenImage(this.mPageFiles.Item(i), null, null, ref this.mDocInfo);
                    Layout lLayout = this.mEngine.CreateLayout();
                    PageAnalysisParams lPageAnalysisParams = this.mEngine.CreatePageAnalysisParams();
                    lPageAnalysisParams.DetectPictures = false;
                    lPageAnalysisParams.DetectTables = true;
                    lPageAnalysisParams.DetectOrientation = true;

                    RecognizerParams lRecognizerParams = this.mEngine.CreateRecognizerParams();
                    lRecognizerParams.FastMode = this.mFastMode;
                    lRecognizerParams.SetPredefinedTextLanguage("German");

                    PageProcessingParams lPageProcessingParams = this.mEngine.CreatePageProcessingParams();
                    lPageProcessingParams.PageAnalysisParams = lPageAnalysisParams;
                    lPageProcessingParams.RecognizerParams = lRecognizerParams;

                    mEngine.AnalyzeAndRecognizePage(lImgDoc, lPageProcessingParams, lLayout, this.mDocInfo);
                    // Writes the page's changes back to its file, which get_ImageDocument opens
                    // again during the export.
                    lImgDoc.SaveModified();
                    lImgDoc = null;

                    // The layout is named after the page file, in TmpLayouts; for example, page
                    // file p1.tif gives p1.lay. get_Layout and CleanUp rebuild the same name.
                    lLayout.SaveToFile(
                        this.mDirTmpLayouts + Path.DirectorySeparatorChar + 
                        Path.GetFileNameWithoutExtension(this.mPageFiles.Item(i)) + ".lay");
                    lLayout = null;
                    lPageAnalysisParams = null;
                    lPageProcessingParams = null;
                    
                    // Engine analyser state is cleared after every page. The forced collection
                    // lets the runtime release the engine objects whose references were just
                    // dropped.
                    this.mEngine.CleanDocumentAnalyzer();

                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();

                    TimeSpan ts = DateTime.Now.Subtract(t0);
                    Log("    " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " - Page " + i.ToString() + ": " + ts.TotalSeconds.ToString() + " sec");

                    // A stop between pages deletes the page and layout files made so far and
                    // returns without writing a PDF.
                    if (this.mRun == false)
                    {
                        this.CleanUp();
                        return;
                    }

                    i += 1;
                }

                // Export settings: page image over recognized text, colours kept, pictures as
                // CCITT4 at resolution 300, and an author text ending in this assembly's version.
                PDFExportParams lPdfParams = this.mEngine.CreatePDFExportParams();
                lPdfParams.ExportMode = PDFExportModeEnum.PEM_ImageOnText;
                lPdfParams.KeepTextAndBackgroundColor = true;
                lPdfParams.PictureFormat = ExportPictureFormatEnum.EPF_CCITT4;
                lPdfParams.PictureResolution = 300;
                lPdfParams.Author = "dalsaria AG - OCRTiffToPDF (" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + ")";

                Exporter lExporter = this.mEngine.CreateExporter();
                // The exporter pulls every page from this object as the IRecognizedPages source,
                // using Count, get_ImageDocument, get_Layout and ReleasePage.
                lExporter.ExportPagesEx(FileExportFormatEnum.FEF_PDF, lPdfOut, 0, this, lPdfParams);

                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();

                // Temp files are removed after a finished export or a stop. When an exception
                // occurs, they stay in the temp folders.
                this.CleanUp();

                TimeSpan ts1 = DateTime.Now.Subtract(lStart);
                Log("  Time needed: " + ts1.TotalSeconds.ToString() + " sec == " + ts1.TotalMinutes.ToString() + " min");
                Log("  ");
            }
            catch(Exception err)
            {
                // Logs the message and rethrows. Run catches it and still renames the image, so it
                // is not retried.
                Log("++ Exception: " + err.Message);
                throw err;
            }
        }

        /// <summary>
        /// Deletes each page's layout file and prepared page file, skipping any that no longer
        /// exist. It works on the page list of the current image.
        /// </summary>
        private void CleanUp()
        {
            int i = 0;
            while (i < this.mPageFiles.Count)
            {
                if (File.Exists(this.mDirTmpLayouts + Path.DirectorySeparatorChar +
                                Path.GetFileNameWithoutExtension(this.mPageFiles.Item(i)) + ".lay"))
                {
                    File.Delete(this.mDirTmpLayouts + Path.DirectorySeparatorChar +
                                Path.GetFileNameWithoutExtension(this.mPageFiles.Item(i)) + ".lay");
                }

                if (File.Exists(this.mPageFiles.Item(i)))
                {
                    File.Delete(this.mPageFiles.Item(i));
                }
                i += 1;
            }
        }

        private void Log(string sMsg)
        {
            Log(sMsg, false);
        }

        /// <summary>
        /// Appends the message to the running log. A line break goes before it unless the log is
        /// empty or bNoNewLine is set. The message alone is also kept as the last one.
        /// </summary>
        private void Log(string sMsg, bool bNoNewLine)
        {
            if ((this.mProgressMsg != "") && (bNoNewLine == false))
                this.mProgressMsg = this.mProgressMsg + Environment.NewLine;

            this.mProgressMsg = this.mProgressMsg + sMsg;
            this.mLastProgressMsg = sMsg;
        }


        /// <summary>
        /// Called by the exporter after a page. It only forces a collection, because no page
        /// objects are held here.
        /// </summary>
        public void ReleasePage(int iPage)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Reopens the prepared page file at index iPage of mPageFiles on each call.
        /// </summary>
        public ImageDocument get_ImageDocument(int iPage)
        {
            if (this.mEngine != null)
            {
                return this.mEngine.PrepareAndOpenImage(this.mPageFiles.Item(iPage), null, null, ref this.mDocInfo);
            }
            else
            {
                throw new Exception("Engine wurde noch nicht initialisiert.");
            }
        }
        
        /// <summary>
        /// Loads the layout that OCRImg saved for that page.
        /// </summary>
        public Layout get_Layout(int iPage)
        {
            if (this.mEngine != null)
            {
                Layout lLayout = this.mEngine.CreateLayout();
                lLayout.LoadFromFile(this.mDirTmpLayouts + "\\" + Path.GetFileNameWithoutExtension(this.mPageFiles.Item(iPage)) + ".lay");
                return lLayout;
            }
            else
            {
                throw new Exception("Engine wurde noch nicht initialisiert.");
            }
        }

        /// <summary>
        /// Page count reported to the exporter. It is 0 before the first image is prepared.
        /// </summary>
        public int Count
        {
            get
            {
                if (mPageFiles != null)
                {
                    return mPageFiles.Count;
                }

                return 0;
            }
        }

        /// <summary>
        /// OCRImg reads this for each page, so a change while the worker runs takes effect from the
        /// next page.
        /// </summary>
        public bool FastMode
        {
            get { return this.mFastMode; }
            set { this.mFastMode = value; }
        }

        /// <summary>
        /// Size of the current scan's list. It drops to 0 when Run clears the list at the start of
        /// each pass.
        /// </summary>
        public int ImageCount
        {
            get { return this.mAlTIFs.Count; }
        }

        public int CurrImage
        {
            get { return mCurrImage; }
        }

        public string ProgressMsg
        {
            get { return mProgressMsg; }
        }

        public string LastProgressMsg
        {
            get { return mLastProgressMsg; }
        }
    }
}
