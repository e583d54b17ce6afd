/*
 * Builds a PDF/A document from page images, judges whether a page image is blank, converts an
 * image to a Group 4 TIFF and maps millimetre points to pixels. The blank-page path loads an image
 * from a file or a stream into a new, unlocked ImagXpress instance. It hands the image with a
 * Processor to IsImageEmpty, which rotates, optionally binarizes and filters the image, measures
 * the black share per zone and places the result against a line. All objects are disposed
 * afterwards. Each method records its current stage in sMethod so wrapped exceptions name where
 * they failed.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using LuraTech.Imaging;
using LuraTech.Imaging.ImageTypes;
using LuraTech.PDF;
using Evreria.Logging;
using Evreria.Messages;
using Evreria.Exceptions;
using Accusoft.ImagXpressSdk;

namespace Evreria.IPSLib
{
    public partial class ClsPage
    {
        /// <summary>
        /// Each input is opened through System.Drawing.Bitmap, so any format it reads is accepted.
        /// The output is written with File.Create, which replaces an existing file. An empty array
        /// passes every check and exports a document without pages; in that case pCompression and
        /// both segmentation strings are only checked for being non-empty, because their values are
        /// first examined inside the page loop.
        /// </summary>
        public void ConvertTIFFsJPGsToPDF_A(
                string[] pFileNames,
                string pPdf_A_File,
                string pSegmentationForegrund,
                string pSegmentationBackgroud,
                string pCompression,
                long pPDFLic1,
                long pPDFLic2,
                long pJBIG2_1,
                long pJBIG2_2
            )
        {
            // sMethod names the stage reached so far; the catch blocks at the end put it into the
            // wrapping exception so a failure reports where it happened.
            string sMethod = "Start";

            try
            {
                if (pFileNames == null)
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileNames"), sMethod);
                if (string.IsNullOrEmpty(pPdf_A_File))
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pPdfFile"), sMethod);
                if (string.IsNullOrEmpty(pSegmentationForegrund))
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pSegmentationForegrund"), sMethod);
                if (string.IsNullOrEmpty(pSegmentationBackgroud))
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pSegmentationBackgroud"), sMethod);
                if (string.IsNullOrEmpty(pCompression))
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pCompression"), sMethod);

                sMethod = "check files";

                // Every path is checked before any licence or document object is made, so one
                // empty or missing entry stops the call before anything is written.
                for (int iFile = 0; iFile < pFileNames.Length; iFile++)
                {
                    if (string.IsNullOrEmpty(pFileNames[iFile]))
                        throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileNames"), sMethod);
                    if (!File.Exists(pFileNames[iFile]))
                        throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("FileNotExists", pFileNames[iFile]), sMethod);
                }

                sMethod = "set lisence";

                PDFLicense pdfLicense = null;
                PDFDocument doc = null;
                try
                {
                    sMethod = "new PDFLicense";
                    // The long licence values are cast to uint without overflow checks. The JBIG2
                    // add-on licence is set only when pCompression is JBIG2 in any letter case,
                    // which matches the lower-case jbig2 case of the switch below.
                    pdfLicense = new PDFLicense((uint)pPDFLic1, (uint)pPDFLic2);
                    if (pCompression.ToUpper() == "JBIG2")
                        pdfLicense.SetJBIG2AddonLicense((uint)pJBIG2_1, (uint)pJBIG2_2);

                    sMethod = "new pdf document";
                    doc = new PDFDocument(pdfLicense);
                }
                catch (System.Exception exc)
                {
                    // Any failure while building the licence or the document is reported as a
                    // licensing failure together with the stage that was reached.
                    throw new ClsExplicitException(exc, ClsIpsGlobal.Rm.GetMessage("LuraTechLicensingFailed"), sMethod);
                }

                doc.SetCompressProperty(CompressProperty.COMPRESS_USE_JBIG2_GLOBAL_FILE_FORMAT, (uint)(1)); //Globale Dictionaries benötigt für PDF-A-1

                for (int iFile = 0; iFile < pFileNames.Length; iFile++)
                {
                    sMethod = "new Bitmap";
                    // A Bitmap and a LuraImage8 are created for each file and disposed right after
                    // AddPage, so only one page image is held at a time.
                    Bitmap bmpSource = new Bitmap(pFileNames[iFile]);
                    LuraImage8 oImg = new LuraImage8(bmpSource);
                    doc.SetCompressProperty(CompressProperty.COMPRESS_ROTATE_IMAGE, (uint)(2));//Auf 1° genau drehen


                    //Kompression
                    sMethod = "set compression";

                    // The page image type is chosen from the lower-cased name. fax_g4 and jbig2
                    // are accepted, and anything else throws on the first page. The same value is
                    // set again before every page.
                    switch (pCompression.ToLower())
                    {

                        //B/W
                        case "fax_g4":
                            doc.SetCompressProperty(CompressProperty.COMPRESS_IMAGE_TYPE, (uint)(3));
                            break;
                        case "jbig2":
                            doc.SetCompressProperty(CompressProperty.COMPRESS_IMAGE_TYPE, (uint)(8));
                            break;
                        default:
                            throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("UnknownCompression", pCompression), sMethod);
                    }

                    // Segmentation types, subsampling, JPEG quality, the PDF/A-1 flag and
                    // SetPdfAConform apply to the whole document, so they are set once, before the
                    // first page is added, and later pages reuse them.
                    if (iFile == 0)
                    {
                        // jpeg2000, jpeg and none pick the background layer type after
                        // lower-casing; any other name throws with the UnknownSegmantation
                        // message.
                        switch (pSegmentationBackgroud.ToLower())
                        {
                            case "jpeg2000":
                                doc.SetCompressProperty(CompressProperty.COMPRESS_BACKGROUND_IMAGE_TYPE, (uint)(9));
                                break;
                            case "jpeg":
                                doc.SetCompressProperty(CompressProperty.COMPRESS_BACKGROUND_IMAGE_TYPE, (uint)(6));
                                break;
                            case "none":
                                doc.SetCompressProperty(CompressProperty.COMPRESS_BACKGROUND_IMAGE_TYPE, (uint)(0));
                                break;
                            default:
                                throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("UnknownSegmantation", pSegmentationBackgroud), sMethod);
                        }

                        doc.SetCompressProperty(CompressProperty.COMPRESS_BACKGROUND_SUBSAMPLE, (uint)(3));
                        doc.SetCompressProperty(CompressProperty.COMPRESS_BACKGROUND_JPEG_QUALITY, (uint)(60));


                        switch (pSegmentationForegrund.ToLower())
                        {
                            case "jpeg2000":
                                doc.SetCompressProperty(CompressProperty.COMPRESS_FOREGROUND_IMAGE_TYPE, (uint)(9));
                                break;
                            case "jpeg":
                                doc.SetCompressProperty(CompressProperty.COMPRESS_FOREGROUND_IMAGE_TYPE, (uint)(6));
                                break;
                            case "none":
                                doc.SetCompressProperty(CompressProperty.COMPRESS_FOREGROUND_IMAGE_TYPE, (uint)(0));
                                break;
                            default:
                                throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("UnknownSegmantation", pSegmentationForegrund), sMethod);
                        }
                        doc.SetCompressProperty(CompressProperty.COMPRESS_FOREGROUND_SUBSAMPLE, (uint)(3));
                        doc.SetCompressProperty(CompressProperty.COMPRESS_FOREGROUND_JPEG_QUALITY, (uint)(60));

                        // The value read back here is the one the jpeg2000 cases set, so the
                        // PDF/A-1 flag is set only when at least one layer uses jpeg2000; with
                        // jpeg or none for both layers this step sets nothing.
                        if (
                            doc.GetCompressProperty(CompressProperty.COMPRESS_FOREGROUND_IMAGE_TYPE) == 9 ||
                            doc.GetCompressProperty(CompressProperty.COMPRESS_BACKGROUND_IMAGE_TYPE) == 9
                           )
                        {
                            doc.SetCompressProperty(CompressProperty.COMPRESS_PDFA_1_ENABLED, (uint)(1));
                        }

                        sMethod = "SetPdfAConform";
                        // Called once, after all first-page compression properties are set and
                        // before the first AddPage.
                        doc.SetPdfAConform();
                    }

     
                    sMethod = "add image";
                    doc.AddPage(oImg);

                    oImg.Dispose();
                    oImg = null;
                    bmpSource.Dispose();
                    bmpSource = null;
                }

                // Export runs only after every page was added; the finally block disposes the
                // stream even when Export throws.
                FileStream fileSource = File.Create(pPdf_A_File);
                try
                {
                    doc.Export(fileSource);
                    fileSource.Close();
                }
                finally
                {
                    if (fileSource != null)
                        ((IDisposable)fileSource).Dispose();
                }
            }
            catch (ClsExplicitException exc)
            {
                //Weiterwurf, da Interpretation der Exception
                throw new ClsExplicitException(exc);
            }
            catch (ClsException exc)
            {
                // Library exceptions and system exceptions are wrapped with the generic unhandled
                // message and the stage name. ClsExplicitException is caught first and passed on
                // as its own type, so its own message is kept.
                throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), sMethod);
            }
            catch (System.Exception exc)
            {
                throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), sMethod);
            }
        }

        #region Empty Page

        /// <summary>
        /// Rewinds the stream, loads the image into a new ImagXpress instance and Processor, and
        /// measures it with IsImageEmpty without binarization. The three out values come straight
        /// from IsImageEmpty, and the result is the same dDistance &lt; 0 test it applies. The
        /// stream must support seeking and is not closed here.
        /// </summary>
        public bool IsEmpty(
                    System.IO.Stream pMediumStream,
                    ClsLogManager2 pLogMgr,
                    double dX0,
                    double dY0,
                    int iAnzahlZonenGesamtMinimum,
                    int iAnzahlZonenBreiteMinimum,
                    int iImageRandInPixel,
                    int iIntensivitaetDreckentfernung,
                    out double dSchwarzVerteilungDurchschnitt,
                    out double dSchwarzVerteilungAbweichungRelativZurVerteilung,
                    out double dDistance
                )
        {
            string sMethod = "Start";
            ImagXpress cIPress = null;
            ImageX cImageX1 = null;
            Processor cImageProcessor = null;
            try
            {

                if (pLogMgr != null)
                {
                    sMethod = "DebugLicensing";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("DebugLicensing")), ClsLogging.enEntryTyp.Debug);
                }

                sMethod = "Licensing";
                cIPress = new ImagXpress();
                // A new ImagXpress instance is created and unlocked on every call and disposed
                // before the method returns, so no licence state is kept between calls.
                cIPress.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);


                if (pLogMgr != null)
                {
                    sMethod = "LoadImage";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("LoadImage", "")), ClsLogging.enEntryTyp.Debug);
                }

                // Loading always starts at position 0, whatever position the caller left the
                // stream at; a stream that cannot seek throws here.
                pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);

                sMethod = "LoadImage";
                cImageX1 = ImageX.FromStream(cIPress, pMediumStream);

                if (pLogMgr != null)
                {
                    sMethod = "CreateImageProcessor";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("CreateImageProcessor")), ClsLogging.enEntryTyp.Debug);
                }
                sMethod = "Create image processor";
                cImageProcessor = new Processor(cIPress, cImageX1);

                if (pLogMgr != null)
                {
                    sMethod = "Disposing";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("Disposing")), ClsLogging.enEntryTyp.Debug);
                }
                // The measurement rotates and filters the image through this processor. The image
                // is not used again afterwards, because all three objects are disposed next.
                bool empty = IsImageEmpty(cImageX1, cImageProcessor, pLogMgr,
                                dX0,
                                dY0,
                                iAnzahlZonenGesamtMinimum,
                                iAnzahlZonenBreiteMinimum,
                                iImageRandInPixel,
                                iIntensivitaetDreckentfernung,
                                out dSchwarzVerteilungDurchschnitt,
                                out dSchwarzVerteilungAbweichungRelativZurVerteilung,
                                out dDistance
                                );
                cImageX1.Dispose();
                cImageProcessor.Dispose();
                cIPress.Dispose();

                // A negative distance means the measured point lies below the line set by dX0 and
                // dY0; see IsImageEmpty.
                return (dDistance < 0);



            }
            catch (ClsExplicitException exc)
            {
                // Errors that IsImageEmpty already wrapped as ClsExplicitException, such as a
                // failed Rotate or Median, are passed on as that type without the IsEmptyFailed
                // text.
                throw new ClsExplicitException(exc);
            }
            catch (ClsException exc)
            {
                // A stream has no file name, so the IsEmptyFailed message gets an empty argument,
                // and the stage name tells how far the call got.
                throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("IsEmptyFailed", ""), sMethod);
            }
            catch (System.Exception exc)
            {
                throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("IsEmptyFailed", ""), sMethod);
            }
            finally
            {
                // Also when loading or measuring fails.
                if (cImageProcessor != null) cImageProcessor.Dispose();
                if (cImageX1 != null) cImageX1.Dispose();
                if (cIPress != null) cIPress.Dispose();
            }
        }

        /// <summary>
        /// Same steps as the stream overload, but ImageX.FromFile reads the image from the path,
        /// and the path appears in the debug log and in error messages.
        /// </summary>
        public bool IsEmpty(
            string pFileName,
            ClsLogManager2 pLogMgr,
            double dX0,
            double dY0,
            int iAnzahlZonenGesamtMinimum,
            int iAnzahlZonenBreiteMinimum,
            int iImageRandInPixel,
            int iIntensivitaetDreckentfernung,
            out double dSchwarzVerteilungDurchschnitt,
            out double dSchwarzVerteilungAbweichungRelativZurVerteilung,
            out double dDistance
            )
        {
            string sMethod = "Start";
            ImagXpress cIPress = null;
            ImageX cImageX1 = null;
            Processor cImageProcessor = null;
            try
            {

                if (pLogMgr != null)
                {
                    sMethod = "DebugLicensing";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("DebugLicensing")), ClsLogging.enEntryTyp.Debug);
                }

                sMethod = "Licensing";
                cIPress = new ImagXpress();
                cIPress.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);


                if (pLogMgr != null)
                {
                    sMethod = "LoadImage";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("LoadImage", pFileName)), ClsLogging.enEntryTyp.Debug);
                }

                sMethod = "LoadImage";
                cImageX1 = ImageX.FromFile(cIPress, pFileName);

                if (pLogMgr != null)
                {
                    sMethod = "CreateImageProcessor";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("CreateImageProcessor")), ClsLogging.enEntryTyp.Debug);
                }
                sMethod = "Create image processor";
                cImageProcessor = new Processor(cIPress, cImageX1);

                if (pLogMgr != null)
                {
                    sMethod = "Disposing";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("Disposing")), ClsLogging.enEntryTyp.Debug);
                }
                bool empty = IsImageEmpty(cImageX1, cImageProcessor, pLogMgr,
                                dX0,
                                dY0,
                                iAnzahlZonenGesamtMinimum,
                                iAnzahlZonenBreiteMinimum,
                                iImageRandInPixel,
                                iIntensivitaetDreckentfernung,
                                out dSchwarzVerteilungDurchschnitt,
                                out dSchwarzVerteilungAbweichungRelativZurVerteilung,
                                out dDistance
                                );
                cImageX1.Dispose();
                cImageProcessor.Dispose();
                cIPress.Dispose();

                return (dDistance < 0);



            }
            catch (ClsExplicitException exc)
            {
                throw new ClsExplicitException(exc);
            }
            catch (ClsException exc)
            {
                // The file name goes into the error message when one was given; a null or empty
                // name is replaced by an empty string.
                if (string.IsNullOrEmpty(pFileName))
                    throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("IsEmptyFailed", ""), sMethod);
                else
                    throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("IsEmptyFailed", pFileName), sMethod);
            }
            catch (System.Exception exc)
            {
                if (string.IsNullOrEmpty(pFileName))
                    throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("IsEmptyFailed", ""), sMethod);
                else
                    throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("IsEmptyFailed", pFileName), sMethod);
            }
            finally
            {
                // Also when loading or measuring fails.
                if (cImageProcessor != null) cImageProcessor.Dispose();
                if (cImageX1 != null) cImageX1.Dispose();
                if (cIPress != null) cIPress.Dispose();
            }
        }
        /// <summary>
        /// When UseBinarize is true, the call goes to the IsImageEmpty overload that runs
        /// AutoBinarize before the median filter; false gives the same result as the file overload
        /// without this parameter.
        /// </summary>
        public bool IsEmpty(
                    string pFileName,
                    ClsLogManager2 pLogMgr,
                    double dX0,
                    double dY0,
                    int iAnzahlZonenGesamtMinimum,
                    int iAnzahlZonenBreiteMinimum,
                    int iImageRandInPixel,
                    int iIntensivitaetDreckentfernung,
                    out double dSchwarzVerteilungDurchschnitt,
                    out double dSchwarzVerteilungAbweichungRelativZurVerteilung,
                    out double dDistance,
                    bool UseBinarize
                    )
        {
            string sMethod = "Start";
            ImagXpress cIPress = null;
            ImageX cImageX1 = null;
            Processor cImageProcessor = null;
            try
            {

                if (pLogMgr != null)
                {
                    sMethod = "DebugLicensing";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("DebugLicensing")), ClsLogging.enEntryTyp.Debug);
                }

                sMethod = "Licensing";
                cIPress = new ImagXpress();
                cIPress.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);


                if (pLogMgr != null)
                {
                    sMethod = "LoadImage";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("LoadImage", pFileName)), ClsLogging.enEntryTyp.Debug);
                }

                sMethod = "LoadImage";
                cImageX1 = ImageX.FromFile(cIPress, pFileName);

                if (pLogMgr != null)
                {
                    sMethod = "CreateImageProcessor";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("CreateImageProcessor")), ClsLogging.enEntryTyp.Debug);
                }
                sMethod = "Create image processor";
                cImageProcessor = new Processor(cIPress, cImageX1);

                if (pLogMgr != null)
                {
                    sMethod = "Disposing";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("Disposing")), ClsLogging.enEntryTyp.Debug);
                }
                bool empty;
                if (UseBinarize)
                    empty = IsImageEmpty(cImageX1, cImageProcessor, pLogMgr,
                                            dX0,
                                            dY0,
                                            iAnzahlZonenGesamtMinimum,
                                            iAnzahlZonenBreiteMinimum,
                                            iImageRandInPixel,
                                            iIntensivitaetDreckentfernung,
                                            out dSchwarzVerteilungDurchschnitt,
                                            out dSchwarzVerteilungAbweichungRelativZurVerteilung,
                                            out dDistance,
                                            UseBinarize
                                           );
                else
                    empty = IsImageEmpty(cImageX1, cImageProcessor, pLogMgr,
                                            dX0,
                                            dY0,
                                            iAnzahlZonenGesamtMinimum,
                                            iAnzahlZonenBreiteMinimum,
                                            iImageRandInPixel,
                                            iIntensivitaetDreckentfernung,
                                            out dSchwarzVerteilungDurchschnitt,
                                            out dSchwarzVerteilungAbweichungRelativZurVerteilung,
                                            out dDistance
                                           );

                cImageX1.Dispose();
                cImageProcessor.Dispose();
                cIPress.Dispose();

                return (dDistance < 0);



            }
            catch (ClsExplicitException exc)
            {
                throw new ClsExplicitException(exc);
            }
            catch (ClsException exc)
            {
                if (string.IsNullOrEmpty(pFileName))
                    throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("IsEmptyFailed", ""), sMethod);
                else
                    throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("IsEmptyFailed", pFileName), sMethod);
            }
            catch (System.Exception exc)
            {
                if (string.IsNullOrEmpty(pFileName))
                    throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("IsEmptyFailed", ""), sMethod);
                else
                    throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("IsEmptyFailed", pFileName), sMethod);
            }
            finally
            {
                // Also when loading or measuring fails.
                if (cImageProcessor != null) cImageProcessor.Dispose();
                if (cImageX1 != null) cImageX1.Dispose();
                if (cIPress != null) cIPress.Dispose();
            }
        }

        /// <summary>
        /// Stream counterpart of the UseBinarize overload: the stream is rewound before loading,
        /// and error messages carry an empty name.
        /// </summary>
        public bool IsEmpty(
                    System.IO.Stream pMediumStream,
                    ClsLogManager2 pLogMgr,
                    double dX0,
                    double dY0,
                    int iAnzahlZonenGesamtMinimum,
                    int iAnzahlZonenBreiteMinimum,
                    int iImageRandInPixel,
                    int iIntensivitaetDreckentfernung,
                    out double dSchwarzVerteilungDurchschnitt,
                    out double dSchwarzVerteilungAbweichungRelativZurVerteilung,
                    out double dDistance,
                    bool UseBinarize
                )
        {
            string sMethod = "Start";
            ImagXpress cIPress = null;
            ImageX cImageX1 = null;
            Processor cImageProcessor = null;
            try
            {

                if (pLogMgr != null)
                {
                    sMethod = "DebugLicensing";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("DebugLicensing")), ClsLogging.enEntryTyp.Debug);
                }

                sMethod = "Licensing";
                cIPress = new ImagXpress();
                cIPress.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);


                if (pLogMgr != null)
                {
                    sMethod = "LoadImage";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("LoadImage", "")), ClsLogging.enEntryTyp.Debug);
                }

                // As in the other stream overload, a stream that was already read can be passed in
                // again because of this rewind.
                pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);

                sMethod = "LoadImage";
                cImageX1 = ImageX.FromStream(cIPress, pMediumStream);

                if (pLogMgr != null)
                {
                    sMethod = "CreateImageProcessor";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("CreateImageProcessor")), ClsLogging.enEntryTyp.Debug);
                }
                sMethod = "Create image processor";
                cImageProcessor = new Processor(cIPress, cImageX1);

                if (pLogMgr != null)
                {
                    sMethod = "Disposing";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("Disposing")), ClsLogging.enEntryTyp.Debug);
                }
                bool empty;
                if (UseBinarize)
                    empty = IsImageEmpty(cImageX1, cImageProcessor, pLogMgr,
                                            dX0,
                                            dY0,
                                            iAnzahlZonenGesamtMinimum,
                                            iAnzahlZonenBreiteMinimum,
                                            iImageRandInPixel,
                                            iIntensivitaetDreckentfernung,
                                            out dSchwarzVerteilungDurchschnitt,
                                            out dSchwarzVerteilungAbweichungRelativZurVerteilung,
                                            out dDistance,
                                            UseBinarize
                                           );
                else
                    empty = IsImageEmpty(cImageX1, cImageProcessor, pLogMgr,
                                            dX0,
                                            dY0,
                                            iAnzahlZonenGesamtMinimum,
                                            iAnzahlZonenBreiteMinimum,
                                            iImageRandInPixel,
                                            iIntensivitaetDreckentfernung,
                                            out dSchwarzVerteilungDurchschnitt,
                                            out dSchwarzVerteilungAbweichungRelativZurVerteilung,
                                            out dDistance
                                           );

                cImageX1.Dispose();
                cImageProcessor.Dispose();
                cIPress.Dispose();

                return (dDistance < 0);



            }
            catch (ClsExplicitException exc)
            {
                throw new ClsExplicitException(exc);
            }
            catch (ClsException exc)
            {
                throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("IsEmptyFailed", ""), sMethod);
            }
            catch (System.Exception exc)
            {
                throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("IsEmptyFailed", ""), sMethod);
            }
            finally
            {
                // Also when loading or measuring fails.
                if (cImageProcessor != null) cImageProcessor.Dispose();
                if (cImageX1 != null) cImageX1.Dispose();
                if (cIPress != null) cIPress.Dispose();
            }
        }

        /// <summary>
        /// Removes a border of iImageRandInPixel on each side and splits the rest into a grid of at
        /// least iAnzahlZonenGesamtMinimum zones. For each zone it measures the percentage of black
        /// among the pure black and pure white pixels, then compares the average with the mean
        /// absolute deviation relative to that average. The point (average, relative deviation) is
        /// placed against the line through (dX0, 0) and (0, dY0). dDistance is its signed
        /// perpendicular distance, and a negative value means empty. The caller owns pImage and
        /// pProcessor and disposes them.
        /// </summary>
        private bool IsImageEmpty(
            ImageX pImage,
            Processor pProcessor,
            ClsLogManager2 pLogMgr,
            double dX0,
            double dY0,
           int iAnzahlZonenGesamtMinimum,
            int iAnzahlZonenBreiteMinimum,
            int iImageRandInPixel,
            int iIntensivitaetDreckentfernung,
            out double dSchwarzVerteilungDurchschnitt,
            out double dSchwarzVerteilungAbweichungRelativZurVerteilung,
            out double dDistance
            )
        {
            string sMethod = "Start";

            try
            {

                sMethod = "Check height and width";

                // The border is taken off both sides. If fewer than 50 pixels would remain in
                // height or width, a warning is logged and the whole image is measured instead;
                // for example, a 120-pixel-wide image with a 40-pixel border leaves 40, so the
                // border becomes 0.
                if (pImage.ImageXData.Height - iImageRandInPixel - iImageRandInPixel < 50
                  || pImage.ImageXData.Width - iImageRandInPixel - iImageRandInPixel < 50)
                {
                    if (pLogMgr != null)
                        pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("WrnEmptyPageBorder", pImage.ImageXData.Height.ToString(), pImage.ImageXData.Width.ToString(), iImageRandInPixel), sMethod), ClsLogging.enEntryTyp.Warning);

                    iImageRandInPixel = 0; //Reset                    
                }


                int iHoehe;
                int iBreite;
                int iTMP;

                iHoehe = pImage.ImageXData.Height - iImageRandInPixel - iImageRandInPixel;
                iBreite = pImage.ImageXData.Width - iImageRandInPixel - iImageRandInPixel;
                // Landscape images are turned so the longer side is vertical, and the measured
                // sizes are swapped to match, so the grid code below always has iBreite <= iHoehe.
                // The border is the same on all four sides, so the zone offsets still fit the
                // turned image.
                if (iBreite > iHoehe)
                {
                    sMethod = "rotate";
                    iTMP = iHoehe;
                    iHoehe = iBreite;
                    iBreite = iTMP;

                    //Turns the image 90 degrees
                    try
                    {
                        if (pLogMgr != null)
                        {
                            sMethod = "RotateImage 90";
                            pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("RotateImage", pImage.Filename, 90)), ClsLogging.enEntryTyp.Debug);
                        }
                        pProcessor.Rotate(90);
                    }
                    catch (System.Exception exc)
                    {
                        // Library errors from Rotate are wrapped as ClsExplicitException, so the
                        // outer catch passes them on as that type rather than as an IsEmptyFailed
                        // error.
                        throw new ClsExplicitException(exc);
                    }

                }

                sMethod = "set width";
                int iAnzahlZonenBreite = iAnzahlZonenBreiteMinimum;

                while (true)
                {
                    // Zones are meant to be roughly square: the zone side is iBreite divided by
                    // the column count, and the rows needed to cover iHoehe are rounded up.
                    // Columns are added until columns times rows reach the minimum. Example: with
                    // iBreite 2000, iHoehe 2800, minimum 20 and start 3, 3 columns give side 666
                    // and 5 rows, 15 zones; 4 columns give side 500 and 6 rows, 24 zones, so the
                    // loop stops at 4.
                    if (Math.Ceiling((double)iHoehe / (double)(iBreite / iAnzahlZonenBreite)) * (double)iAnzahlZonenBreite >= (double)iAnzahlZonenGesamtMinimum)
                    {
                        break;
                    }
                    iAnzahlZonenBreite++;
                }


                // The row count comes from the required minimum, not from the square-zone
                // estimate. In the example ceil(20 / 4) = 5 rows, so the grid is 4 × 5 = 20 zones
                // and each zone is taller than it is wide.
                int iAnzahlZonenHoehe = (int)Math.Ceiling((double)iAnzahlZonenGesamtMinimum / (double)iAnzahlZonenBreite);

                sMethod = "remove noise";
                int i;

                if (pLogMgr != null)
                {
                    sMethod = "Median";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("Median", pImage.Filename)), ClsLogging.enEntryTyp.Debug);
                }
                // The median filter runs iIntensivitaetDreckentfernung times to remove specks
                // before counting; zero or a negative value skips it.
                for (i = 1; i <= iIntensivitaetDreckentfernung; i++)
                {
                    try
                    {
                        sMethod = "Median";
                        pProcessor.Median();
                    }
                    catch (System.Exception exc)
                    {
                        throw new ClsExplicitException(exc);
                    }
                }



                // Integer division sets the zone size, and the remainder pixels at the right and
                // bottom edges fall outside every zone. In the example the zones are 2000 / 4 =
                // 500 wide and 2800 / 5 = 560 high.
                int Quotient_RestBreite = iBreite / iAnzahlZonenBreite;
                int Quotient_RestHoehe = iHoehe / iAnzahlZonenHoehe;


                // Holds one percentage per zone, stored column by column at index column × rows +
                // row.
                double[] dSchwarzVerteilung = new double[iAnzahlZonenBreite * iAnzahlZonenHoehe];
                double SchwarzGesamt = 0;

                sMethod = "Area0";

                //Schwärzeanteil = AnzahlSchwarz/ (AnzahlSchwarz+AnzalWeiss)    
                //Denn die restlichen Piexel sind garantiert Grau 
                sMethod = "EnableArea";
                // EnableArea together with SetArea limits the processor's counting to one zone at
                // a time; the empty rectangle set first is replaced by each zone's rectangle in
                // the loop.
                pProcessor.EnableArea = true;
                RectangleF ImageArea = new RectangleF(0, 0, 0, 0);

                if (pLogMgr != null)
                {
                    sMethod = "SetArea";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("SetArea")), ClsLogging.enEntryTyp.Debug);
                }
                try
                {
                    sMethod = "Processor setarea 0";
                    pProcessor.SetArea(ImageArea);
                }
                catch (System.Exception exc)
                {
                    throw new ClsExplicitException(exc);
                }


                if (pLogMgr != null)
                {
                    sMethod = "SetAreaForZone";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("SetAreaForZone")), ClsLogging.enEntryTyp.Debug);
                }
                int iAktZoneFuerS1 = 1;
                for (int kZoneWidth = 0; kZoneWidth < iAnzahlZonenBreite; kZoneWidth++)
                {
                    for (int kZoneHeight = 0; kZoneHeight < iAnzahlZonenHoehe; kZoneHeight++)
                    {

                        // Zone origins start at the border offset and step by the zone size; with
                        // a 40-pixel border and 500 × 560 zones, the zone at column 1, row 2
                        // starts at (540, 1160).
                        int x = iImageRandInPixel + kZoneWidth * Quotient_RestBreite;
                        int y = iImageRandInPixel + kZoneHeight * Quotient_RestHoehe;


                        // The stage label carries the zone's origin and size, so an error in
                        // SetArea or ColorCount names the rectangle that was being measured.
                        sMethod = "Start Area (" + iAktZoneFuerS1.ToString() + ")" + x.ToString() + " " + y.ToString() + " " + Quotient_RestBreite.ToString() + " " + Quotient_RestHoehe.ToString();
                        ImageArea.X = x;
                        ImageArea.Y = y;
                        ImageArea.Width = Quotient_RestBreite;
                        ImageArea.Height = Quotient_RestHoehe;

                        try
                        {
                            pProcessor.SetArea(ImageArea);
                        }
                        catch (System.Exception exc)
                        {
                            throw new ClsExplicitException(exc);
                        }


                        // Only exact black (0,0,0) and exact white (255,255,255) pixels are
                        // counted, and all other colours are left out of the percentage. Example:
                        // 300 black and 2700 white pixels give 300 × 100 / 3000 = 10.
                        long AnzahlSchwarz = pProcessor.ColorCount(Color.FromArgb(0, 0, 0));
                        long AnzahlWeiss = pProcessor.ColorCount(Color.FromArgb(255, 255, 255));
                        dSchwarzVerteilung[kZoneWidth * iAnzahlZonenHoehe + kZoneHeight] =
                            ((double)AnzahlSchwarz) * 100 / ((double)(AnzahlSchwarz + AnzahlWeiss));
                        SchwarzGesamt = SchwarzGesamt + dSchwarzVerteilung[kZoneWidth * iAnzahlZonenHoehe + kZoneHeight];
                    }
                }
                // Area mode is switched off after the last zone is counted.
                pProcessor.EnableArea = false;


                int iAnzahlZonenGesamt = iAnzahlZonenBreite * iAnzahlZonenHoehe;

                // Average black percentage over all zones; for example, zones of 10, 0, 0 and 2
                // average to 3.
                dSchwarzVerteilungDurchschnitt = SchwarzGesamt / iAnzahlZonenGesamt;


                // Mean absolute deviation of the zone values from the average. In the example
                // |10−3| + |0−3| + |0−3| + |2−3| = 14, and 14 / 4 gives 3.5.
                double dAbweichung = 0;
                for (i = 1; i <= iAnzahlZonenGesamt; i++)
                {
                    dAbweichung = dAbweichung + Math.Abs(dSchwarzVerteilung[i - 1] - dSchwarzVerteilungDurchschnitt);
                }
                double dSchwarzVerteilungAbweichungAbsolut = dAbweichung / iAnzahlZonenGesamt;

                // Dividing by the average makes the spread relative (3.5 / 3 ≈ 1.17 in the
                // example). An average of exactly 0, a page with no black pixel in any zone, gives
                // 0 here instead of a division by zero.
                if (dSchwarzVerteilungDurchschnitt == 0)
                {
                    dSchwarzVerteilungAbweichungRelativZurVerteilung = 0;
                }
                else
                {
                    dSchwarzVerteilungAbweichungRelativZurVerteilung = dSchwarzVerteilungAbweichungAbsolut / dSchwarzVerteilungDurchschnitt;
                }


                //Vergleich mit der Geraden
                //y=ax+b
                double x1 = dSchwarzVerteilungDurchschnitt;
                double y1 = dSchwarzVerteilungAbweichungRelativZurVerteilung;

                // The line has slope −dY0/dX0 and intercept dY0, so it passes through (dX0, 0) on
                // the average axis and (0, dY0) on the relative-deviation axis.
                double M = -dY0 / dX0;


                double a = M;
                double b = dY0;

                //positves Ergebnis: Seite ist nicht leer
                //negatives Ergebnis: Seite ist eher leer

                dDistance = -(a * x1 + b - y1) / Math.Sqrt(a * a + 1);

                // dDistance is the signed perpendicular distance of the point from the line,
                // positive above it. Example: dX0 = 2 and dY0 = 1 give a = −0.5 and b = 1. The
                // point (3, 1.17) gives −(−1.5 + 1 − 1.17) / 1.118 ≈ 1.49, so the page is not
                // empty. The point (0.5, 0.2) gives about −0.49, so the page is empty.
                return (dDistance < 0);
            }
            catch (ClsExplicitException exc)
            {
                throw new ClsExplicitException(exc);
            }
            catch (ClsException exc)
            {
                throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("IsEmptyFailed", ""), sMethod);
            }
            catch (System.Exception exc)
            {
                throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("IsEmptyFailed", ""), sMethod);
            }
        }

        /// <summary>
        /// Matches the overload above, except that when useBinarize is true, AutoBinarize runs
        /// after the grid is sized and before the median filter, so the later count of pure black
        /// and pure white pixels works on the binarized image.
        /// </summary>
        private bool IsImageEmpty(
                    ImageX pImage,
                    Processor pProcessor,
                    ClsLogManager2 pLogMgr,
                    double dX0,
                    double dY0,
                    int iAnzahlZonenGesamtMinimum,
                    int iAnzahlZonenBreiteMinimum,
                    int iImageRandInPixel,
                    int iIntensivitaetDreckentfernung,
                    out double dSchwarzVerteilungDurchschnitt,
                    out double dSchwarzVerteilungAbweichungRelativZurVerteilung,
                    out double dDistance,
                    bool useBinarize
                )
        {
            string sMethod = "Start";

            try
            {

                sMethod = "Check height and width";

                // Same border rule as the first overload: if fewer than 50 pixels remain in either
                // direction, the border is dropped and a warning is logged.
                if (pImage.ImageXData.Height - iImageRandInPixel - iImageRandInPixel < 50
                  || pImage.ImageXData.Width - iImageRandInPixel - iImageRandInPixel < 50)
                {
                    if (pLogMgr != null)
                        pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("WrnEmptyPageBorder", pImage.ImageXData.Height.ToString(), pImage.ImageXData.Width.ToString(), iImageRandInPixel), sMethod), ClsLogging.enEntryTyp.Warning);

                    iImageRandInPixel = 0; //Reset                    
                }


                int iHoehe;
                int iBreite;
                int iTMP;

                iHoehe = pImage.ImageXData.Height - iImageRandInPixel - iImageRandInPixel;
                iBreite = pImage.ImageXData.Width - iImageRandInPixel - iImageRandInPixel;
                if (iBreite > iHoehe)
                {
                    sMethod = "rotate";
                    iTMP = iHoehe;
                    iHoehe = iBreite;
                    iBreite = iTMP;

                    //Turns the image 90 degrees
                    try
                    {
                        if (pLogMgr != null)
                        {
                            sMethod = "RotateImage 90";
                            pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("RotateImage", pImage.Filename, 90)), ClsLogging.enEntryTyp.Debug);
                        }
                        pProcessor.Rotate(90);
                    }
                    catch (System.Exception exc)
                    {
                        throw new ClsExplicitException(exc);
                    }

                }

                sMethod = "set width";
                int iAnzahlZonenBreite = iAnzahlZonenBreiteMinimum;

                while (true)
                {
                    // Same column search as in the first IsImageEmpty overload; see the worked
                    // example there, which ends at 4 columns.
                    if (Math.Ceiling((double)iHoehe / (double)(iBreite / iAnzahlZonenBreite)) * (double)iAnzahlZonenBreite >= (double)iAnzahlZonenGesamtMinimum)
                    {
                        break;
                    }
                    iAnzahlZonenBreite++;
                }


                int iAnzahlZonenHoehe = (int)Math.Ceiling((double)iAnzahlZonenGesamtMinimum / (double)iAnzahlZonenBreite);

                // With useBinarize false, this overload runs exactly the same steps as the one
                // without the flag.
                if (useBinarize)
                {
                    sMethod = "AutoBinarize";
                    if (pLogMgr != null)
                    {
                        sMethod = "Log AutoBinarize";
                        pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("AutoBinarize", pImage.Filename)), ClsLogging.enEntryTyp.Debug);
                    }
                    try
                    {
                        sMethod = "AutoBinarize";
                        // A failed binarization is wrapped as ClsExplicitException, like Rotate
                        // and Median, so it reaches the caller as that type.
                        pProcessor.AutoBinarize();
                    }
                    catch (System.Exception exc)
                    {
                        throw new ClsExplicitException(exc);
                    }
                }

                sMethod = "remove noise";
                int i;

                if (pLogMgr != null)
                {
                    sMethod = "Median";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("Median", pImage.Filename)), ClsLogging.enEntryTyp.Debug);
                }
                for (i = 1; i <= iIntensivitaetDreckentfernung; i++)
                {
                    try
                    {
                        sMethod = "Median";
                        pProcessor.Median();
                    }
                    catch (System.Exception exc)
                    {
                        throw new ClsExplicitException(exc);
                    }
                }


                // Zone sizes come from integer division here too, so remainder pixels at the right
                // and bottom edges are not measured.
                int Quotient_RestBreite = iBreite / iAnzahlZonenBreite;
                int Quotient_RestHoehe = iHoehe / iAnzahlZonenHoehe;


                double[] dSchwarzVerteilung = new double[iAnzahlZonenBreite * iAnzahlZonenHoehe];
                double SchwarzGesamt = 0;

                sMethod = "Area0";

                //Schwärzeanteil = AnzahlSchwarz/ (AnzahlSchwarz+AnzalWeiss)    
                //Denn die restlichen Piexel sind garantiert Grau 
                sMethod = "EnableArea";
                pProcessor.EnableArea = true;
                RectangleF ImageArea = new RectangleF(0, 0, 0, 0);

                if (pLogMgr != null)
                {
                    sMethod = "SetArea";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("SetArea")), ClsLogging.enEntryTyp.Debug);
                }
                try
                {
                    sMethod = "Processor setarea 0";
                    pProcessor.SetArea(ImageArea);
                }
                catch (System.Exception exc)
                {
                    throw new ClsExplicitException(exc);
                }


                if (pLogMgr != null)
                {
                    sMethod = "SetAreaForZone";
                    pLogMgr.Log(new ClsMessage(ClsIpsGlobal.Rm.GetMessage("SetAreaForZone")), ClsLogging.enEntryTyp.Debug);
                }
                int iAktZoneFuerS1 = 1;
                for (int kZoneWidth = 0; kZoneWidth < iAnzahlZonenBreite; kZoneWidth++)
                {
                    for (int kZoneHeight = 0; kZoneHeight < iAnzahlZonenHoehe; kZoneHeight++)
                    {

                        int x = iImageRandInPixel + kZoneWidth * Quotient_RestBreite;
                        int y = iImageRandInPixel + kZoneHeight * Quotient_RestHoehe;


                        sMethod = "Start Area (" + iAktZoneFuerS1.ToString() + ")" + x.ToString() + " " + y.ToString() + " " + Quotient_RestBreite.ToString() + " " + Quotient_RestHoehe.ToString();
                        ImageArea.X = x;
                        ImageArea.Y = y;
                        ImageArea.Width = Quotient_RestBreite;
                        ImageArea.Height = Quotient_RestHoehe;

                        try
                        {
                            pProcessor.SetArea(ImageArea);
                        }
                        catch (System.Exception exc)
                        {
                            throw new ClsExplicitException(exc);
                        }


                        long AnzahlSchwarz = pProcessor.ColorCount(Color.FromArgb(0, 0, 0));
                        long AnzahlWeiss = pProcessor.ColorCount(Color.FromArgb(255, 255, 255));
                        // Same percentage rule as the first overload: black × 100 / (black +
                        // white), counting only exact black and exact white.
                        dSchwarzVerteilung[kZoneWidth * iAnzahlZonenHoehe + kZoneHeight] =
                            ((double)AnzahlSchwarz) * 100 / ((double)(AnzahlSchwarz + AnzahlWeiss));
                        SchwarzGesamt = SchwarzGesamt + dSchwarzVerteilung[kZoneWidth * iAnzahlZonenHoehe + kZoneHeight];
                    }
                }
                pProcessor.EnableArea = false;


                int iAnzahlZonenGesamt = iAnzahlZonenBreite * iAnzahlZonenHoehe;

                dSchwarzVerteilungDurchschnitt = SchwarzGesamt / iAnzahlZonenGesamt;


                double dAbweichung = 0;
                for (i = 1; i <= iAnzahlZonenGesamt; i++)
                {
                    dAbweichung = dAbweichung + Math.Abs(dSchwarzVerteilung[i - 1] - dSchwarzVerteilungDurchschnitt);
                }
                double dSchwarzVerteilungAbweichungAbsolut = dAbweichung / iAnzahlZonenGesamt;

                if (dSchwarzVerteilungDurchschnitt == 0)
                {
                    dSchwarzVerteilungAbweichungRelativZurVerteilung = 0;
                }
                else
                {
                    dSchwarzVerteilungAbweichungRelativZurVerteilung = dSchwarzVerteilungAbweichungAbsolut / dSchwarzVerteilungDurchschnitt;
                }


                //Vergleich mit der Geraden
                //y=ax+b
                double x1 = dSchwarzVerteilungDurchschnitt;
                double y1 = dSchwarzVerteilungAbweichungRelativZurVerteilung;

                // Same line through (dX0, 0) and (0, dY0) as in the first overload, so both
                // overloads give equal distances for equal zone values.
                double M = -dY0 / dX0;


                double a = M;
                double b = dY0;

                //positves Ergebnis: Seite ist nicht leer
                //negatives Ergebnis: Seite ist eher leer

                dDistance = -(a * x1 + b - y1) / Math.Sqrt(a * a + 1);

                return (dDistance < 0);
            }
            catch (ClsExplicitException exc)
            {
                throw new ClsExplicitException(exc);
            }
            catch (ClsException exc)
            {
                throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("IsEmptyFailed", ""), sMethod);
            }
            catch (System.Exception exc)
            {
                throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("IsEmptyFailed", ""), sMethod);
            }
        }

        #endregion

        #region Basic Image Processing

        /// <summary>
        /// Static, so it is shared by all ClsPage instances; each key maps to a boxed int, and
        /// getImageBuffer stores 0 the first time a key is asked for.
        /// </summary>
        public static System.Collections.Hashtable m_oLoadedPages = new System.Collections.Hashtable();

        /// <summary>
        /// Returns the int stored for sKey, or stores and returns 0 when the key is new, so a
        /// second call with the same key never adds a duplicate. The stored value is unboxed with
        /// an int cast, so only int values may be kept under these keys. A null key makes the
        /// Hashtable throw.
        /// </summary>
        private int getImageBuffer(string sKey)
        {
            if (m_oLoadedPages.ContainsKey(sKey))
            {
                return  ((int)(((int)(m_oLoadedPages[sKey]))));
            }
            else
            {
                int iZero = 0;
                m_oLoadedPages.Add(sKey, iZero);
                return iZero;
            }
        }

        /// <summary>
        /// Loads the image with ImagXpress and saves it as a Group 4 compressed TIFF in the same
        /// folder, with the same base name and the extension .TIF, then returns the full path of
        /// the new file. For example, p1.jpg in folder D becomes D/p1.TIF. A file already under
        /// that name is deleted first.
        /// </summary>
        public string ConvertJpgToTIFF(
            string pJPGFile
        )
        {
            string sMethod = "Start";
            ImagXpress xpress = null;
            ImageX iXlImage = null;
            try
            {
                if (string.IsNullOrEmpty(pJPGFile))
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pJPGFile"), sMethod);

                sMethod = "Licensing";
                xpress = new ImagXpress();
                // A new licensed ImagXpress instance is made on each call, and the finally block
                // disposes it and the loaded image on every path, including failures.
                xpress.Licensing.UnlockRuntime(1908224323, 373676816, 1341834559, 9743);

                iXlImage = ImageX.FromFile(xpress, pJPGFile);
                SaveOptions saveOptions = new SaveOptions();

                saveOptions.Format = ImageXFormat.Tiff;
                saveOptions.Tiff.Compression = Compression.Group4Fax;


                // A bare file name with no folder stands in the current folder.
                string sPath = Path.GetDirectoryName(Path.GetFullPath(pJPGFile)) + Path.DirectorySeparatorChar;
                // Only the base name is kept, so an input of any extension, upper or lower case,
                // maps to the same .TIF name.
                string sTiffFile = Path.GetFileNameWithoutExtension(pJPGFile) + ".TIF";


                // The old file is removed first so the save below writes a new file under that
                // name.
                if (File.Exists(sPath + sTiffFile))
                {
                    sMethod = "delete file";
                    File.Delete(sPath + sTiffFile);
                }
                sMethod = "save tiff file";
                iXlImage.Save(sPath + sTiffFile,saveOptions);
                return (sPath + sTiffFile);
            }
            catch (ClsException exc)
            {
                throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), sMethod);
            }
            catch (System.Exception exc)
            {
                throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("UnhandledException"), sMethod);
            }
            finally
            {
                if (iXlImage != null) iXlImage.Dispose();
                if (xpress != null) xpress.Dispose();
            }
        }

        #region ConvertToPixels

        /// <summary>
        /// Convert to pixel coord.
        /// </summary>
        /// <param name="oImgPoint">In a unit. (mm or pixel)</param>
        /// <param name="pImage">Image (for resolution and unit).</param>
        /// <returns>In pixel.</returns>
        public static ImgPoint ConvertToPixel(ImgPoint oImgPoint, ImageX pImage)
        {
            // Millimetre points are scaled by the image's horizontal resolution in dots per inch,
            // pixel points are returned unchanged, and any other unit value throws.
            if (oImgPoint.eUnit == EUnit.mm)
            {
                ImgPoint oConv;
                oConv.eUnit = EUnit.pixel;
                double d = (double)0;

                //Get Horizontal resolution.

                //Set the resolution units to inch. Note: The resolution units are assigned to the image
                // and not for a particular page.
                pImage.ImageXData.Resolution.Units = System.Drawing.GraphicsUnit.Inch;
                int iHorRes;

                // The resolution is read in dots per inch, rounded and parsed back to int. Setting
                // Units changes the image's own resolution unit, and this method leaves it set to
                // millimetres.
                iHorRes =
                    int.Parse(
                        System.Math.Round(pImage.ImageXData.Resolution.Dimensions.Width).ToString()
                        );

                pImage.ImageXData.Resolution.Units = System.Drawing.GraphicsUnit.Millimeter;
                // The switch reads back the unit just assigned, so the millimetre case supplies d
                // = 0.1; d / 2.54 then equals 1 / 25.4, the fraction of an inch in one millimetre.
                switch (pImage.ImageXData.Resolution.Units)
                {
                    case System.Drawing.GraphicsUnit.Inch:
                        d = (double)0.039;
                        break;
                    case System.Drawing.GraphicsUnit.Millimeter:
                        d = (double)0.1;
                        break;
                    default:
                        throw new System.ApplicationException("Unbekannte Bildauflösungseinheit: " + pImage.ResolutionUnits().ToString());
                }

                // pixels = mm × dpi / 25.4, with the horizontal resolution used for both
                // coordinates. Example: 10 mm at 300 dpi gives 10 × 300 × 0.1 / 2.54 ≈ 1181.1,
                // rounded to 1181.
                oConv.iX = (int)System.Math.Round((oImgPoint.iX * iHorRes * d) / 2.54);
                oConv.iY = (int)System.Math.Round((oImgPoint.iY * iHorRes * d) / 2.54);

                return oConv;
            }
            else if (oImgPoint.eUnit == EUnit.pixel)
            {
                return oImgPoint;
            }
            else
            {
                // Reached only for an EUnit value other than mm and pixel, such as one cast from
                // an integer.
                throw new System.ApplicationException("Conversion not implemented.");
            }
        }
        #endregion
        #endregion
    }
}
