/*
 * Saves a TIFF image as a PDF with the ImagXpress SDK, reusing the compression reported for the
 * loaded image. Execute checks both paths for null, unlocks a runtime object, loads the image,
 * writes the PDF and disposes the SDK objects. Failures are wrapped in Evreria exceptions carrying
 * the last step label and the file, medium and document names.
 */
using System;
using Accusoft.ImagXpressSdk;

namespace Evreria.IPSLib
{
	/// <summary>
	/// creates a pdf from one or more tiff images
	/// </summary>
	public class ClsConvertTIFFToPDF 
	{
		// placeholder unlock codes
		private const int cUnlockCode1 = 0;
		private const int cUnlockCode2 = 0;
		private const int cUnlockCode3 = 0;
		private const int cUnlockCode4 = 0;

		/// <summary>
		/// Holds no state. Each call to Execute creates and disposes its own SDK objects.
		/// </summary>
		public ClsConvertTIFFToPDF()
		{}

        /// <summary>
        /// executes the convertion
        /// </summary>
        /// <param name="pFileName">the source tiff</param>
        /// <param name="pPdfFile">the destination pdf</param>
        /// <param name="pMediumName">the Evreria medium name</param>
        /// <param name="pDocumentName">the Evreria document name</param>
		public void Execute(
			string pFileName,
			string pPdfFile,
			string pMediumName,
			string pDocumentName)
		{
			string lErrPos = "Start";
			ImagXpress lImagXpress1 = null;
			ImageX lTiffImg = null;
			Processor lImgXProcessor = null;
			try
			{
				// Only null is rejected. An empty string is not checked here and goes on to the
				// SDK calls.
				if (pFileName == null)
				{
					throw new Evreria.Exceptions.ClsExplicitException(
						ClsIpsGlobal.Rm.GetMessage("NullReference", "pFileName"),
						lErrPos);
				}
				if (pPdfFile == null)
				{
					throw new Evreria.Exceptions.ClsExplicitException(
						ClsIpsGlobal.Rm.GetMessage("NullReference", "pPdfFile"),
						lErrPos);
				}

				lErrPos = "Licensing";
				lImagXpress1 = new ImagXpress();
				// Unlocking runs outside the inner try. A failure here skips the conversion
				// wrapper and the finally, and is reported only with the MethodFailed message.
				lImagXpress1.Licensing.UnlockRuntime(cUnlockCode1, cUnlockCode2, cUnlockCode3, cUnlockCode4);
 
				try
				{
					lErrPos = "Load";
					lTiffImg = ImageX.FromFile(lImagXpress1, pFileName);
					lErrPos = "Create ImageX Processor";
					lImgXProcessor = new Processor(lImagXpress1);
					lErrPos = "CreateSaveOptions";
					SaveOptions lSaveOptions = new SaveOptions();
					lSaveOptions.Format = ImageXFormat.Pdf;
					// The PDF takes the compression value read from the loaded TIFF rather than a
					// fixed one.
					lSaveOptions.Pdf.Compression = lTiffImg.ImageXData.Compression;
					lSaveOptions.Pdf.MultiPage = true;
					lErrPos = "Save image";
                    lTiffImg.Save(pPdfFile, lSaveOptions);
					lErrPos = "Dispose";
					//dispose variables
					lImgXProcessor.Dispose();
					lTiffImg.Dispose();
					lImagXpress1.Dispose();
				}
				catch (Evreria.Exceptions.ClsException exc)
				{
					throw new Evreria.Exceptions.ClsException(
						exc,
						ClsIpsGlobal.Rm.GetMessage(
						"ConvertTIFFToPDFFailed",
						pFileName,
						pMediumName,
						pDocumentName),
						lErrPos);
				}
				catch (Exception err)
				{
					throw new Evreria.Exceptions.ClsException(
						err,
						ClsIpsGlobal.Rm.GetMessage(
						"ConvertTIFFToPDFFailed",
						pFileName,
						pMediumName,
						pDocumentName),
						lErrPos);
				}
				finally
				{
					// Disposes whichever SDK objects were created, on both success and failure, in
					// reverse order of creation.
					lErrPos = "Dispose 2";
					//dispose variables
					if (lImgXProcessor != null) lImgXProcessor.Dispose();
					if (lTiffImg != null) lTiffImg.Dispose();
					if (lImagXpress1 != null) lImagXpress1.Dispose();
				}
			}
			catch (Evreria.Exceptions.ClsExplicitException err)
			{
				// Explicit exceptions, such as the null-argument errors, are passed on unwrapped
				// in message. Others are wrapped with MethodFailed and the full method name.
				throw new Evreria.Exceptions.ClsExplicitException(err);
			}
			catch (Evreria.Exceptions.ClsException exc)
			{
				throw new Evreria.Exceptions.ClsException(
					exc,
					ClsIpsGlobal.Rm.GetMessage(
					"MethodFailed",
					"Evreria.IPSLib.ClsConvertTIFFToPDF.Execute"),
					lErrPos);
			}
			catch (Exception err)
			{
				throw new Evreria.Exceptions.ClsException(
					err,
					ClsIpsGlobal.Rm.GetMessage(
					"MethodFailed",
					"Evreria.IPSLib.ClsConvertTIFFToPDF.Execute"),
					lErrPos);
			}
		}
	}
}
