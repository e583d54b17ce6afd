/*
 * Re-encodes an image as JPEG with ImagXpress, either replacing the contents of a stream or
 * writing a new file from a source file path. Both overloads unlock the runtime, build JPEG save
 * options from the chrominance and luminance values, load the image, optionally resample it to a
 * target resolution, and then reduce its colour depth to the requested bits per pixel before
 * saving. For the smallest depth a fixed Binarize is tried first; if it throws, the failure is
 * logged and a dithered 1-bit reduction is used instead. The finally block disposes the SDK
 * objects and forces a garbage collection.
 */
using System;
using System.IO;
using System.Drawing;
using Accusoft.ImagXpressSdk;
using Evreria.Exceptions;
using Evreria.Logging;
using Evreria.Resources;

namespace Evreria.IPSLib
{
	/// <summary>Methods for process for conversion of images into other formats</summary>
	public class ClsConvertTIFFToJPEG
	{
		//ImagXpress runtime unlock codes (placeholders)
		private const int UnlockKey1 = 0;
		/// <summary>
		/// Both overloads pass the four values to UnlockRuntime in this order.
		/// </summary>
		private const int UnlockKey2 = 0;
		private const int UnlockKey3 = 0;
		private const int UnlockKey4 = 0;

		/// <summary>
		/// Konvertiert ein MediumStream (TIFF) in ein MediumStream (JPEG)
		/// </summary>
		/// <param name="pMediumStream">MediumStream</param>
		public void Execute(Stream pMediumStream, int chrominance, int luminance, bool UseOriginalDpi, int Dpi, bool UseGrayscale, bool Grayscale, ClsConvertTools.BitPerPixel Bpp, ClsLogManager2 logmanager)
		{
			//Local Datas
			string					LocalCurrentMethod = "Start";
  		    // Kept outside the try so the finally block can dispose whatever was created; each
  		    // stays null until its step completes.
  		    ImagXpress _objImagXpress = null;
            ImageX _objImageX = null;
            Processor _objImageProcessor = null;

			try
			{ 
				//Param check
				if(pMediumStream == null)
				{
					// A null stream stops the conversion before any SDK object is created.
					throw(new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference","MediumStream"),LocalCurrentMethod));
				}

				LocalCurrentMethod = "Licensing";			
				_objImagXpress = new ImagXpress();
                _objImagXpress.Licensing.UnlockRuntime(UnlockKey1, UnlockKey2, UnlockKey3, UnlockKey4);
			
				//Define parameters

				SaveOptions		objImagXpressSaveOptions = new SaveOptions();
				// JPEG quality is set from the chrominance and luminance arguments.
				objImagXpressSaveOptions.Format			 = ImageXFormat.Jpeg;
				objImagXpressSaveOptions.Jpeg.Chrominance = chrominance;
				objImagXpressSaveOptions.Jpeg.Luminance = luminance;
				// Grayscale is applied only when UseGrayscale is true; otherwise the save option
				// keeps its default and the Grayscale argument has no effect.
				if(UseGrayscale)
					objImagXpressSaveOptions.Jpeg.Grayscale = Grayscale;

				LocalCurrentMethod ="Create imageX";
				_objImageX = ImageX.FromStream(_objImagXpress, pMediumStream);
				_objImageProcessor = new Processor(_objImagXpress, _objImageX);
				
				// Resampling happens only when the original resolution is not kept.
				if (UseOriginalDpi == false)
				{
					//check dpi
					_objImageProcessor.Image.ImageXData.Resolution.Units = GraphicsUnit.Millimeter;
					// The resolution in pixels per millimetre is divided by 0.0393, roughly inches
					// per millimetre, to give dots per inch: 300 dpi is about 11.811 px/mm, and
					// 11.811 / 0.0393 = 300.5, which truncates to 300.
					int height = (int)(_objImageProcessor.Image.Resolution.Dimensions.Height/0.0393);

					// An image without a resolution (height 0) keeps its size.
					if (height != 0 && height != Dpi)
					{
						Size _size = new Size();
						// Both dimensions are scaled by Dpi / height, using the vertical
						// resolution only: a 2480 x 3508 image at 300 dpi with Dpi 200 becomes
						// 1653 x 2338 after truncation.
						_size.Height = (int)((double)_objImageProcessor.Image.ImageXData.Height / height * Dpi);
						_size.Width = (int)((double)_objImageProcessor.Image.ImageXData.Width / height * Dpi);
						_objImageProcessor.Resize(_size, ResizeType.Normal);
						// After the resize the resolution is set to Dpi per inch on both axes, so
						// the saved file reports the new density.
						_objImageProcessor.Image.ImageXData.Resolution.Units = GraphicsUnit.Inch;
						_objImageProcessor.Image.ImageXData.Resolution.Dimensions = new SizeF(Dpi, Dpi);
					}

				}

				// Depth reduction runs after any resize, and a Bpp value without a case here keeps
				// the image's current depth.
				switch(Bpp)
				{
                    #region bpp
                    case ClsConvertTools.BitPerPixel.Bpp2:

                            try
                            {

                                LocalCurrentMethod = "Binarize";
                                // Fixed QuickText settings with equal low and high thresholds of
                                // 140 and no blur.
                                _objImageProcessor.Binarize(BinarizeMode.QuickText, 140, 140, 0, 1, 0, 100, BinarizeBlur.None);

                            }
                            catch (Exception e)
                            {
                                // A failed binarize does not stop the conversion: the error is
                                // logged, and the image is reduced to 1 bit per pixel with
                                // Floyd-Steinberg dithering instead.
                                ClsException myexception = new ClsException(e, ClsIpsGlobal.Rm.GetMessage("AutoBinarizeMemoryFailed"), LocalCurrentMethod);

                                logmanager.Log(myexception, ClsLogging.enEntryTyp.error, 0);


                                LocalCurrentMethod = "ColorDepth 1";
                                _objImageProcessor.ColorDepth(1, PaletteType.Optimized, DitherType.FloydSteinberg);

                            }
						
						break;

					case ClsConvertTools.BitPerPixel.Bpp8:

						LocalCurrentMethod = "ColorDepth 8";
						// The 8 and 24 bits-per-pixel cases use an optimized palette with
						// Floyd-Steinberg dithering.
						_objImageProcessor.ColorDepth(8, PaletteType.Optimized,	DitherType.FloydSteinberg);
						break;

					case ClsConvertTools.BitPerPixel.Bpp24:

						LocalCurrentMethod = "ColorDepth 24";
						_objImageProcessor.ColorDepth(24, PaletteType.Optimized, DitherType.FloydSteinberg);
						break;
					#endregion
				}

				
				LocalCurrentMethod = "Save";
				pMediumStream.Seek(0, SeekOrigin.Begin);
				// The input stream is rewound and truncated so the JPEG replaces the original
				// bytes with nothing left over; a failure before this point leaves the source
				// intact.
				pMediumStream.SetLength(0);
				_objImageProcessor.Image.SaveStream(pMediumStream, objImagXpressSaveOptions);
			}
            catch (ClsExplicitException _E)
            {
                // Explicit exceptions, such as the one from the null-argument check, are rethrown
                // unchanged.
                throw _E;
            }
            catch (ClsException _e)
            {
                // Other failures are wrapped with a conversion-failed message and the last step
                // label.
                throw new ClsException(_e, ClsIpsGlobal.Rm.GetMessage("ConvertByStreamJPEGToTIFFFailed"), LocalCurrentMethod);
            }
            catch (Exception _e)
            {
                throw new ClsException(_e, ClsIpsGlobal.Rm.GetMessage("ConvertByStreamJPEGToTIFFFailed"), LocalCurrentMethod);
            }
			finally
			{
			    if(_objImageProcessor != null)
			        _objImageProcessor.Dispose();
			    if(_objImageX != null)    
			        _objImageX.Dispose();
			    if(_objImagXpress != null)
			        _objImagXpress.Dispose();

                // Runs on success and on failure, after the three SDK objects have been disposed.
                GC.Collect();
                GC.WaitForPendingFinalizers();
			}
		}

		/// <summary>
		/// Konvertiert ein komprimiertes DAAD Image in ein JPEG Image
		/// </summary>
		/// <param name="pTiffFileName">String</param>
		/// <param name="pNewJpegFileName">String</param>
		/// <param name="chrominance">int</param>
		/// <param name="luminance">int</param>
		/// <param name="UseOriginalDpi">bool</param>
		/// <param name="Dpi">int</param>
		/// <param name="Bpp">ClsConvertTools.BitPerPixel</param>
		public void Execute(string pTiffFileName, string pNewJpegFileName, int chrominance, int luminance, bool UseOriginalDpi, int Dpi, ClsConvertTools.BitPerPixel Bpp, ClsLogManager2 logmanager)
		{
			//Local Datas
			string					LocalCurrentMethod = "Start";
          	// The same three objects as in the stream overload, disposed in the finally block.
          	ImagXpress _objImagXpress = null;
        	ImageX _objImageX = null;
        	Processor _objImageProcessor = null;
			
			try
			{ 
				//Param check
				if(pTiffFileName == null || pTiffFileName == "")
				{
					// An empty string counts as missing, just like null.
					throw(new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference","pTiffFileName"),LocalCurrentMethod));
				}

                if (pNewJpegFileName == null || pNewJpegFileName == "")
				{
					throw(new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference","pNewJpegFileName"),LocalCurrentMethod));
				}

                // The source must exist before any SDK work starts, and the message names the
                // missing path.
                if (File.Exists(pTiffFileName) == false)
                {
                    throw (new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("FileNotExists", pTiffFileName), LocalCurrentMethod));
                }

				LocalCurrentMethod = "Licensing";			
				_objImagXpress = new ImagXpress();
                _objImagXpress.Licensing.UnlockRuntime(UnlockKey1, UnlockKey2, UnlockKey3, UnlockKey4);
			
				//Define parameters

				SaveOptions		objImagXpressSaveOptions = new SaveOptions();
				// Same JPEG options as in the stream overload, but without a grayscale setting.
				objImagXpressSaveOptions.Format			 = ImageXFormat.Jpeg;
				objImagXpressSaveOptions.Jpeg.Chrominance = chrominance;
				objImagXpressSaveOptions.Jpeg.Luminance = luminance;

				LocalCurrentMethod = "Create imageX";
				// The source file is only read here; the JPEG is written to a separate path.
				_objImageX = ImageX.FromFile(_objImagXpress, pTiffFileName);
				_objImageProcessor = new Processor(_objImagXpress, _objImageX);
				
				if (UseOriginalDpi == false)
				{
					//check dpi
					_objImageProcessor.Image.ImageXData.Resolution.Units = GraphicsUnit.Millimeter;
					// Same dpi derivation as in the stream overload, e.g. 7.874 px/mm / 0.0393 =
					// 200.4, which truncates to 200.
					int height = (int)(_objImageProcessor.Image.Resolution.Dimensions.Height/0.0393);

					// Images that report no resolution, or that are already at the target, keep
					// their size.
					if (height != 0 && height != Dpi)
					{
						Size _size = new Size();
                        _size.Height = (int)(((double)_objImageProcessor.Image.ImageXData.Height / height) * Dpi);
                        _size.Width = (int)(((double)_objImageProcessor.Image.ImageXData.Width / height) * Dpi);
                        _objImageProcessor.Resize(_size, ResizeType.Normal);
						_objImageProcessor.Image.ImageXData.Resolution.Units = GraphicsUnit.Inch;
                        _objImageProcessor.Image.ImageXData.Resolution.Dimensions = new SizeF((float)Dpi, (float)Dpi);
					}

				}

				switch(Bpp)
				{
						#region bpp
					case ClsConvertTools.BitPerPixel.Bpp2:
				
						try
						{
					
							LocalCurrentMethod = "Binarize";
							// Same fixed binarize as in the stream overload, with the same
							// fallback to 1-bit dithering on failure.
							_objImageProcessor.Binarize(BinarizeMode.QuickText, 140, 140, 0, 1, 0, 100, BinarizeBlur.None);

						}
						catch (Exception e)
						{
                            // Unlike in the stream overload, the logged message names the source
                            // file.
                            ClsException myexception = new ClsException(e, ClsIpsGlobal.Rm.GetMessage("AutoBinarizeFailed", pTiffFileName), LocalCurrentMethod);

                            logmanager.Log(myexception, ClsLogging.enEntryTyp.error, 0);


							LocalCurrentMethod = "ColorDepth 1";
							_objImageProcessor.ColorDepth(1, PaletteType.Optimized, DitherType.FloydSteinberg);
                           
						}

						break;

					case ClsConvertTools.BitPerPixel.Bpp8:

						LocalCurrentMethod = "ColorDepth 8";
						_objImageProcessor.ColorDepth(8, PaletteType.Optimized,	DitherType.FloydSteinberg);
						break;

					case ClsConvertTools.BitPerPixel.Bpp24:

						LocalCurrentMethod = "ColorDepth 24";
						_objImageProcessor.ColorDepth(24, PaletteType.Optimized, DitherType.FloydSteinberg);
						break;
						#endregion
				}
 
				
				LocalCurrentMethod = "Save";
				// Writes the JPEG to pNewJpegFileName using the options built above.
				_objImageProcessor.Image.Save(pNewJpegFileName, objImagXpressSaveOptions);

			}
            catch (ClsExplicitException _E)
            {
                // Explicit exceptions from the argument checks pass through unchanged.
                throw _E;
            }
            catch (ClsException _e)
            {
                // Other failures are reported with both file paths and the last step label.
                throw new ClsException(_e, ClsIpsGlobal.Rm.GetMessage("ConvertTIFFToJPEGFailed", pTiffFileName, pNewJpegFileName), LocalCurrentMethod);
            }
            catch (Exception _e)
            {
                throw new ClsException(_e, ClsIpsGlobal.Rm.GetMessage("ConvertTIFFToJPEGFailed", pTiffFileName, pNewJpegFileName), LocalCurrentMethod);
            }
			finally
			{
			    if(_objImageProcessor != null)
			        _objImageProcessor.Dispose();
			    if(_objImageX != null)    
			        _objImageX.Dispose();
			    if(_objImagXpress != null)
			        _objImagXpress.Dispose();

                // A collection is forced after disposal on every exit path, as in the stream
                // overload.
                GC.Collect();
                GC.WaitForPendingFinalizers();
			}
		}
	}
}
