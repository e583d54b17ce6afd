using System;
using Accusoft.PdfXpressSdk;
using Evreria.Exceptions;
using System.Reflection;
using System.IO;
using ImagXpressSdk = Accusoft.ImagXpressSdk;
using PdfXpressSdk = Accusoft.PdfXpressSdk;

namespace Evreria.IPSLib
{
    /// <summary>
    /// Converts a PDF into a new PDF/A file by rasterizing every page. Init must run before
    /// Execute, and Dispose releases the PdfXpress instance. Execute clears the shared document
    /// list at its start and end, so overlapping calls on one instance would remove each other's
    /// documents.
    /// </summary>
    public class ClsConvertPDFToPDF_A_Pegasus
    {
        private PdfXpress mPdfXpress = null;
        private bool mIsInitialized = false;

        //**********************************************************************************************
        //Summary: Constructor
        //**********************************************************************************************
        public ClsConvertPDFToPDF_A_Pegasus()
        {
        }

        //***************************************************************************************
        //Summary:
        //       Converts a given PDF to a PDF in PDF/A format and saves this PDF-A as a new file.
        //Usage:
        //       Me.Init needs to be called before this method can be used.
        //
        //       
        //Parameter:
        //       pPDFFile	    [in]full path to the PDF file to be converted
        //       pPDF_A_Name   [in]full path and file name of the newly created PDF-A file
        //       pCompression  [in]the compression for the new PDF ('JBIG2', 'JPEG', 'FAX_G4')
        //       pMediumName   [in]mediumname
        //                     stored in medium.XML; needed as additional information for error messages.
        //       pDocumentName [in]document Name;
        //                     stored in document.XML; needed as additional information for error messages.
        //       pDPI          [in]The dpi added to the new resulting PDF/A
        //Exceptions:
        //       ClsException  if an error occurs
        //       Explanation in function body
        //Example:
        //       Please see code of unit test for detailed examples.
        //***************************************************************************************
        public void Execute(string pPdfFile, string pPdf_a_Name, string pCompression, string pMediumName, string pDocumentName, int pDPI)
        {
            // Records the step reached so far. Every exception carries this value, so the error
            // names the step that failed. Keep it updated before each new step.
            string aCurrentObjectName = "Start";
            ImagXpressSdk.ImagXpress imagXpress = null;

            try
            {
                #region Ursprüngliche ClsConvertPDFToPDF_A-Prozedur
                if (this.mIsInitialized == false)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NotInitialized"), aCurrentObjectName);
                    /* 2156 NotInitialized; storageXpress is not initialized. Call Init first. */
                }
                if (string.IsNullOrEmpty(pPdfFile))
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pPdfFile"), aCurrentObjectName);
                    /* 2154 NullReference pPdfFile need a valid reference. */
                }
                if (string.IsNullOrEmpty(pPdf_a_Name))
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pPDFExport"), aCurrentObjectName);
                    /* 2154 NullReference pPDFExport need a valid reference. */
                }
                if (string.IsNullOrEmpty(pCompression))
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pCompression"), aCurrentObjectName);
                    /* 2154 NullReference pCompression need a valid reference. */
                }
                if (string.IsNullOrEmpty(pMediumName))
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pMediumName"), aCurrentObjectName);
                    /* 2154 NullReference mediumname; need a valid reference. */
                }
                if (string.IsNullOrEmpty(pDocumentName))
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pDocumentName"), aCurrentObjectName);
                    /* 2154 NullReference pDocumentName; need a valid reference. */
                }
                #endregion

                aCurrentObjectName = "License";
                imagXpress = new ImagXpressSdk.ImagXpress();

                aCurrentObjectName = "Unlock";
                // ImagXpress is unlocked here, before ImageX.FromBitmap is used further down.
                imagXpress.Licensing.UnlockRuntime(0, 0, 0, 0);

                #region Ursprüngliche ClsConvertPDFToPDF_A-Prozedur
                aCurrentObjectName = "PDFXpress clear documents";
                // The list is emptied first so that the returned ID and the Count check refer only
                // to the file loaded next.
                this.mPdfXpress.Documents.Clear();

                aCurrentObjectName = "Load PDF";
                int thisPdfXpressDocID = mPdfXpress.Documents.Add(pPdfFile);
                // When nothing was loaded, the conversion is skipped and no output file is
                // written, yet the method still returns without an exception.
                if (this.mPdfXpress.Documents.Count > 0)
                {
                    aCurrentObjectName = "WriteICCFile";

                    Assembly thisAssembly = this.GetType().Module.Assembly;
                    // The ICC profile is written into the source PDF's directory, so that
                    // directory must be writable. It is deleted only after a successful save, so
                    // an exception before that point leaves the file in place.
                    string pathToIccFile = System.IO.Path.GetDirectoryName(pPdfFile) + System.IO.Path.DirectorySeparatorChar + "sRGB_IEC61966-2-1_withBPC.icc";



                    ClsImageTools.WriteICCFile(pathToIccFile, thisAssembly);

                    // Create some Render options to pass to the RenderPageToBitmap method.
                    // We'll tell it to not get the DIBSection - this saves resources and
                    // isn't needed since we can get the same information from the Bitmap object
                    // anyways. We'll also tell it to render annotations - check boxes, signatures, etc.
                    // This is important for capturing all visible markings on the original image.
                    PdfXpressSdk.RenderOptions thisRenderOptions = new PdfXpressSdk.RenderOptions();
                    // The bitmap is enough for the ImageX conversion, so the DIB section is not
                    // produced.
                    thisRenderOptions.ProduceDibSection = false;
                    // Annotations such as check boxes and signatures are rendered so that they
                    // appear in the raster image.
                    thisRenderOptions.RenderAnnotations = true;
                    // pDPI sets the pixel count on both axes. For example, an A4 page of 595 x 842
                    // points at 300 dpi gives about 2479 x 3508 pixels (595 / 72 * 300).
                    thisRenderOptions.ResolutionX = pDPI;
                    thisRenderOptions.ResolutionY = pDPI;
                    // One SaveOptions object is reused for every page. The switch sets it again on
                    // each page from the same pCompression, so all pages are encoded alike.
                    ImagXpressSdk.SaveOptions thisSaveOptions = new ImagXpressSdk.SaveOptions();

                    PdfXpressSdk.Document thisOldDocument = this.mPdfXpress.Documents[thisPdfXpressDocID];
                    int thisPageCount = thisOldDocument.PageCount;
                    Accusoft.PdfXpressSdk.PageInfo pageInfo;

                    aCurrentObjectName = "CreateFile";
                    using (PdfXpressSdk.Document thisNewDocument = new PdfXpressSdk.Document(this.mPdfXpress))
                    {
                        for (int i = 0; i < thisPageCount; i++)
                        {
                            pageInfo = thisOldDocument.GetInfo(i);
                            // The match is exact and case-sensitive. Any value other than JBIG2,
                            // JPEG or FAX_G4 throws on the first page, before any page has been
                            // added. Only the JBIG2 and FAX_G4 cases set ReduceToBitonal, so JPEG
                            // keeps the default colour rendering.
                            switch (pCompression)
                            {
                                case "JBIG2":
                                    // Set render options to reducetobitonal.
                                    thisRenderOptions.ReduceToBitonal = true;
                                    // Set save options to JBIG2.
                                    thisSaveOptions.Format = ImagXpressSdk.ImageXFormat.Jbig2;
                                    // Make the image lossy if needed. This produces a smaller image with some statistical errors.
                                    thisSaveOptions.Jbig2.LoosenessCompression = 1;

                                    break;
                                case "JPEG":
                                    thisSaveOptions.Format = ImagXpressSdk.ImageXFormat.Jpeg;
                                    // Chrominance and luminance are both set to 40 for every JPEG
                                    // page.
                                    thisSaveOptions.Jpeg.Chrominance = 40;
                                    thisSaveOptions.Jpeg.Luminance = 40;

                                    break;
                                case "FAX_G4":
                                    thisRenderOptions.ReduceToBitonal = true;
                                    thisSaveOptions.Format = ImagXpressSdk.ImageXFormat.Tiff;
                                    thisSaveOptions.Tiff.Compression = ImagXpressSdk.Compression.CcittFaxG4;
                                    break;
                                default:
                                    // This is thrown inside the outer try, so the caller receives
                                    // it wrapped as ConvertPDFToPDF_AFailed.
                                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("UnknownCompression", pCompression), aCurrentObjectName);
                            } // end of switch


                            // The bitmap, the ImageX and the stream are each disposed per page, so
                            // memory does not grow with the page count.
                            using (System.Drawing.Bitmap thisPageAsBitmap = thisOldDocument.RenderPageToBitmap(i, thisRenderOptions))
                            {
                                using (ImagXpressSdk.ImageX ix2 = ImagXpressSdk.ImageX.FromBitmap(imagXpress, thisPageAsBitmap))
                                {

                                    // Save it as a MemoryStream, which provides ImagXpress's compressed data
                                    // as a stream of bytes.
                                    // This memory stream should be closed when you're finished with it and before you
                                    // save the document. ImagXpress itself does not require disposal; the underlying
                                    // Bitmap does but the thisPageAsBitmap declaration handles that automatically. Any
                                    // temporary ImagXpress or Bitmap objects created in-line here will need disposal to
                                    // prevent resource leaks.
                                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                                    {
                                        ix2.SaveStream(ms, thisSaveOptions);

                                        // The stream is rewound to its start after SaveStream has
                                        // written to it.
                                        ms.Seek(0, System.IO.SeekOrigin.Begin);

                                        PdfXpressSdk.PageOptions pageOp = new PdfXpressSdk.PageOptions();
                                        // The new page takes the media size of the source page in
                                        // points. The page dimensions stay the same, while the
                                        // content becomes a single raster image.
                                        pageOp.MediaHeight = pageInfo.MediaHeight;
                                        pageOp.MediaWidth = pageInfo.MediaWidth;
                                        thisNewDocument.CreatePage(i - 1, pageOp);
                                        // The image is placed at the origin with the full media
                                        // width and height, so it covers the whole page. ToArray
                                        // passes the complete encoded buffer.
                                        thisNewDocument.AddImage(i, 0, 0, pageInfo.MediaWidth, pageInfo.MediaHeight, PdfXpressSdk.ImageFitSettings.Default, ms.ToArray(), 0);

                                    } // end of using MemoryStream
                                } // end of using ImageX
                            } // end of using Bitmap

                        } // end of for loop


                        // The PDF/A conversion runs only after all pages exist. It reads the ICC
                        // profile from pathToIccFile, so that file must still exist at this point.
                        PdfXpressSdk.ConvertOptions convertOptions = new ConvertOptions();
                        convertOptions.PdfType = Accusoft.PdfXpressSdk.PdfType.PdfA;
                        convertOptions.IccProfileFilename = pathToIccFile;

                        thisNewDocument.ConvertToPdfA(convertOptions);

                        PdfXpressSdk.SaveOptions pdfSaveOptions = new PdfXpressSdk.SaveOptions();
                        pdfSaveOptions.Filename = pPdf_a_Name;
                        // An existing file at pPdf_a_Name is replaced without a check.
                        pdfSaveOptions.Overwrite = true;
                        pdfSaveOptions.Linearized = true;

                        aCurrentObjectName = "Save new pdf";
                        thisNewDocument.Save(pdfSaveOptions);

                        // The document is disposed explicitly here, before the ICC file is
                        // deleted. The using block disposes it again when it ends.
                        thisNewDocument.Dispose();

                        if (File.Exists(pathToIccFile))
                        {
                            aCurrentObjectName = "Delete icc file";
                            File.Delete(pathToIccFile);
                        }
                    } // end of using new document

                } // end of if
                aCurrentObjectName = "PDFXpress clear documents after work";
                // The list is cleared again so that the source document is not held between calls.
                this.mPdfXpress.Documents.Clear();
                #endregion

                // Forces a collection and waits for finalizers, so native page memory is released
                // before the next file is processed.
                GC.Collect();//Collect from Heap
                GC.WaitForPendingFinalizers();//Wait for destructors
            }
            catch (ClsException ex)
            {
                // Both handlers wrap the cause with the file, medium and document names, and
                // attach the step recorded in aCurrentObjectName.
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("ConvertPDFToPDF_AFailed", pPdfFile, pMediumName, pDocumentName), aCurrentObjectName);
            }
            catch (Exception ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("ConvertPDFToPDF_AFailed", pPdfFile, pMediumName, pDocumentName), aCurrentObjectName);
            }
            finally
            {
                // Also after an error, this call's ImagXpress is released and the source PDF let go.
                if (imagXpress != null) imagXpress.Dispose();
                if (this.mPdfXpress != null) this.mPdfXpress.Documents.Clear();
            }
        }

        //***************************************************************************************
        //Summary:
        //       Releases any memory held within the ImagXpress object.
        //Usage:
        //       see code snippet for usage
        //
        //       
        //Parameter:
        //       n/a
        //Return:
        //       n/a
        //Exceptions:
        //       ClsException  if an error occurs
        //       Explanation in function body
        //Example:
        //       Please see code of unit test for detailed examples.
        //***************************************************************************************
        public void Dispose()
        {

            string aCurrentObjectName = "Start";

            try
            {
                aCurrentObjectName = "dispose PdfXpress";
                // After Dispose the instance counts as uninitialized, and Init must run again
                // before Execute.
                if (this.mPdfXpress != null) this.mPdfXpress.Dispose();
                this.mPdfXpress = null;
                this.mIsInitialized = false;

            }
            catch (Exception ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("DisposeFailed"), aCurrentObjectName);
                /* 4021 DisposeFailed; Unable to release allocated memory. */
            }
        }

        //***************************************************************************************
        //Summary:
        //       Initializes the needed objects
        //Usage:
        //       see code snippet for usage
        //
        //       
        //Parameter:
        //       n/a
        //Return:
        //       n/a
        //Exceptions:
        //       ClsException  if an error occurs
        //       Explanation in function body
        //Example:
        //       Please see code of unit test for detailed examples.
        //***************************************************************************************
        public void Init()
        {
            string aCurrentObjectName = "Init";

            try
            {
                aCurrentObjectName = "PdfXpress Licensing";

                this.mPdfXpress = new PdfXpress();
                aCurrentObjectName = "Unlock";
                // The runtime is unlocked and the edition is set before Initialize is called.
                this.mPdfXpress.Licensing.UnlockRuntime(0, 0, 0, 0);

                this.mPdfXpress.Licensing.LicenseEdition = LicenseChoice.PdfXpressSdkV4FullEdition;
                aCurrentObjectName = "PdfXpress.Initialize";
                this.mPdfXpress.Initialize();

                this.mIsInitialized = true;
            }
            catch (Exception ex)
            {
                // Any failure in Init is reported as a licensing failure for "PDF", whichever step
                // actually failed.
                throw new ClsExplicitException(ex, ClsIpsGlobal.Rm.GetMessage("PegasusLicensingFailed", "PDF"), aCurrentObjectName);
                /* 2167 PegasusLicensingFailed; unable to unlock &1. */
            }
        }
    } //end of class ClsConvertPDFToPDF_A_Pegasus
} //end of namespace Evreria.IPSLib
