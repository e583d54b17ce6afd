/*
 * Renders each page of a PDF at 300 dpi and appends it as a CCITT G4 page to a multi-page TIFF
 * file with the extension ".MTIF", written in the same directory as the source PDF, and returns
 * that file's path. Init must run first. It licenses and initializes a PdfXpress instance held in
 * a field, and Dispose releases that instance. Execute reuses it across calls and clears its
 * document list before and after each conversion. Execute also creates its own ImagXpress for each
 * call, which turns the rendered bitmaps into images it can save. Depending on the constructor
 * argument, an error while loading or converting either propagates wrapped in ClsException or is
 * recorded in FoundConvertError and LastErrorMessage, and Execute then returns null.
 */
using System;
using Evreria.Exceptions;
using ImagXpressSdk = Accusoft.ImagXpressSdk;
using PdfXpressSdk = Accusoft.PdfXpressSdk;


namespace Evreria.IPSLib
{
    public class ClsConvertPDFToMTIFF
    {
        /// <summary>
        /// Set to true only by Init and reset by Dispose, and Execute refuses to run while it is
        /// false.
        /// </summary>
        private bool _IsInitialized = false;
        /// <summary>
        /// Cleared at the start of each Execute, so it reports only the most recent call.
        /// </summary>
        private bool _FoundConvertError;
        /// <summary>
        /// When true, errors while loading, rendering or saving are recorded and Execute returns
        /// null instead of throwing; an OutOfMemoryException during rendering is still thrown.
        /// </summary>
        private bool _ContinueOnConvertError;
        private string _LastErrorMessage;

        //*****************************************************************************************
        //Summary:   Flag indicates convert error.
        //*****************************************************************************************
        public bool FoundConvertError
        {
            get { return _FoundConvertError; }
        }

        //*****************************************************************************************
        //Summary:   The Last Error Message.
        //*****************************************************************************************
        public string LastErrorMessage
        {
            get { return _LastErrorMessage; }
            set { _LastErrorMessage = value; }
        }

        /// <summary>
        /// Created and initialized by Init and released by Dispose; its Documents list is shared
        /// state that Execute empties before and after every conversion.
        /// </summary>
        private Accusoft.PdfXpressSdk.PdfXpress _pdfxpress = null;

        //***************************************************************************************
        //Summary:
        //       n/a
        //Usage:
        //       n/a
        //       
        //Parameter:
        //       n/a
        //Return:
        //       n/a
        //Exceptions:
        //       -
        //Example:
        //       n/a
        //***************************************************************************************
        public ClsConvertPDFToMTIFF()
        {
            // The default is false, so every conversion error reaches the caller as an exception.
            this._ContinueOnConvertError = false;
            this._LastErrorMessage = "";
        } // end ClsConvertPDFToMTIFF


        //*****************************************************************************************
        //Summary:   Constructor with parameter to control error handling.
        //Usage:     ... mConvertPDF = new ClsConvertPDFToMTIFF();
        //Arguments: stopOnConvertError /in/  false: ignore convert errors
        //*****************************************************************************************
        public ClsConvertPDFToMTIFF(bool stopOnConvertError)
        {
            // The argument is stored unchanged as _ContinueOnConvertError, so passing true makes
            // Execute absorb conversion errors and return null.
            this._ContinueOnConvertError = stopOnConvertError;
            this._LastErrorMessage = "";
        } // end ClsConvertPDFToMTIFF

        //***************************************************************************************
        //Summary:
        //       n/a
        //Usage:
        //       n/a
        //       
        //Parameter:
        //       n/a
        //Return:
        //       n/a
        //Exceptions:
        //       -
        //Example:
        //       n/a
        //***************************************************************************************
        public string Execute(string pPDFFileName, string pWorkingPath, string pMediumName, string pDocumentName)
        {
            string aCurrentObjectName = "Start";
            string aCurrentMTIFFFileName = "";

            try
            {
                #region Original Evreria-Code
                // Only Init sets this flag, so calling Execute after Dispose without a new Init
                // fails here.
                if (this._IsInitialized == false)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NotInitialized"), aCurrentObjectName);
                    /* 2156 NotInitialized; storageXpress is not initialized. Call Init first. */
                }
                if (string.IsNullOrEmpty(pPDFFileName))
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pPDFFileName"), aCurrentObjectName);
                    /* 2154 NullReference pPDFFileName invalid. */
                }
                if (!System.IO.File.Exists(pPDFFileName))
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("PDFNotExists", pPDFFileName), aCurrentObjectName);
                    /* 2502 PDFNotExists;  PDF file (&1) not exists. */
                }

                // For example, "D:\work" becomes "D:\work\" before the existence check; a null
                // pWorkingPath throws from EndsWith and ends in the outer MethodFailed wrapper.
                // The directory is only checked, because the output goes to the PDF's own
                // directory.
                string aWorkingPath = pWorkingPath;
                if (!aWorkingPath.EndsWith(Convert.ToString(System.IO.Path.DirectorySeparatorChar)))
                {
                    aWorkingPath = aWorkingPath + System.IO.Path.DirectorySeparatorChar;
                }
                if (!System.IO.Directory.Exists(aWorkingPath))
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("WorkingPathNotExists", aWorkingPath), aCurrentObjectName);
                    /* 2512 WorkingPathNotExists;  working path (&1) not exists. */
                }
                #endregion


                #region API-Version / Init / Define Options 
                // Both error fields are reset here, after validation, so a validation exception
                // leaves the previous call's values in place.
                this._FoundConvertError = false;
                this._LastErrorMessage = "";

                aCurrentObjectName = "Licensing";

                // A fresh ImagXpress for each call, needed by ImageX.FromBitmap; it is disposed in
                // the Dispose region on success, or in the finally block otherwise.
                Accusoft.ImagXpressSdk.ImagXpress imagXpress = new Accusoft.ImagXpressSdk.ImagXpress();
                imagXpress.Licensing.UnlockRuntime(0, 0, 0, 0);

                Accusoft.ImagXpressSdk.ImageX imageX = null;
                string aSaveToDirectory = "";

                // Any exit from this block, including the return null paths below, runs the
                // finally block that disposes the ImagXpress and PDF documents.
                try
                { 
                    #endregion


                    aCurrentObjectName = "PDFXpress clear documents";
                    // Removes documents left from an earlier call, so the document loaded below is
                    // the only entry in the list.
                    this._pdfxpress.Documents.Clear();//löschen vorher vorhandener Objekte


                    Accusoft.PdfXpressSdk.OpenOptions openOptions = new Accusoft.PdfXpressSdk.OpenOptions();
                    openOptions.Filename = pPDFFileName;
                    openOptions.Password = "";
                    // Asks PdfXpress to repair the file while opening it instead of rejecting it.
                    openOptions.Repair = true;




                    int thisXpressionDocID = 0;
                    try
                    {
                        //PDFXPressDocument des Typs Document
                        Accusoft.PdfXpressSdk.Document aDocument = new Accusoft.PdfXpressSdk.Document(this._pdfxpress, openOptions);

                        aCurrentObjectName = "Load PDF";
                        // The value returned by Add is kept and used below as the index into
                        // Documents for page count and rendering.
                        thisXpressionDocID = this._pdfxpress.Documents.Add(aDocument);
                    } 
                    catch (Accusoft.PdfXpressSdk.PdfXpressLibraryException ex)
                    {
                        // With the continue flag set, a load failure ends the call with null. For
                        // example, message "X" with error code 5 gives LastErrorMessage "X
                        // (errorcode5)"; an empty message gives " (errorcode5)".
                        if (this._ContinueOnConvertError)
                        {
                            this._FoundConvertError = true;
                            this._LastErrorMessage = "";
                            if (!string.IsNullOrEmpty(ex.Message)) this._LastErrorMessage = ex.Message;
                            this._LastErrorMessage = this._LastErrorMessage + " (errorcode" + ex.ErrorCode + ")";
                            return null;
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The same as above for non-library exceptions, but no error code is
                        // appended, so LastErrorMessage is just the exception message.
                        if (this._ContinueOnConvertError)
                        {
                            this._FoundConvertError = true;
                            this._LastErrorMessage = "";
                            if (!string.IsNullOrEmpty(ex.Message)) this._LastErrorMessage = ex.Message;
                            return null;
                        }
                        else
                        {
                            throw ex;
                        }
                    }

                    #region Original Pegasus-Demo-Code
                    try
                    {

                        // If the list is empty here, nothing is rendered and the return statement
                        // yields an empty string, because both path parts still hold their initial
                        // empty values.
                        if (this._pdfxpress.Documents.Count > 0)
                        {

                            #region  TIFF options
                            // Ok, first let's create some options.

                            // Create some save Options to pass to the SaveStream method:
                            ImagXpressSdk.SaveOptions myImageSaveOptions = new ImagXpressSdk.SaveOptions();
                            myImageSaveOptions.Format = ImagXpressSdk.ImageXFormat.Tiff;
                            // CCITT Group 4 compression with MultiPage set, so each Save to the
                            // same path adds a page to one TIFF file instead of replacing it.
                            myImageSaveOptions.Tiff.Compression = ImagXpressSdk.Compression.CcittFaxG4;
                            myImageSaveOptions.Tiff.MultiPage = true;
                            // The output directory is the PDF's directory plus a separator; for
                            // example, "C:\in\a.pdf" gives "C:\in\".
                            aSaveToDirectory = System.IO.Path.GetDirectoryName(pPDFFileName) + System.IO.Path.DirectorySeparatorChar;
                            #endregion

                            #region PDF options
                            // Create some Render options to pass to the RenderPageToBitmap method.
                            // We'll tell it to not get the DIBSection - this saves resources and
                            // isn't needed since we can get the same information from the Bitmap object
                            // anyways.
                            PdfXpressSdk.RenderOptions thisOptions = new PdfXpressSdk.RenderOptions();
                            thisOptions.ProduceDibSection = false;

                            // Since a PDF is vector based, we need to know how many pixels to put in the
                            // resulting image. This sets the resulting horizontal and vertical resolution.
                            // We recommend using 300 dpi for imaging. For viewing only you can use a lower
                            // dpi like 100.
                            thisOptions.ResolutionX = 300;
                            thisOptions.ResolutionY = 300;
                            #endregion

                            aCurrentMTIFFFileName = "";
                            try
                            {
                                // The medium name, when given, names the output; for example,
                                // pMediumName "M01.xml" gives "M01.MTIF", and an empty one with
                                // "C:\in\a.pdf" gives "a.MTIF".
                                if (string.IsNullOrEmpty(pMediumName))      aCurrentMTIFFFileName = System.IO.Path.GetFileNameWithoutExtension(pPDFFileName) + ".MTIF";
                                else                                        aCurrentMTIFFFileName = System.IO.Path.GetFileNameWithoutExtension(pMediumName)  + ".MTIF";
                            }
                            catch (Exception ex)
                            {
                                // If taking the file name throws, it is retried after
                                // ClsPathTools.RemoveIllegalFileChars, and the object name records
                                // this step for error messages.
                                aCurrentObjectName = "RemoveIllegalFileChars";
                                if (string.IsNullOrEmpty(pMediumName))  aCurrentMTIFFFileName = System.IO.Path.GetFileNameWithoutExtension(ClsPathTools.RemoveIllegalFileChars(pPDFFileName)) + ".MTIF";
                                else                                    aCurrentMTIFFFileName = System.IO.Path.GetFileNameWithoutExtension(ClsPathTools.RemoveIllegalFileChars(pMediumName))  + ".MTIF";
                            }

                            // Pages are appended to the output, so the output of an earlier run is
                            // deleted first.
                            if (System.IO.File.Exists(aSaveToDirectory + aCurrentMTIFFFileName))
                                System.IO.File.Delete(aSaveToDirectory + aCurrentMTIFFFileName);

                            #region Werte Pages of Document and render Pages and save to MTIF
                            // PageCount is read on every pass. A document with zero pages writes
                            // no file, yet the path is still returned.
                            for (int i = 0; i < this._pdfxpress.Documents[thisXpressionDocID].PageCount; i++)
                            {
                                // The object name carries the zero-based page index, so an error
                                // message shows which page failed.
                                aCurrentObjectName = "RenderPageToBitmap " + i.ToString();

                                // RenderPageToBitmap takes a zero index page number, so we left the parameter the same.
                                using (System.Drawing.Bitmap p = this._pdfxpress.Documents[thisXpressionDocID].RenderPageToBitmap(i, thisOptions))
                                {
                                    // From the resulting rendered page create an ImageX object to save to stream.
                                    // That way you can use ImagXpress features like smoothing it and inverting it
                                    // before finally saving it to stream.
                                    aCurrentObjectName = "FromBitmap " + i.ToString();
                                    imageX = ImagXpressSdk.ImageX.FromBitmap(imagXpress, p);
                                }

                                #region #CheckSize (TIFF sollte  nicht größer sein als (10000x14200px))
                                aCurrentObjectName = "Check Size";
                                // Pages wider than 10000 or higher than 14200 pixels are rejected.
                                // At 300 dpi that is about 33.3 by 47.3 inches, while an A4 page
                                // gives about 2480 by 3508 pixels. The message reports page i + 1,
                                // the one-based number. The exception reaches the catch
                                // (Exception) below, so with the continue flag set it becomes null
                                // plus LastErrorMessage. Pages saved before it stay in the output
                                // file.
                                if ((imageX.ImageXData.Width > 10000) || imageX.ImageXData.Height > 14200)
                                {
                                    int anyHeight = imageX.ImageXData.Height;
                                    int aWidth = imageX.ImageXData.Width;
                                    // The dimensions are read into locals first, because imageX is
                                    // disposed before the message is built.
                                    imageX.Dispose();
                                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("InvalidImageSize", i + 1, aWidth, anyHeight), aCurrentObjectName);
                                    /* 9123 InvalidImageSize;  PDF file document page (&1) is too large (&2x&3 pixel) for MTIFF. */
                                }
                                #endregion
                                #region #SaveAsMTIFF
                                aCurrentObjectName = "save file";
                                // Each pass calls Save with the same path and MultiPage options,
                                // so page i becomes page i + 1 of the file.
                                imageX.Save(aSaveToDirectory + aCurrentMTIFFFileName, myImageSaveOptions);
                                imageX.Dispose();
                                #endregion
                            } //end for
                            #endregion

                        } // end if
                    } // end try
                    catch (OutOfMemoryException ex)
                    {
                        throw ex;
                    }
                    catch (Accusoft.PdfXpressSdk.PdfXpressLibraryException ex)
                    {
                        // The same recording as for load errors, but now pages already written
                        // remain in the output file while null is returned.
                        if (this._ContinueOnConvertError)
                        {
                            this._FoundConvertError = true;
                            this._LastErrorMessage = "";
                            if (!string.IsNullOrEmpty(ex.Message)) this._LastErrorMessage = ex.Message;
                            this._LastErrorMessage = this._LastErrorMessage + " (errorcode" + ex.ErrorCode + ")";
                            return null;
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (this._ContinueOnConvertError)
                        {
                            this._FoundConvertError = true;
                            this._LastErrorMessage = "";
                            if (!string.IsNullOrEmpty(ex.Message)) this._LastErrorMessage = ex.Message;
                            return null;
                        }
                        else
                        {
                            throw ex;
                        }
                    }
                    #endregion


                    #region Dispose
                        aCurrentObjectName = "Dispose";
                        if (openOptions != null) openOptions = null;
                        if (this._pdfxpress != null) this._pdfxpress.Documents.Clear();
                        if (imageX != null) imageX.Dispose();
                        // Setting the variable to null makes the finally block's null check skip a
                        // second Dispose of the same ImagXpress.
                        imagXpress.Dispose();
                        imagXpress = null;
                    #endregion

                    // Rückgabe
                    return aSaveToDirectory + aCurrentMTIFFFileName;

             } //end try 
            catch (ClsException ex)
            {
                // Errors from the conversion get a message that names the PDF, medium and
                // document; the outer handlers then wrap the result again.
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("ConvertPDFToMTIFFailed", pPDFFileName, pMediumName, pDocumentName), aCurrentObjectName);
                /* 8231 ConvertPDFToMTIFFailed;  convert PDF file (&1) to MTIF failed (mediumname=&2, document name=&3). */
            }
            catch (OutOfMemoryException ex)
            {
                // An OutOfMemoryException from rendering is reported with the InvalidPDF message
                // instead of the general conversion failure.
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("InvalidPDF", pPDFFileName, pMediumName, pDocumentName), aCurrentObjectName);
            }
            catch (Exception ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("ConvertPDFToMTIFFailed", pPDFFileName, pMediumName, pDocumentName), aCurrentObjectName);
                /* 8231 ConvertPDFToMTIFFailed;  convert PDF file (&1) to MTIF failed (mediumname=&2, document name=&3). */
            }
            finally
            {
                // Runs on success, on the null returns and on exceptions, so each call releases
                // its ImagXpress and the loaded PDF documents whichever way it ends.
                aCurrentObjectName = "Dispose 2";
                if (imageX != null) imageX.Dispose();
                if (imagXpress != null) imagXpress.Dispose();
                // Disposes the loaded documents and empties the list, which serves the next call.
                foreach (PdfXpressSdk.Document lDocument in this._pdfxpress.Documents)
                    lDocument.Dispose();
                this._pdfxpress.Documents.Clear();
                // Forces a full collection and waits for finalizers, so SDK objects released above
                // are finalized before Execute returns.
                GC.Collect();//Collect from Heap
                GC.WaitForPendingFinalizers();//Wait for destructors
            }

            }///end of try from Original Evreria-Code
            catch (ClsExplicitException ex)
            {
                // Validation errors thrown before the inner try, such as a missing file or
                // directory, are wrapped without the MethodFailed message.
                throw new ClsException(ex);
            }
            catch (ClsException ex)
            {
                // An exception already wrapped by the inner handlers is wrapped once more, so a
                // caller sees MethodFailed outside ConvertPDFToMTIFFailed.
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed",
                                  "Evreria.IPSLib.ClsConvertPDFToMTIFF.Execute"), aCurrentObjectName);
                /* 5099 MethodFailed;  method &1 failed. */
            }
            catch (Exception ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("MethodFailed",
                                   "Evreria.IPSLib.ClsConvertPDFToMTIFF.Execute"), aCurrentObjectName);
                /* 5099 MethodFailed;  method &1 failed. */
            }
        } // end Execute

        //***************************************************************************************
        //Summary:
        //       n/a
        //Usage:
        //       n/a
        //       
        //Parameter:
        //       n/a
        //Return:
        //       n/a
        //Exceptions:
        //       ClsException  if an error occurs
        //       Explanation in function body
        //Example:
        //       n/a
        //***************************************************************************************
        public void Dispose()
        {
            // The object name marks the step that failed, for the ClsException message.
            string aCurrentObjectName = "Start";
            try
            {
                #region Dispose Code
                aCurrentObjectName = "dispose PdfXpress";
                // The null check lets Dispose run when Init was never called, or twice in a row;
                // afterwards Execute fails until Init is called again.
                if (this._pdfxpress != null) this._pdfxpress.Dispose();
                this._pdfxpress = null;

                // Once this is false, Execute throws NotInitialized until Init runs again.
                this._IsInitialized = false;

                #endregion
            }
            catch (Exception ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("DisposeFailed"), aCurrentObjectName);
            }
        }
        
        //***************************************************************************************
        //Summary:
        //       n/a
        //Usage:
        //       n/a
        //       
        //Parameter:
        //       n/a
        //Return:
        //       n/a
        //Exceptions:
        //       ClsException  if an error occurs
        //       Explanation in function body
        //Example:
        //       n/a
        //***************************************************************************************
        public void Init()
        {
            string aCurrentObjectName = "Init";

            try
            {
                #region Init Code
                aCurrentObjectName = "PdfXpress Licensing";
                // Each Init creates a new PdfXpress and stores it in _pdfxpress, replacing any
                // earlier reference.
                this._pdfxpress = new PdfXpressSdk.PdfXpress();
                this._pdfxpress.Licensing.UnlockRuntime(0, 0, 0, 0);

                // The edition is set after unlocking and before Initialize, the order this code
                // uses to prepare the instance.
                this._pdfxpress.Licensing.LicenseEdition = PdfXpressSdk.LicenseChoice.PdfXpressSdkV4FullEdition;
                aCurrentObjectName = "PdfXpress.Initialize";
                this._pdfxpress.Initialize();

                // Set only after Initialize returns, so a failure in any step above leaves the
                // flag unchanged and reaches the caller as a ClsException.
                this._IsInitialized = true;

                #endregion
            }
            catch (ClsExplicitException ex)
            {
                throw new ClsException(ex);
            }
            catch (ClsException ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("InitFailed"), aCurrentObjectName);
            }
            catch (Exception ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage("InitFailed"), aCurrentObjectName);
            }
        }
    } // end ClsConvertPDFToMTIFF
} // end namespace
