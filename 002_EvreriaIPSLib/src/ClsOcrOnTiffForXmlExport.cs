using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Evreria.IPSLib
{
    /// <summary>
    /// Abbyy: FREngine.IRecognizedPages implementieren
    /// </summary>
    public class ClsOcrOnTiffForXmlExport : FREngine.IRecognizedPages, IDisposable
    {
        #region Members
        
        private bool mDisposed = false;

        /// <summary>
        /// Objektreferenz des Rekorgnition-Servers
        /// </summary>
        private FREngine.IEngine mEngine = null;

        /// <summary>
        /// Die Einzelseiten eines zu verarbeitenden TIF-Bildes
        /// </summary>
        private FREngine.StringsCollection mPageFiles = null;

        /// <summary>
        /// Dateiinfos eines zu verarbeitenden TIF-Bildes
        /// </summary>
        private FREngine.documentInfo mDocInfo = null;

        /// <summary>
        /// Verzeichnis, in welchem die geteilten und preprocessierten TIF- Dateien verbleiben
        /// </summary>
        private string mDirTmpPages = "";

        /// <summary>
        /// Verzeichnis, in welchem die geteilten Layout-Dateien verbleiben
        /// </summary>
        private string mDirTmpLayouts = "";

        /// <summary>
        /// Fortschrittsnachricht während des OCR
        /// </summary>
        private string mProgressMsg = "";

        /// <summary>
        /// Fortschrittsnachricht der letzten Aktion
        /// </summary>
        private string mLastProgressMsg = "";

        /// <summary>
        /// Schneller OCR?
        /// </summary>
        private bool mFastMode = true;

        /// <summary>
        /// Sollen die XML-Daten mit Zeicheninformationen durchsetzt werden?
        /// </summary>
        private bool mWriteCharAttributes = false;
        /// <summary>
        /// Sollen die XML-Daten mit Formatierungsinformationen durchsetzt werden?
        /// </summary>
        private bool mWriteCharFormatting = false;

        /// <summary>
        /// Alle verfügbaren Sprachen, für die ein OCRing versucht wird
        /// </summary>
        private string[] mAllSelectedLanguages;

        /// <summary>
        /// De- /Aktivieren des OCR-Skew-Correction-Verfahrens
        /// </summary>
        private bool mCorrectSkew = true;

        #endregion

        #region Properties

        /// <summary>
        /// Gibt die Anzahl der gefundenen Einzelseiten im verwendeten TIF-Dokument wieder
        /// </summary>
        public int Count
        {
            get
            {
                // Returns 0 until OCRImg has split an image.
                if (mPageFiles != null)
                    return mPageFiles.Count;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Fast-Modus des OCR-Systems an/ausschalten
        /// </summary>
        public bool FastMode
        {
            get { return mFastMode; }
            set { mFastMode = value; }
        }

        /// <summary>
        /// Fortschrittsnachricht während des OCR
        /// </summary>
        public string ProgressMsg
        {
            get
            {
                return mProgressMsg;
            }
        }

        /// <summary>
        /// Fortschrittsnachricht des letzten OCR-Schritts
        /// </summary>
        public string LastProgressMsg
        {
            get
            {
                return mLastProgressMsg;
            }
        }

        /// <summary>
        /// Image-Deskew mit durchführen?
        /// </summary>
        public bool CorrectSkew
        {
            get { return mCorrectSkew; }
            set { mCorrectSkew = value; }
        }

        /// <summary>
        /// Sollen die XML-Daten mit Zeicheninformationen durchsetzt werden?
        /// </summary>
        public bool WriteCharAttributes
        {
            get { return mWriteCharAttributes; }
            set { mWriteCharAttributes = value; }
        }
        /// <summary>
        /// Sollen die XML-Daten mit Formatierungsinformationen durchsetzt werden?
        /// </summary>
        public bool WriteCharFormatting
        {
            get { return mWriteCharFormatting; }
            set { mWriteCharFormatting = value; }
        }

        /// <summary>
        /// Alle verfügbaren Sprachen, für die ein OCRing versucht wird
        /// </summary>
        public string[] AllSelectedLanguages
        {
            get { return mAllSelectedLanguages; }
            set { mAllSelectedLanguages = value; }
        }

        #endregion

        #region Runtime Init

        /// <summary>
        /// Fills the engine reference through the ref parameter. The return value is checked
        /// against 0 in InitRuntime.
        /// </summary>
        private static uint GetEngineObject(
        string devSN, 
        string reserved1, 
        string reserved2, 
        ref FREngine.IEngine engine) { return FREngine.EngineLoader.GetEngineObject(devSN, reserved1, reserved2, ref engine); }

        #endregion

        #region Init and Cleanup

        /// <summary>
        /// Legt die Ordner für temporäre Dateien an
        /// </summary>
        public ClsOcrOnTiffForXmlExport()
        {
            //Wenn noch nicht vorhanden, einen Ordner für temp. Dateien anlegen lassen
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + Path.DirectorySeparatorChar + "OCRTiffToPDF";
            // Fixed folder names below CommonApplicationData, so every instance uses the same
            // TmpPages and TmpLayouts folders. Existing folders are reused.
            mDirTmpPages = dir + Path.DirectorySeparatorChar + "TmpPages";
            if (!Directory.Exists(mDirTmpPages))
                Directory.CreateDirectory(mDirTmpPages);

            mDirTmpLayouts = dir + Path.DirectorySeparatorChar + "TmpLayouts";
            if (!Directory.Exists(mDirTmpLayouts))
                Directory.CreateDirectory(mDirTmpLayouts);
        }
        /// <summary>
        /// Liefert die Seriennummer, damit der Client sie nicht angeben muss
        /// </summary>
        /// <returns>Seriennummer</returns>
        private string LoadDevSN()
        {
            return "YOUR-ENGINE-SERIAL-NUMBER";
        }

        #endregion

        #region OCR and Image-Export

        /// <summary>
        /// Image per OCR erkennen und als XML exportieren
        /// </summary>
        /// <param name="sImgPath">Das zu verarbeitende Tif-Bild</param>
        /// <returns>Der Name der XML-Datei</returns>
        public string OCRImg(string sImgPath)
        {
            //---Positions Reference für Exception-Handling (das LineNr und Method nicht mehr so eindeutig ist, wegen Anonymen Methoden und LINQ-Ausdrücken)
            String tStep = "Start";

            try
            {
                Log("Beginne Extraktion ...");

                string sXmlFileName = ""; //Ausgabe-Dateiname bestimmen
                // The Path methods can throw on illegal characters in the path. The fallback
                // builds the name from a cleaned path, and only that branch sets tStep.
                try
                {
                    sXmlFileName = Path.Combine(Path.GetDirectoryName(sImgPath),
                        Path.GetFileNameWithoutExtension(sImgPath) + ".Xml");

                }
                catch
                {
                    tStep = "RemoveIllegalFileChars";
                    sXmlFileName =
                        Path.Combine(Path.GetDirectoryName(ClsPathTools.RemoveIllegalFileChars(sImgPath)),
                            Path.GetFileNameWithoutExtension(ClsPathTools.RemoveIllegalFileChars(sImgPath)) + ".Xml");
                }

                // An existing XML file short-circuits the whole run: no OCR, no temp files, and
                // the existing name is returned unchanged.
                if (File.Exists(sXmlFileName))
                {
                    Log("    File " + sXmlFileName + " already exists");
                    return sXmlFileName;
                }

                Log("  OCRing Image '" + sImgPath + "' ...");

                FREngine.PrepareImageMode prepImageMode;

                try
                {
                    // InitRuntime must have run first. If mEngine is still null, the call below
                    // throws, and the catch wraps it with the step "PrepareImageMode".
                    tStep = "PrepareImageMode";
                    //Vorbereitung: Deskewing
                    prepImageMode = mEngine.CreatePrepareImageMode();
                    prepImageMode.CorrectSkew = mCorrectSkew;

                    tStep = "initialize abbyy engine and prepare image";
                    // Splits the TIFF into one file per page under mDirTmpPages. Count, the page
                    // loop, get_ImageDocument, get_Layout and CleanUp all index this collection,
                    // 0-based.
                    mPageFiles = mEngine.PrepareImage(sImgPath, mDirTmpPages, prepImageMode, -1, null, ref mDocInfo);

                }
                catch (System.Exception ex)
                {
                    throw new Evreria.Exceptions.ClsExplicitException(ex, ClsIpsGlobal.Rm.GetMessage("InitializeAbbyyEngineFailed"), tStep);
                }

                //Seite für Seite OCRen
                DateTime dtStart = DateTime.Now;
                // The elapsed time measured from here covers the page loop, the export and
                // CleanUp.
                for (int i = 0; i < mPageFiles.Count; i++)
                {
                    DateTime now = DateTime.Now;
                    string sImgFileName = mPageFiles.Item(i);

                    #region OCR

                    FREngine.ImageDocument imageDocument = mEngine.PrepareAndOpenImage(mPageFiles.Item(i), null, null, ref mDocInfo);

                    FREngine.Layout layout = mEngine.CreateLayout();
                    FREngine.PageAnalysisParams pageAnParams = mEngine.CreatePageAnalysisParams();
                    // Picture detection is off and table detection is on for every page; these
                    // settings are rebuilt per page.
                    pageAnParams.DetectPictures = false;
                    pageAnParams.DetectTables = true;

                    //Optinal: Ausrichtung ermitteln
                    pageAnParams.DetectOrientation = true;

                    //Erkennung: 
                    FREngine.RecognizerParams recognizerParams = mEngine.CreateRecognizerParams();
                    // FastMode is true by default, so recognition runs in fast mode unless a
                    // caller turns it off.
                    recognizerParams.FastMode = mFastMode;
                    if (mAllSelectedLanguages != null && mAllSelectedLanguages.Length > 0)
                    {
                        // Joins the names with commas, e.g. {"German","English"} gives
                        // "German,English,", and the trailing comma is then cut off. A null or
                        // empty array falls through to the culture default.
                        String allLangs = "";
                        foreach (string s in mAllSelectedLanguages)
                        {
                            allLangs += s + ",";
                        }
                        if (allLangs.EndsWith(",")) allLangs = allLangs.Substring(0, allLangs.Length - 1);
                        recognizerParams.SetPredefinedTextLanguage(allLangs);
                    }
                    else
                    {
                        //Default-Language: abhängig von den Culture-Settings (Deutsch, sonst Englisch)
                        if (System.Threading.Thread.CurrentThread.CurrentCulture.ToString().ToLower().IndexOf("de") > -1)
                            recognizerParams.SetPredefinedTextLanguage("German");
                        else
                            recognizerParams.SetPredefinedTextLanguage("English");
                    }

                    //Text- und Auszeichnungs-Erkennung
                    FREngine.PageProcessingParams pageProcParams = mEngine.CreatePageProcessingParams();
                    pageProcParams.PageAnalysisParams = pageAnParams;
                    pageProcParams.RecognizerParams = recognizerParams;
                    // Layout analysis and recognition run in one engine call and fill the freshly
                    // created layout.
                    mEngine.AnalyzeAndRecognizePage(imageDocument, pageProcParams, layout, mDocInfo);

                    //Layout mit Analyse- und OCR-Ergebnissen abspeichern
                    imageDocument.SaveModified(); imageDocument = null;
                    // The .lay name is the page file name with its extension swapped. get_Layout
                    // and CleanUp rebuild the same name, so all three must change together.
                    layout.SaveToFile(mDirTmpLayouts + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(mPageFiles.Item(i)) + ".lay");
                    layout = null;

                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    #endregion

                    TimeSpan te = DateTime.Now.Subtract(now);
                    // Logs the elapsed time for one page, e.g. "Page 0: 2.5 sec". Pages are
                    // numbered from 0 here.
                    Log("    " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " - Page " + i + ": " + te.TotalSeconds + " sec");
                }

                //XML: Export immer für alle Seiten am Stück
                FREngine.XMLExportParams par = mEngine.CreateXMLExportParams();
                // Both XML options default to false, so the export carries no per-character
                // attributes or formatting unless a caller enables them.
                par.WriteCharAttributes = mWriteCharAttributes;
                par.WriteCharFormatting = mWriteCharFormatting;

                var doc = mEngine.CreateExporter();

                //Exportieren aller Seiten in eine XML Datei mit den Abbyy-eigenen Tags
                doc.ExportPagesEx(FREngine.FileExportFormatEnum.FEF_XML, sXmlFileName, 0, this, par);

                GC.Collect();
                GC.WaitForPendingFinalizers();

                //Die Zwischenablage löschen: Sämtliche Layout-Dateien
                CleanUp();

                TimeSpan t = DateTime.Now.Subtract(dtStart);
                // Covers all pages but not the XML export setup before the loop, e.g. 90 s is
                // logged as "90 sec == 1.5 min".
                Log("  Time needed: " + t.TotalSeconds + " sec == " + t.TotalMinutes + " min");
                Log("  ");
                Log("Extraction finished");
                Log(" ");
                return sXmlFileName;
            }
            catch (Evreria.Exceptions.ClsExplicitException ote)
            {
                // Exceptions from the engine setup already carry their step. They are wrapped
                // again without a new message.
                throw new Evreria.Exceptions.ClsExplicitException(ote);
            }
            catch (Evreria.Exceptions.ClsException ote)
            {
                throw new Evreria.Exceptions.ClsException(ote, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), tStep);
            }
            catch (System.Exception oex)
            {
                // Only exceptions outside the project's own types reach the log before being
                // rethrown.
                Log("Exception: " + oex.Message);
                throw oex;
            }
            finally
            {
                // The split pages and layouts of this run are also deleted when it fails.
                if (mPageFiles != null) CleanUp();
            }
        }

        /// <summary>
        /// Die Zwischenablage löschen: Sämtliche Layout-Dateien
        /// </summary>
        private void CleanUp()
        {
            // Deletes the .lay file and the split image of each page. mPageFiles itself is kept,
            // so Count still reports the old page count afterwards.
            for (int i = 0; i < mPageFiles.Count; i++)
            {
                if (File.Exists(mDirTmpLayouts + Path.DirectorySeparatorChar + "" + Path.GetFileNameWithoutExtension(mPageFiles.Item(i)) + ".lay"))
                {
                    File.Delete(mDirTmpLayouts + Path.DirectorySeparatorChar + "" + Path.GetFileNameWithoutExtension(mPageFiles.Item(i)) + ".lay");
                }
                //Die Bild-Dateien der 0-basierten Image-Datei-Aufteilung
                if (File.Exists(mPageFiles.Item(i)))
                {
                    File.Delete(mPageFiles.Item(i));
                }
            }
        }

        /// <summary>
        /// Schreibt eine Meldung in die Protokollausgabe
        /// </summary>
        /// <param name="sMsg">Die zu protokollierende Nachricht</param>
        private void Log(string sMsg)
        {
            Log(sMsg, false);
        }
        /// <summary>
        /// Schreibt eine Meldung in die Protokollausgabe
        /// </summary>
        /// <param name="sMsg">Die zu protokollierende Nachricht</param>
        /// <param name="bNoNewLine">Neue Zeile wird ausgelassen?</param>
        private void Log(string sMsg, bool bNoNewLine)
        {
            // A newline goes only between messages, never before the first one. With bNoNewLine
            // the text is appended to the current line.
            if (mProgressMsg != "" && !bNoNewLine)
            {
                mProgressMsg += Environment.NewLine;
            }

            mProgressMsg += sMsg;
            // Holds only the most recent message, whatever bNoNewLine is.
            mLastProgressMsg = sMsg;
        }
        /// <summary>
        /// Protokollausgabe löschen
        /// </summary>
        public void ClearLog()
        {
            // mLastProgressMsg is left as it is.
            mProgressMsg = "";
        }

        #endregion

        #region IRecognizedPages Members

        /// <summary>
        /// Gibt eine Seite frei
        /// </summary>
        /// <param name="iPage">gewünschte Seite (0-basiert)</param>
        public void ReleasePage(int iPage)
        {
            // The page index is not used. Every call forces a full collection so that COM wrappers
            // of finished pages can be released.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Die Bilddatei einer Seite öffnen
        /// </summary>
        /// <param name="iPage">gewünschte Seite (0-basiert)</param>
        /// <returns>Bilddatei</returns>
        public FREngine.ImageDocument get_ImageDocument(int iPage)
        {
            //---Positions Reference für Exception-Handling (das LineNr und Method nicht mehr so eindeutig ist, wegen Anonymen Methoden und LINQ-Ausdrücken)
            String tStep = "Start";

            try
            {
                if (mEngine == null)
                    throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "mEngine"), tStep);

                // Opens the page image again from its split file on each request. iPage must lie
                // in 0..Count-1.
                return mEngine.PrepareAndOpenImage(mPageFiles.Item(iPage), null, null, ref mDocInfo);

            }
            catch (Evreria.Exceptions.ClsExplicitException ote)
            {
                throw new Evreria.Exceptions.ClsException(ote);
            }
            catch (System.Exception oex)
            {
                throw new Evreria.Exceptions.ClsException(oex, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), tStep);
            }
        }

        /// <summary>
        /// Das gespeicherte Layout einer Seite laden
        /// </summary>
        /// <param name="iPage">gewünschte Seite (0-basiert)</param>
        /// <returns>Die Ocr-Seite aus der ".lay"-Datei</returns>
        public FREngine.Layout get_Layout(int iPage)
        {
            //---Positions Reference für Exception-Handling (das LineNr und Method nicht mehr so eindeutig ist, wegen Anonymen Methoden und LINQ-Ausdrücken)
            String tStep = "Start";

            try
            {
                if (mEngine == null)
                    throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "mEngine"), tStep);

                FREngine.Layout layout = mEngine.CreateLayout();
                // Relies on the .lay file written during OCRImg for this page index. It fails once
                // CleanUp has run.
                layout.LoadFromFile(mDirTmpLayouts + "\\" + Path.GetFileNameWithoutExtension(mPageFiles.Item(iPage)) + ".lay");
                return layout;

            }
            catch (Evreria.Exceptions.ClsExplicitException ote)
            {
                throw new Evreria.Exceptions.ClsException(ote);
            }
            catch (System.Exception oex)
            {
                throw new Evreria.Exceptions.ClsException(oex, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), tStep);
            }
        }

        /// <summary>
        /// Den FREngine-Runtime starten und init.
        /// </summary>
        public void InitRuntime()
        {
            //---Positions Reference für Exception-Handling (das LineNr und Method nicht mehr so eindeutig ist, wegen Anonymen Methoden und LINQ-Ausdrücken)
            String tStep = "Start";

            try
            {
                string snum = LoadDevSN();

                //--Start-Process
                uint oEngLoadResult = GetEngineObject(snum, null, null, ref mEngine);

                // Any nonzero result counts as failure, and the code is passed into the message
                // text.
                if (oEngLoadResult != 0)
                    throw new Evreria.Exceptions.ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("CreatingOcrEngineFailed", oEngLoadResult), tStep);

            }
            catch (Evreria.Exceptions.ClsExplicitException ote)
            {
                throw new Evreria.Exceptions.ClsException(ote);
            }
            catch (System.Exception oex)
            {
                throw new Evreria.Exceptions.ClsException(oex, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), tStep);
            }
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Speicherbereinigung
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Die Engine-Ressourcen freigeben
        /// </summary>
        /// <param name="disposing">Bereinigung einleiten</param>
        private void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls, or Dispose followed by the finalizer, do the
            // work only once.
            if (!mDisposed)
            {
                // Only the document analyzer is cleaned. The engine reference and the temp folders
                // are kept.
                if (mEngine != null)
                    mEngine.CleanDocumentAnalyzer();

                mDisposed = true;
            }
        }

        /// <summary>
        /// Finalizer
        /// </summary>
        ~ClsOcrOnTiffForXmlExport()
        {
            Dispose(false);
        }

        #endregion
    }
}
