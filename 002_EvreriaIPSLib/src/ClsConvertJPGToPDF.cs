/*
 * Converts one image file into a PDF with the ImagXpress SDK by checking both paths, unlocking an
 * SDK instance, loading the image, setting PDF save options and writing the output file. A local
 * step name is updated before each stage, so a failure is rethrown wrapped with the stage it
 * happened in. Timestamped progress entries go to the log manager when one is set. The SDK objects
 * are created inside each call and released in a finally block, so calls share no SDK state.
 */
namespace Evreria.IPSLib {
	using System;

	using Evreria.Exceptions;
	using Evreria.Logging;
	using Accusoft.ImagXpressSdk;

	/// <summary>
	/// This class converts an image into a PDF file.
	/// </summary>
    public class ClsConvertJPGToPDF
    {

        #region Global Objects/Variables

        /// <summary>
        /// Stays null unless set through the property; each logging step checks for null first, so
        /// conversion also runs without a logger.
        /// </summary>
        private ClsLogManager2 _LogManager;
        /// <summary>
        /// Optional log manager to log activities.
        /// </summary>
        public ClsLogManager2 LogManager
        {
            get { return _LogManager; }
            set { _LogManager = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ClsConvertJPGToPDF class.
        /// </summary>
        public ClsConvertJPGToPDF() : base()
        {
        }
        #endregion

        /// <summary>
        /// Converts the specified image into a PDF.
        /// </summary>
        /// <param name="pFileName">Input jpg file to convert PDF.</param>
        /// <param name="pPdfFile">Output PDF file.</param>
        /// <param name="pMediumName">Name of the medium.</param>
        /// <param name="pDocumentName">Name of the document.</param>
        public void Execute (string pFileName, string pPdfFile, string pMediumName, string pDocumentName)
        {
			// Holds the current step name, which is passed into each wrapped exception so the
			// message tells where conversion stopped.
			string proc = "Start";

            try
            {

                // Only null is rejected here; an empty path is not checked and is left to the load
                // call.
                if (pFileName == null)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileName"), proc);
                }

                if (pPdfFile == null)
                {
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", "pPdfFile"), proc);
                }

                if (_LogManager != null)
                _LogManager.Log(new ClsException(new Exception("Start Licensing:" + System.DateTime.Now.ToString())) , ClsLogging.enEntryTyp.Information , 0 );

				proc = "Licensing";
                ImagXpress ImagXpressImageX = new ImagXpress();
				// The instance is unlocked before any image or processor is created from it.
				ImagXpressImageX.Licensing.UnlockRuntime(1908224323,373676816,1341834559,9743);


                if (_LogManager != null)
                    _LogManager.Log(new ClsException(new Exception("Load image:" + System.DateTime.Now.ToString())), ClsLogging.enEntryTyp.Information, 0);

                ImageX loadedimageX1 = null;
                Processor ImageXProcessor1 = null;

			    // The finally block below runs whether the load or the save succeeds or fails. It
			    // releases the processor, the image and the ImagXpress instance.
			    try 
			    {
                    proc = "Load";
                    loadedimageX1 = ImageX.FromFile(ImagXpressImageX, pFileName);


                    if (_LogManager != null)
                        _LogManager.Log(new ClsException(new Exception("Create processor:" + System.DateTime.Now.ToString())), ClsLogging.enEntryTyp.Information, 0);

                    proc = "Create ImageX Processor";

                    ImageXProcessor1 = new Processor(ImagXpressImageX);
				    
				    SaveOptions options;
                    
				    proc = "CreateSaveOptions";
				    options = new SaveOptions();
				    // Output is written as PDF with multi-page enabled and LZW compression.
				    options.Format = ImageXFormat.Pdf;
				    options.Pdf.MultiPage = true;
				    options.Pdf.Compression = Compression.Lzw;
				    proc = "Save image";

                    if (_LogManager != null)
                        _LogManager.Log(new ClsException(new Exception("Save image:" + System.DateTime.Now.ToString())), ClsLogging.enEntryTyp.Information, 0);

                    loadedimageX1.Save(pPdfFile, options);

                    if (_LogManager != null)
                        _LogManager.Log(new ClsException(new Exception("Dispose:" + System.DateTime.Now.ToString())), ClsLogging.enEntryTyp.Information, 0);

                    proc = "Dispose";
				    ImageXProcessor1.Dispose();
				    loadedimageX1.Dispose();
				    ImagXpressImageX.Dispose();
				    
			    }		
                catch (ClsException exSHR)
                {
                    // Both catch blocks wrap the error the same way, adding the source file,
                    // medium and document names to the message along with the step reached, for
                    // example "Load" when the input cannot be read.
                    throw new ClsException(exSHR, ClsIpsGlobal.Rm.GetMessage("ConvertJPGToPDFFailed", pFileName ,pMediumName,pDocumentName), proc);
                }
                catch (Exception exSHR)
                {	
                    throw new ClsException(exSHR, ClsIpsGlobal.Rm.GetMessage("ConvertJPGToPDFFailed", pFileName ,pMediumName,pDocumentName), proc);
			    }
			    finally
			    {
                    // This finally runs before the outer catch blocks, so the outer wrappers see
                    // proc as "Dispose 2", and the failing step is kept only in the inner wrapper.
                    proc = "Dispose 2";
                    if (ImageXProcessor1 != null) ImageXProcessor1.Dispose();
				    if (loadedimageX1 != null) loadedimageX1.Dispose();
				    if (ImagXpressImageX != null) ImagXpressImageX.Dispose();
				    
			    }


            }
			catch (ClsExplicitException ecEHR)
			{
				// Errors from the null checks are rethrown as ClsExplicitException, without the
				// method-failed message.
				throw new ClsExplicitException(ecEHR);
			}
			catch (ClsException exSHR)
		    {	
                // Other failures get a second wrapper naming this method, so callers receive the
                // conversion message nested inside the method-failed message.
                throw new ClsException(exSHR, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsConvertJPGToPDF.Execute"), proc);
		    }
		    catch (Exception exSHR)
		    {	
                throw new ClsException(exSHR, ClsIpsGlobal.Rm.GetMessage("MethodFailed", "Evreria.IPSLib.ClsConvertJPGToPDF.Execute"), proc);
            }

		}
	}
}
