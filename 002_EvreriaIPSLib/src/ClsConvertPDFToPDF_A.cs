/*
 * Converts a PDF file to PDF/A with the LuraTech PDF library. If the library reports that the
 * source already conforms, no output file is written. The constructor only stores four licence
 * strings. Execute parses them into numbers, checks its arguments, opens the source and creates
 * the licence and document objects. It then maps the three text options onto recode properties and
 * exports the result to the target path. Each step first records a label in a position string, so
 * failures are rethrown as Evreria exceptions carrying that label and a resource message.
 */
using System;
using LuraTech.PDF;
using System.IO;
using Microsoft.Win32;

namespace Evreria.IPSLib
{
	/// <summary>
	/// converts PDF to PDF/A
	/// necessary licenses for components:
	/// [LuraTech filter for PDF]
	/// JBIG2 - Codec (optional for DJbig2)
	/// JBIG2 - Codec with transmission (optinal)
	/// </summary>
	public class ClsConvertPDFToPDF_A
	{
		/// <summary>
		/// Numeric codes handed to SetRecodeProperty. The names give their role, and the three
		/// switches in Execute choose among the format codes by the caller's text options.
		/// </summary>
		private const uint cFormatNone = 0;
		private const uint cFormatG4 = 3;
		private const uint cFormatJpeg = 6;
		private const uint cFormatJbig2 = 8;
		private const uint cFormatJpeg2K = 9;
		private const uint cJbig2CodingEmbed = 2;
		private const uint cQualityLow = 3;
		private const uint cRecodeEnabled = 1;

		/// <summary>
		/// The licence values are kept as text and parsed only when Execute runs, so a bad value is
		/// reported on the first conversion, not at construction.
		/// </summary>
		string mPDFLic1;
		string mPDFLic2;
		string mJBIG2_1;
		string mJBIG2_2;

		/// <summary>
		/// Stores the licence strings without checking them. Null or non-numeric text is accepted
		/// here and rejected later by Execute.
		/// </summary>
		public ClsConvertPDFToPDF_A(string pPDFLic1, string pPDFLic2, string pJBIG2_1, string pJBIG2_2)
		{
            mPDFLic1 = pPDFLic1;
            mPDFLic2 = pPDFLic2;
            mJBIG2_1 = pJBIG2_1;
            mJBIG2_2 = pJBIG2_2;
		}

		/// <summary>
        /// converts a pfd file to pdf/a
        /// </summary>
        /// <param name="pPdfFile">your source-pdf-file</param>
        /// <param name="pPdf_a_Name">the path and name for your new pdf/a-format file</param>
        /// <param name="pSegmentationForeground">pdf/a allows you to choose the segmentations for foreground and background separatly. Specify here, what to use for the foreground ("JPEG2000", "JPEG" or "None").</param>
        /// <param name="pSegmentationBackgroud">pdf/a allows you to choose the segmentations for foreground and background separatly. Specify here, what to use for the background ("JPEG2000", "JPEG" or "None").</param>
        /// <param name="pCompression">pdf/a allows to choose the compression method. This parameter specifies, what compression to use ("Fax_G4" or "JBIG2")</param>
        /// <param name="pMediumName">the Evreria medium name</param>
        /// <param name="pDocumentName">the Evreria document name</param>
		public void Execute(
            string pPdfFile,
            string pPdf_a_Name,
            string pSegmentationForeground,
            string pSegmentationBackgroud,
            string pCompression,
            string pMediumName,
            string pDocumentName)
        {
			// Label of the current step. It is updated before each risky call and passed into
			// every exception thrown below, so the failing step can be identified.
			string lErrPos = "Start";

			try
			{
				long lPDF_Lic1 = 0;
				long lPDF_Lic2 = 0;
				long lJBIG2_1 = 0;
				long lJBIG2_2 = 0;
				// Each value is parsed in turn with its label set first, so the label names the
				// first value that failed. Any parse failure (null, empty, non-numeric or out of
				// the long range) becomes one explicit exception whose message holds all four raw
				// strings, with null shown as an empty string.
				try
				{
					lErrPos = "check PDF Lic 1";
					lPDF_Lic1 = long.Parse(mPDFLic1);
					lErrPos = "check PDF Lic 2";
					lPDF_Lic2 = long.Parse(mPDFLic2);
					lErrPos = "check JBIG2 Lic 1";
					lJBIG2_1 = long.Parse(mJBIG2_1);
					lErrPos = "check JBIG2 Lic 2";
					lJBIG2_2 = long.Parse(mJBIG2_2);
				}
				catch
				{
					throw new Evreria.Exceptions.ClsExplicitException(
						ClsIpsGlobal.Rm.GetMessage(
						"InvaildLuraTechLic",
						String.IsNullOrEmpty(mPDFLic1) ? "" : mPDFLic1,
						String.IsNullOrEmpty(mPDFLic2) ? "" : mPDFLic2,
						String.IsNullOrEmpty(mJBIG2_1) ? "" : mJBIG2_1,
						String.IsNullOrEmpty(mJBIG2_2) ? "" : mJBIG2_2
						),
						lErrPos);
				}

				try
				{
					// The five option and path arguments are rejected when null or empty, before
					// the source file is opened. Medium and document names are not checked because
					// they only appear in messages.
					if (String.IsNullOrEmpty(pPdfFile))
					{
						throw new Evreria.Exceptions.ClsExplicitException(
							ClsIpsGlobal.Rm.GetMessage("NullReference", "pPdfFile"),
							lErrPos);
					}
					if (String.IsNullOrEmpty(pPdf_a_Name))
					{
						throw new Evreria.Exceptions.ClsExplicitException(
							ClsIpsGlobal.Rm.GetMessage("NullReference", "pPDFExport"),
							lErrPos);
					}
					if (String.IsNullOrEmpty(pSegmentationForeground))
					{
						throw new Evreria.Exceptions.ClsExplicitException(
							ClsIpsGlobal.Rm.GetMessage("NullReference", "pSegmentationForegrund"),
							lErrPos);
					}
					if (String.IsNullOrEmpty(pSegmentationBackgroud))
					{
						throw new Evreria.Exceptions.ClsExplicitException(
							ClsIpsGlobal.Rm.GetMessage("NullReference", "pSegmentationBackgroud"),
							lErrPos);
					}
					if (String.IsNullOrEmpty(pCompression))
					{
						throw new Evreria.Exceptions.ClsExplicitException(
							ClsIpsGlobal.Rm.GetMessage("NullReference", "pCompression"),
							lErrPos);
					}

	                // The document object is built from this read-only stream, which stays open
	                // until after the export further down.
	                using (System.IO.FileStream lInFileStream = new FileStream(pPdfFile, FileMode.Open, FileAccess.Read))
	                {
	                    // A zero-length file is refused with its own message instead of being
	                    // handed to the library.
	                    if (lInFileStream.Length == 0)
	                    {
	                        throw new Evreria.Exceptions.ClsExplicitException(
	                            ClsIpsGlobal.Rm.GetMessage("FileIsEmpty", pPdfFile),
	                            lErrPos);
	                    }

	                    lErrPos = "set lisence";
	                    PDFLicense lPDFLic = null;
	                    PDFDocument lPDFDoc = null;

	                    try
	                    {
	                        lErrPos = "new PDFLicense";
	                        // The parsed longs are cast to uint. Unless the build enables overflow
	                        // checking, values outside the uint range wrap instead of failing; for
	                        // example, 4294967296 becomes 0.
	                        lPDFLic = new PDFLicense((uint)lPDF_Lic1, (uint)lPDF_Lic2);
	                        lErrPos = "new pdf document";
	                        lPDFDoc = new PDFDocument(lPDFLic, lInFileStream);
	                    }
	                    catch (Exception ex)
	                    {
	                        // Any failure while creating the licence or loading the document is
	                        // reported as a licensing failure, whatever its cause, with the
	                        // original exception passed along.
	                        throw new Evreria.Exceptions.ClsExplicitException(ex, ClsIpsGlobal.Rm.GetMessage("LuraTechLicensingFailed"), lErrPos);
	                    }

	                    // Recode settings are applied and the output is written only when the
	                    // source is not already PDF/A. For a conforming source, Execute returns
	                    // without creating pPdf_a_Name.
	                    if (!(lPDFDoc.IsPdfAConform()))
	                    {
	                        // JBIG2 global coding is set first, independent of the compression
	                        // option chosen below.
	                        lPDFDoc.SetRecodeProperty(RecodeProperty.PdfAJbig2GlobalCodingMethod, cJbig2CodingEmbed);

	                        // The background choice sets the Format property. Matching ignores
	                        // case, so "JPEG2000" and "jpeg2000" both work. Any other value aborts
	                        // before the output file is created.
	                        switch (pSegmentationBackgroud.ToLower())
	                        {
	                            case "jpeg2000":
	                                lPDFDoc.SetRecodeProperty(RecodeProperty.Format, cFormatJpeg2K);
	                                break;
	                            case "jpeg":
	                                lPDFDoc.SetRecodeProperty(RecodeProperty.Format, cFormatJpeg);
	                                break;
	                            case "none":
	                                lPDFDoc.SetRecodeProperty(RecodeProperty.Format, cFormatNone);
	                                break;
	                            default:
	                                throw new Evreria.Exceptions.ClsExplicitException(
	                                   ClsIpsGlobal.Rm.GetMessage("UnknownSegmantation", pSegmentationBackgroud), lErrPos);
	                        }

	                        // Quality and resolution threshold are fixed values here, not taken
	                        // from the arguments.
	                        lPDFDoc.SetRecodeProperty(RecodeProperty.PdfAJbig2Quality, cQualityLow);
	                        lPDFDoc.SetRecodeProperty(RecodeProperty.ResolutionThreshold, 60);

	                        // The foreground choice accepts the same three names but sets
	                        // JpegBWFormat instead of Format.
	                        switch (pSegmentationForeground.ToLower())
	                        {
	                            case "jpeg2000":
	                                lPDFDoc.SetRecodeProperty(RecodeProperty.JpegBWFormat, cFormatJpeg2K);
	                                break;
	                            case "jpeg":
	                                lPDFDoc.SetRecodeProperty(RecodeProperty.JpegBWFormat, cFormatJpeg);
	                                break;
	                            case "none":
	                                lPDFDoc.SetRecodeProperty(RecodeProperty.JpegBWFormat, cFormatNone);
	                                break;
	                            default:
	                                throw new Evreria.Exceptions.ClsExplicitException(
	                                    ClsIpsGlobal.Rm.GetMessage("UnknownSegmantation", pSegmentationForeground), lErrPos);
	                        }

	                        lPDFDoc.SetRecodeProperty(RecodeProperty.JpegBWQuality, cQualityLow);
	                        lPDFDoc.SetRecodeProperty(RecodeProperty.ColorSpaceResolutionThreshold, 60);

	                        // Compression accepts only "fax_g4" or "jbig2", in any case, and sets
	                        // BWFormat. Unlike the segmentations, it has no "none".
	                        switch (pCompression.ToLower())
	                        {
	                            case "fax_g4":
	                                lPDFDoc.SetRecodeProperty(RecodeProperty.BWFormat, cFormatG4);
	                                break;
	                            case "jbig2":
	                                lPDFDoc.SetRecodeProperty(RecodeProperty.BWFormat, cFormatJbig2);
	                                break;
	                            default:
	                                throw new Evreria.Exceptions.ClsExplicitException(
	                                    ClsIpsGlobal.Rm.GetMessage("UnknownCompression", pCompression), lErrPos);
	                        }

	                        // PDF/A-1 output is always requested. The JPX flag is read back from
	                        // the document, so it is enabled whenever either layer is JPEG2000;
	                        // for example, background "jpeg" with foreground "JPEG2000" still
	                        // enables it.
	                        lPDFDoc.SetRecodeProperty(RecodeProperty.PdfA1, cRecodeEnabled);
	                        if (lPDFDoc.GetRecodeProperty(RecodeProperty.JpegBWFormat) == cFormatJpeg2K ||
	                            lPDFDoc.GetRecodeProperty(RecodeProperty.Format) == cFormatJpeg2K)
	                        {
	                            lPDFDoc.SetRecodeProperty(RecodeProperty.PdfAJpx, cRecodeEnabled);
	                        }

	                        // File.Create replaces an existing target file. The label changes only
	                        // after the file exists, so a failure creating it is reported under
	                        // the previous label.
	                        using (FileStream lFileStr = File.Create(pPdf_a_Name))
	                        {
	                            lErrPos = "Export PDF_A";
	                            lPDFDoc.Export(lFileStr);
	                            lFileStr.Close();
	                        }
	                    }
	                    // Closing is given its own label so that a failure while releasing the
	                    // source is attributed to this step.
	                    lErrPos = "Close Original PDF";
	                    lInFileStream.Close();
	                }
				}
				catch (Evreria.Exceptions.ClsException exc)
				{
					// Errors from the conversion steps are wrapped with a message naming the
					// source file, medium and document. The general catch below builds the same
					// wrapper.
					throw new Evreria.Exceptions.ClsException(
						exc,
						ClsIpsGlobal.Rm.GetMessage(
						"ConvertPDFToPDF_AFailed",
						pPdfFile,
						pMediumName,
						pDocumentName),
						lErrPos);
				}
				catch (Exception err)
				{
					throw new Evreria.Exceptions.ClsException(
						err,
						ClsIpsGlobal.Rm.GetMessage(
						"ConvertPDFToPDF_AFailed",
						pPdfFile,
						pMediumName,
						pDocumentName),
						lErrPos);
				}
			}
			catch (Evreria.Exceptions.ClsExplicitException err)
			{
				// Explicit exceptions reaching this level, such as the licence parsing error, are
				// passed on in a new explicit exception with no added message.
				throw new Evreria.Exceptions.ClsExplicitException(err);
			}
			catch (Evreria.Exceptions.ClsException exc)
			{
				// Remaining exceptions get an outer MethodFailed message naming the method. A
				// conversion error caught above therefore ends up nested inside two wrappers.
				throw new Evreria.Exceptions.ClsException(
					exc,
					ClsIpsGlobal.Rm.GetMessage(
					"MethodFailed",
					"ConvertPDFToPDF_A"),
					lErrPos);
			}
			catch (Exception err)
			{
				throw new Evreria.Exceptions.ClsException(
					err,
					ClsIpsGlobal.Rm.GetMessage(
					"MethodFailed",
					"ConvertPDFToPDF_A"),
					lErrPos);
			}
        }
	}
}
