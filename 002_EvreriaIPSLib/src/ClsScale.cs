/*
 * Scales raster images with the ImagXpress SDK and writes the result back over the source stream
 * or file. An image is scaled either by a percentage or to fit inside a maximum width and height,
 * and both ways keep the aspect ratio. Every method follows the same path: create and unlock an
 * ImagXpress instance, load an ImageX from the stream (rewound to position 0) or from the file,
 * build SaveOptions, resize through a Processor, then truncate and rewrite the stream or overwrite
 * the file. The output keeps the input format, except in ExecuteJpegOutput, which first converts
 * the image to progressive JPEG and then scales that JPEG. Each failure is wrapped in a
 * ClsException with a localized message from ClsIpsGlobal.Rm and the name of the last step
 * reached.
 */
using System;
using System.IO;
using System.Drawing;

using Accusoft.ImagXpressSdk;

using Evreria.Exceptions;


/*****************************************************************************/
// CLASS   : ClsScale
/// <summary>
/// Die Klasse ClsScale dient zum Skalieren von Bildern. <br/>
/// Da die Objekte weiterhin zur Verfügung stehen muss bei Interchangebestandteilen
/// immer eine verkleinerte Version gespeichert werden. <br/>
/// Bild können bis zu einem Maximalwert oder proportional verkleinert werden. <br/>
/// Die Maximalwerte in x und y Richtung sind einstellbar.
/// </summary>
/*****************************************************************************/
namespace Evreria.IPSLib{
	/// <summary>
	/// Has no fields, so separate calls share no state. The six public methods are overloads of
	/// three operations: percentage zoom, fit within limits keeping the format, and fit within
	/// limits as JPEG, each offered for a stream and for a file path.
	/// </summary>
	public class ClsScale
	{
       

        /// <summary>
        /// Nothing to initialise; each method creates and releases its own SDK objects.
        /// </summary>
        public ClsScale()
		{
		
		}


        #region CoAScale-Method
     

		/// <summary>
		/// Skaliert ein Bild proportional.
		/// </summary>
		/// <param name="pZoomFaktor">Zoomfaktor</param>
        /// <param name="pMediumStream">Medien Objekt zum skalieren</param>
		/// <param name="pMediumName">Name des Mediums</param>
		/// <param name="pDocumentName">Name des Dokuments</param>
		public void Execute(int pZoomFaktor, System.IO.Stream pMediumStream, 
			string pMediumName, string pDocumentName)
		{
			// Names the stage reached so far. Every catch passes it to the ClsException, so a
			// failure can be traced to the assignment made last before the throw.
			string step = "Start";

			try
			{
                Accusoft.ImagXpressSdk.ImagXpress imagX;
                Accusoft.ImagXpressSdk.Processor prc;
                Accusoft.ImagXpressSdk.ImageX img;

                step = "Licensing";
                imagX = new Accusoft.ImagXpressSdk.ImagXpress(); 
                // Unlocks the runtime on this instance before any image is loaded or processed;
                // the same call starts every method in this class.
                imagX.Licensing.UnlockRuntime(0, 0, 0, 0);
                
                // Rewinds so decoding starts at the first byte even if the caller left the
                // position at the end, for example right after writing the image into a
                // MemoryStream.
                pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
				
				img = Accusoft.ImagXpressSdk.ImageX.FromStream(imagX, pMediumStream);
				// The Processor works on img itself, so Resize changes the image that is saved
				// below; no separate result image is produced.
				prc = new Accusoft.ImagXpressSdk.Processor(imagX, img);

		  			
				try
				{
					// Percentage scaling in float, truncated toward zero by the int cast: 800x600
					// at zoom 25 gives 200x150, and a width of 101 at zoom 33 gives 33.33, kept as
					// 33. Zoom 100 keeps the size, values above 100 enlarge, and zoom 0 asks for a
					// 0x0 image. Both axes use the same factor, so apart from truncation the
					// aspect ratio is kept.
					int width = (int)((float)img.ImageXData.Width * pZoomFaktor / 100f);
					int height = (int)((float)img.ImageXData.Height * pZoomFaktor / 100f);

                    prc.Resize(new System.Drawing.Size(width, height), ResizeType.Normal);
		  		
					step = "CreateSaveOptions";
                    Accusoft.ImagXpressSdk.SaveOptions saveOptions = new Accusoft.ImagXpressSdk.SaveOptions();
                    // The output keeps the input format, so a TIFF stays TIFF and a JPEG stays
                    // JPEG.
                    saveOptions.Format = img.ImageXData.Format;
                   
                    // TIFF output reuses the source compression and is written as a single page.
                    if (img.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Tiff)
                        saveOptions.Tiff.Compression = img.ImageXData.Compression;
			 
                    if (img.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Tiff)
                        saveOptions.Tiff.MultiPage = false;

                    // JPEG output uses default subsampling and progressive encoding, the same
                    // settings ExecuteJpegOutput always applies.
                    if (img.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Jpeg)
                        saveOptions.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.Default;

                    if (img.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Jpeg)
                        saveOptions.Jpeg.Progressive = true;

                    // Rewind and empty the stream so the scaled image replaces the original bytes.
                    pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                    // SetLength(0) matters when the scaled image is smaller than the original;
                    // without it the old bytes past the new end would stay behind as a tail. The
                    // .NET Stream API throws NotSupportedException here if the stream cannot seek
                    // or be written.
                    pMediumStream.SetLength(0);
					step = "Save image";
					img.SaveStream(pMediumStream, saveOptions);
			  		
					step = "DisposeProcessor";
					prc.Dispose();
			
					step = "DisposeImageX";
					img.Dispose();
			
					step = "DisposeImageXPress";
					imagX.Dispose();


				}
				catch (ClsException exp)
				{
					// The inner catches attach the ScaleFailed message with the medium and
					// document names. The outer catches then wrap the result once more with
					// MethodFailed and this overload's signature text.
					throw new ClsException(exp, 
						ClsIpsGlobal.Rm.GetMessage("ScaleFailed", pMediumStream, pMediumName, pDocumentName), step);
				}
				catch (Exception exp)
				{
					throw new ClsException(exp, 
						ClsIpsGlobal.Rm.GetMessage("ScaleFailed", pMediumStream, pMediumName, pDocumentName), step);
				}
				finally
				{
					#region Resource-Management
					// The finally block runs after both the normal path and a rethrow, so the SDK
					// objects are also released when loading succeeded but resizing or saving
					// failed.
					if (prc != null)
					{
						prc.Dispose();
					}
					if (img != null)
					{
						img.Dispose();
					}
					if (imagX != null)
					{
						imagX.Dispose();
					}
					#endregion
				}
			}


			catch (ClsExplicitException exp)
			{
				// Fehler wurde bereits abgefangen - einfach weitergeben
				throw new ClsExplicitException(exp);
			}

			catch (ClsException exp)
			{
				// Any exception that leaves this method therefore reaches the caller as a
				// ClsException built from the original exception, the signature text and the
				// current step.
				throw new ClsException(exp, 
					ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsScale.Execute (int, Stream, string, string)"), step);
			}
			catch (Exception exp)
			{
				throw new ClsException(exp, 
					ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsScale.Execute (int, Stream, string, string)"), step);
			}

		}

		/// <summary>
		/// Skaliert ein Bild proportional.
		/// </summary>
		/// <param name="pZoomFaktor">Zoomfaktor</param>
		/// <param name="pFileName">Datei zum skalieren</param>
		/// <param name="pMediumName">Name des Mediums</param>
		/// <param name="pDocumentName">Name des Dokuments</param>
		public void Execute(int pZoomFaktor, string pFileName, 
			string pMediumName, string pDocumentName)
		{
			string step = "Start";

			try
			{
                Accusoft.ImagXpressSdk.ImagXpress imagX;
                Accusoft.ImagXpressSdk.Processor prc;
                Accusoft.ImagXpressSdk.ImageX img;

                step = "Licensing";
                imagX = new Accusoft.ImagXpressSdk.ImagXpress(); 
                imagX.Licensing.UnlockRuntime(0, 0, 0, 0);
 
				// Loads directly from the path; the scaled image is saved to the same path below,
				// replacing the original file.
				img = Accusoft.ImagXpressSdk.ImageX.FromFile(imagX,pFileName);
				prc =  new Accusoft.ImagXpressSdk.Processor(imagX, img);
		  			
				try
				{
					// Same percentage rule as the stream overload: 1200x900 at zoom 50 gives
					// 600x450.
					int width = (int)((float)img.ImageXData.Width * pZoomFaktor / 100f);
					int height = (int)((float)img.ImageXData.Height * pZoomFaktor / 100f);

                    prc.Resize(new System.Drawing.Size(width, height), ResizeType.Normal);
		  		
					step = "CreateSaveOptions";
                    Accusoft.ImagXpressSdk.SaveOptions saveOptions = new Accusoft.ImagXpressSdk.SaveOptions();
                    saveOptions.Format = img.ImageXData.Format;
                   
                    if (img.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Tiff)
                        saveOptions.Tiff.Compression = img.ImageXData.Compression;
			 
                    if (img.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Tiff)
                        saveOptions.Tiff.MultiPage = false;

                    if (img.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Jpeg)
                        saveOptions.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.Default;

                    if (img.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Jpeg)
                        saveOptions.Jpeg.Progressive = true;

					step = "Save image";
					// Overwrites pFileName in place, using the format options of the source image;
					// no separate output file is written.
					img.Save(pFileName,saveOptions);
			  		
					step = "DisposeProcessor";
					prc.Dispose();
			
					step = "DisposeImageX";
					img.Dispose();
			
					step = "DisposeImageXPress";
					imagX.Dispose();
				}
				catch (ClsException exp)
				{
					throw new ClsException(exp, 
						ClsIpsGlobal.Rm.GetMessage("ScaleFailed", pFileName , pMediumName, pDocumentName), step);
				}
				catch (Exception exp)
				{
					throw new ClsException(exp, 
						ClsIpsGlobal.Rm.GetMessage("ScaleFailed", pFileName , pMediumName, pDocumentName), step);
				}
				finally
				{
					#region Resource-Management
					if (prc != null)
					{
						prc.Dispose();
					}
					if (img != null)
					{
						img.Dispose();
					}
					if (imagX != null)
					{
						imagX.Dispose();
					}
					#endregion
				}
			}


			catch (ClsExplicitException exp)
			{
				// Fehler wurde bereits abgefangen - einfach weitergeben
				throw new ClsExplicitException(exp);
			}

			catch (ClsException exp)
			{
				// Wraps with the signature text of this file overload, so the message tells the
				// two zoom overloads apart.
				throw new ClsException(exp, 
					ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsScale.Execute (int, string, string, string)"), step);
			}

			catch (Exception exp)
			{
				throw new ClsException(exp, 
					ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsScale.Execute (int, string, string, string)"), step);
			}

		}


		/// <summary>
		/// Skaliert ein Bild bis zu einer maximalen Breite bzw. Höhe.
		/// </summary>
        /// <param name="pMaxWidth">Maximale Breite ralative eines Punktes.</param>
        /// <param name="pMaxHeight">Maximale Höhe ralative eines Punktes oder der maximalen Vorschau (Default 300).</param>
        /// <param name="pMediumStream">der zu skalierende Stream</param>
		public void Execute(int pMaxWidth, int pMaxHeight, System.IO.Stream pMediumStream)
		{
			// Names the stage reached so far and is passed with every wrapped exception.
			string step = "Start";

			try
			{
				// Work-Objekte
                Accusoft.ImagXpressSdk.ImagXpress imagX;
                Accusoft.ImagXpressSdk.ImageX img;
                Accusoft.ImagXpressSdk.SaveOptions saveOptions;
				int OrigImgWidth, OrigImgHeight;

                step = "Licensing";
                imagX = new Accusoft.ImagXpressSdk.ImagXpress();
                imagX.Licensing.UnlockRuntime(0, 0, 0, 0);

                // Rewinds so the whole image is decoded whatever position the caller left.
                pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);

				// Grafik-Objekt erzeugen
				step = "Load";
				img = Accusoft.ImagXpressSdk.ImageX.FromStream(imagX, pMediumStream);
                saveOptions = new Accusoft.ImagXpressSdk.SaveOptions();
                // The save options are built from the loaded image before scaling. They set the
                // format, TIFF compression and page mode, and the JPEG settings, just as in the
                // zoom overloads.
                saveOptions.Format = img.ImageXData.Format;

                if (img.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Tiff)
                    saveOptions.Tiff.Compression = img.ImageXData.Compression;

                if (img.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Tiff)
                    saveOptions.Tiff.MultiPage = false;

                if (img.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Jpeg)
                    saveOptions.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.Default;

                if (img.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Jpeg)
                    saveOptions.Jpeg.Progressive = true;
				
				// Ermitteln der Orginalgr&ouml;&szlig;e
				step = "GetOrigImgSize";
				// The dimensions are read before any resize, so the ratio below uses the source
				// size.
				OrigImgWidth = img.ImageXData.Width;
				OrigImgHeight = img.ImageXData.Height;

				// The source size is checked before the limits, so an image of height 0 with
				// invalid limits reports ErrScaleOrigWidthHeight, not ErrScaleMaxWidthHeight. This
				// check also keeps the divisions by OrigImgWidth and OrigImgHeight below away from
				// zero.
				if (OrigImgWidth > 0 && OrigImgHeight > 0)
				{
					// Both limits must be positive; a single zero or negative limit rejects the
					// call, and no axis can be left unbounded.
					if ((pMaxWidth > 0) && (pMaxHeight > 0))
					{
	
						#region Skalieren!!!
						// Processor-Objekt erzeugen
						step = "Create ImageX Processor";
                        Accusoft.ImagXpressSdk.Processor prc = new Accusoft.ImagXpressSdk.Processor(imagX, img);

						#region Ausrichtung ermitteln und skalieren
						int tmpMaxHeight;
						step = "CheckMaxSize";

						// The height the image would have at exactly the maximum width, computed
						// in float and truncated: 1600x1200 with limits 300x300 gives
						// 1200*300/1600 = 225.
						tmpMaxHeight = (int) (((float)OrigImgHeight * pMaxWidth) /  OrigImgWidth);

						// 225 < 300, so the width limit governs and the target is 300x225. For
						// 1200x1600 this step gives 400, which is not below 300, so the else
						// branch uses the height limit. When tmpMaxHeight equals pMaxHeight, as
						// with a square image and square limits, the height branch runs and gives
						// the same size. Images smaller than the limits are enlarged too: 100x50
						// with 300x300 becomes 300x150.
						if ( tmpMaxHeight < pMaxHeight)
						{
							// Nach breite ausrichten
							step = "ScaleToMaxWidth";
                            prc.Resize(
                                new System.Drawing.Size(pMaxWidth, tmpMaxHeight),
                                Accusoft.ImagXpressSdk.ResizeType.Normal,
                                true, true);
						}
						else
						{
							// Nach H&ouml;he ausrichten
							int tmpMaxWidth;
							step = "ScaleToMaxHeight";
							// The width at exactly the maximum height: for 1200x1600 it is
							// 1200*300/1600 = 225, so the target 225x300 stays within both limits.
							tmpMaxWidth = (int) (((float)OrigImgWidth * pMaxHeight) /  OrigImgHeight);
                            prc.Resize(
                                new System.Drawing.Size(tmpMaxWidth, pMaxHeight),
                                Accusoft.ImagXpressSdk.ResizeType.Normal,
                                true, true);
						}
						#endregion Ausrichtung ermitteln und skalieren

                        // Rewinds and truncates before writing, as in the zoom overloads, so no
                        // bytes of the larger original remain after the new data.
                        pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                        pMediumStream.SetLength(0);
						// Grafik in stream schreiben
						step = "Save";
                        img.SaveStream(pMediumStream, saveOptions);
						
						step = "Dispose Prc";
						prc.Dispose();
	
						step = "Dispose ImageX";
						img.Dispose();

						step = "Dispose ImageXPress";
						imagX.Dispose();

						#endregion			
					}
					else // ist pMaxWidth und pMaxHeight > 0
					{
						// ClsExplicitException marks validation failures. The catch below wraps it
						// with the one-argument ClsException constructor, so no MethodFailed
						// message is added for these cases.
						throw new ClsExplicitException(
							ClsIpsGlobal.Rm.GetMessage("ErrScaleMaxWidthHeight",
							pMaxWidth.ToString(),pMaxHeight.ToString()), step);
					}
				}
				else // ist OrigImgWidth und OrigImgHeight > 0
				{
					throw new ClsExplicitException(
						ClsIpsGlobal.Rm.GetMessage("ErrScaleOrigWidthHeight",
						OrigImgWidth.ToString(),OrigImgHeight.ToString()) , step);
				}
			}
			catch (ClsExplicitException exp)
			{
				// Fehler wurde bereits abgefangen - einfach weitergeben
				throw new ClsException(exp);
			}
			catch (ClsException exp)
			{
				throw new ClsException(exp, 
					ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsScale.Execute(int, int, Stream)"), step);
			}
			catch (Exception exp)
			{
				throw new ClsException(exp, 
					ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsScale.Execute(int, int, Stream)"), step);
			}
		}//Execute
		
		/// <summary>
		/// Skaliert ein Bild bis zu einer maximalen Breite bzw. Höhe.
		/// </summary>
		/// <param name="pMaxWidth">Maximale Breite relativ zu einem Pixel.</param>
		/// <param name="pMaxHeight">Maximale Höhe relativ eines Punktes.</param>
		/// <param name="pFileName">die zu skalierende Datei</param>
		public void Execute(int pMaxWidth, int pMaxHeight, string pFileName)
		{
			string step = "Start";
			try
			{
				// Work-Objekte
                Accusoft.ImagXpressSdk.ImagXpress imagX;
                Accusoft.ImagXpressSdk.ImageX img;
                Accusoft.ImagXpressSdk.SaveOptions saveOptions;

				int OrigImgWidth, OrigImgHeight;

                step = "Licensing";
                imagX = new Accusoft.ImagXpressSdk.ImagXpress(); 
                imagX.Licensing.UnlockRuntime(0, 0, 0, 0);
 				
				// Grafik-Objekt erzeugen
				step = "Load";
				// Loaded from pFileName and later saved back to the same path.
				img = Accusoft.ImagXpressSdk.ImageX.FromFile(imagX,pFileName);
                saveOptions = new Accusoft.ImagXpressSdk.SaveOptions();
                saveOptions.Format = img.ImageXData.Format;

                if (img.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Tiff)
                    saveOptions.Tiff.Compression = img.ImageXData.Compression;

                if (img.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Tiff)
                    saveOptions.Tiff.MultiPage = false;

                if (img.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Jpeg)
                    saveOptions.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.Default;

                if (img.ImageXData.Format == Accusoft.ImagXpressSdk.ImageXFormat.Jpeg)
                    saveOptions.Jpeg.Progressive = true;
				
				// Ermitteln der Orginalgröße
				step = "GetOrigImgSize";
				OrigImgWidth = img.ImageXData.Width;
				OrigImgHeight = img.ImageXData.Height;

				// Same order as the stream overload: the source size is validated first, then the
				// limits, and both checks come after a successful load.
				if (OrigImgWidth > 0 && OrigImgHeight > 0)
				{
					if ((pMaxWidth > 0) && (pMaxHeight > 0))
					{

						#region Skalieren!!!
						// Processor-Objekt erzeugen
						step = "Create ImageX Processor";
                        Accusoft.ImagXpressSdk.Processor prc = new Accusoft.ImagXpressSdk.Processor(imagX, img);

						// Grösse der Grafik
						#region Ausrichtung ermitteln und skalieren
						int tmpMaxHeight;
						step = "CheckMaxSize";

						// 800x200 with limits 400x300 gives 200*400/800 = 100, which is below 300,
						// so the target is 400x100.
						tmpMaxHeight = (int) (((float)OrigImgHeight * pMaxWidth) /  OrigImgWidth);

						if ( tmpMaxHeight < pMaxHeight)
						{
							// Nach breite ausrichten
							step = "ScaleToMaxWidth";
                            prc.Resize(
                                new System.Drawing.Size(pMaxWidth, tmpMaxHeight),
                                Accusoft.ImagXpressSdk.ResizeType.Normal,
                                true, true);
						}
						else
						{
							// Nach Höhe ausrichten
							
							int tmpMaxWidth;

							step = "ScaleToMaxHeight";
							// For 300x900 with limits 400x300, the step above gives 900*400/300 =
							// 1200, which is not below 300. Here the width is 300*300/900 = 100,
							// so the target is 100x300.
							tmpMaxWidth = (int) (((float)OrigImgWidth * pMaxHeight) /  OrigImgHeight);
                            prc.Resize(
                                new System.Drawing.Size(tmpMaxWidth, pMaxHeight),
                                Accusoft.ImagXpressSdk.ResizeType.Normal,
                                true, true);
						}
						#endregion Ausrichtung ermitteln und skalieren

						// Grafik in Datei schreiben
						step = "Save";
						// Replaces the file in place in its original format with the options built
						// after loading.
						img.Save(pFileName,saveOptions);
						
						step = "Dispose Prc";
						prc.Dispose();
	
						step = "Dispose ImageX";
						img.Dispose();

						step = "Dispose ImageXPress";
						imagX.Dispose();

						#endregion			
					}
					else // ist pMaxWidth und pMaxHeight > 0
					{
						throw new ClsExplicitException(
							ClsIpsGlobal.Rm.GetMessage("ErrScaleMaxWidthHeight",
							pMaxWidth.ToString(),pMaxHeight.ToString()), step);
					}
				}
				else // ist OrigImgWidth und OrigImgHeight > 0
				{
					throw new ClsExplicitException(
						ClsIpsGlobal.Rm.GetMessage("ErrScaleOrigWidthHeight",
						OrigImgWidth.ToString(),OrigImgHeight.ToString()) , step);
				}
			}
			catch (ClsExplicitException exp)
			{
				// Fehler wurde bereits abgefangen - einfach weitergeben
				throw new ClsException(exp);
			}

			catch (ClsException exp)
			{
				throw new ClsException(exp, 
					ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsScale.Execute"), step);
			}
			catch (Exception exp)
			{
				throw new ClsException(exp, 
					ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsScale.Execute"), step);
			}
		}//Execute


		/// <summary>
		/// Skaliert ein Bild bis zu einer maximalen Breite bzw. Höhe und schreibt für jeden Fall
		/// ein JPEG File (Progressiv et al.)
		/// </summary>
		/// <param name="pMaxWidth">Maximale Breite relativ zu einem Pixel.</param>
		/// <param name="pMaxHeight">Maximale Höhe relativ eines Punktes.</param>
		/// <param name="pMediumStream">der Stream mit Grafik</param>
		public void ExecuteJpegOutput(int pMaxWidth, int pMaxHeight, System.IO.Stream pMediumStream)
		{
			string step = "Start";
			try
			{
				// Work-Objekte
                Accusoft.ImagXpressSdk.ImagXpress imagX;
                Accusoft.ImagXpressSdk.SaveOptions saveOptions;
                Accusoft.ImagXpressSdk.ImageX img;

				int OrigImgWidth, OrigImgHeight;

                step = "Licensing";
                imagX = new Accusoft.ImagXpressSdk.ImagXpress();
                imagX.Licensing.UnlockRuntime(0, 0, 0, 0);

                // The options are fixed to progressive JPEG whatever the input format. They are
                // used for both saves below, the conversion and the scaled result.
                saveOptions = new Accusoft.ImagXpressSdk.SaveOptions();
                saveOptions.Format = Accusoft.ImagXpressSdk.ImageXFormat.Jpeg;
                saveOptions.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.Default;
                saveOptions.Jpeg.Progressive = true;
                // save in JPEG; Erzeugt ein Skallierbares JPG; 

                pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);

                // Grafik-Objekt erzeugen
                step = "Load";
                // The first load decodes the stream in whatever format it arrived.
                img = Accusoft.ImagXpressSdk.ImageX.FromStream(imagX, pMediumStream);

			
				// Grafik &uuml;ber Stream speichern
				step = "Save";
                // First pass: the unscaled image is converted to JPEG and replaces the stream's
                // content. Scaling therefore always works on JPEG data, even for TIFF input.
                pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                pMediumStream.SetLength(0);
                img.SaveStream(pMediumStream, saveOptions);

                // als JPEG zurückholen
                pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);

                // Grafik-Objekt erzeugen
                step = "Load";
                img.Dispose();
                // The earlier image is disposed before reloading. The new ImageX is decoded from
                // the JPEG bytes just written, so scaling works on JPEG-decoded pixels and the
                // size read below is that of the converted image.
                img = Accusoft.ImagXpressSdk.ImageX.FromStream(imagX, pMediumStream);

				// Ermitteln der Orginalgr&ouml;&szlig;e
				step = "GetOrigImgSize";

				OrigImgWidth = img.ImageXData.Width;
				OrigImgHeight = img.ImageXData.Height;

				// The stream already holds the unscaled JPEG here, so if either check below
				// throws, the caller's stream keeps that converted content, not the original
				// bytes.
				if (OrigImgWidth > 0 && OrigImgHeight > 0)
				{
					if ((pMaxWidth > 0) && (pMaxHeight > 0))
					{
	
						#region Skalieren!!!
						// Processor-Objekt erzeugen
						step = "Create ImageX Processor";
                        Accusoft.ImagXpressSdk.Processor prc = new Accusoft.ImagXpressSdk.Processor(imagX, img);

						#region Ausrichtung ermitteln und skalieren
						int tmpMaxHeight;
						step = "CheckMaxSize";

						// Same fit rule as in Execute: 640x480 with limits 320x320 gives
						// 480*320/640 = 240, which is below 320, so the target is 320x240.
						tmpMaxHeight = (int) (((float)OrigImgHeight * pMaxWidth) /  OrigImgWidth);

						if ( tmpMaxHeight < pMaxHeight)
						{
							// Nach breite ausrichten
							step = "ScaleToMaxWidth";
                            prc.Resize(
                                new System.Drawing.Size(pMaxWidth, tmpMaxHeight),
                                Accusoft.ImagXpressSdk.ResizeType.Normal,
                                true, true);
						}
						else
						{
							// Nach H&ouml;he ausrichten
							int tmpMaxWidth;
							step = "ScaleToMaxHeight";
							tmpMaxWidth = (int) (((float)OrigImgWidth * pMaxHeight) /  OrigImgHeight);
                            prc.Resize(
                                new System.Drawing.Size(tmpMaxWidth, pMaxHeight),
                                Accusoft.ImagXpressSdk.ResizeType.Normal,
                                true, true);
						}
						#endregion Ausrichtung ermitteln und skalieren

                        pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                        pMediumStream.SetLength(0);
						// Grafik in stream schreiben
						step = "Save";
                        // The second save uses the same JPEG options; afterwards the stream holds
                        // only the scaled JPEG.
                        img.SaveStream(pMediumStream, saveOptions);
						
						step = "Dispose Prc";
						prc.Dispose();
	
						step = "Dispose ImageX";
						img.Dispose();

						step = "Dispose ImageXPress";
						imagX.Dispose();

						#endregion			
					}
					else // ist pMaxWidth und pMaxHeight > 0
					{
						throw new ClsExplicitException(
							ClsIpsGlobal.Rm.GetMessage("ErrScaleMaxWidthHeight",
							pMaxWidth.ToString(),pMaxHeight.ToString()), step);
					}
				}
				else // ist OrigImgWidth und OrigImgHeight > 0
				{
					throw new ClsExplicitException(
						ClsIpsGlobal.Rm.GetMessage("ErrScaleOrigWidthHeight",
						OrigImgWidth.ToString(),OrigImgHeight.ToString()) , step);
				}
			}
			catch (ClsExplicitException exp)
			{
				// Fehler wurde bereits abgefangen - einfach weitergeben
				throw new ClsException(exp);
			}
			catch (ClsException exp)
			{
				// Wraps with the ExecuteJpegOutput name and the current step, such as Load, Save
				// or CheckMaxSize.
				throw new ClsException(exp, 
					ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsScale.ExecuteJpegOutput"), step);
			}
			catch (Exception exp)
			{
				throw new ClsException(exp, 
					ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsScale.ExecuteJpegOutput"), step);
			}
		}//Execute
		
		/// <summary>
		/// Skaliert ein Bild bis zu einer maximalen Breite bzw. Höhe.
		/// </summary>
		/// <param name="pMaxWidth">Maximale Breite relativ zu einem Pixel.</param>
		/// <param name="pMaxHeight">Maximale Höhe relativ eines Punktes.</param>
		/// <param name="pFileName">File-Name der Grafik</param>
		public void ExecuteJpegOutput(int pMaxWidth, int pMaxHeight, string pFileName)
		{
			string step = "Start";
			try
			{
				// Work-Objekte
                Accusoft.ImagXpressSdk.ImagXpress imagX;
                Accusoft.ImagXpressSdk.SaveOptions saveOptions;
                Accusoft.ImagXpressSdk.ImageX img;

				int OrigImgWidth, OrigImgHeight;

                step = "Licensing";
                imagX = new Accusoft.ImagXpressSdk.ImagXpress(); 
                imagX.Licensing.UnlockRuntime(0, 0, 0, 0);
 
                saveOptions = new Accusoft.ImagXpressSdk.SaveOptions();
                saveOptions.Format = Accusoft.ImagXpressSdk.ImageXFormat.Jpeg;
                saveOptions.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.Default;
                saveOptions.Jpeg.Progressive = true;
				// save in JPEG; Erzeugt ein Skallierbares JPG; 

				// Grafik-Objekt erzeugen
				step = "Load";
				// The first load decodes the file in its original format.
				img = Accusoft.ImagXpressSdk.ImageX.FromFile(imagX,pFileName);
			
				
				// Grafik in auf der Platte speichern
				step = "Save";
                // The first save rewrites pFileName as JPEG under its existing name, so a file
                // named with a TIFF extension then holds JPEG data.
                img.Save(pFileName, saveOptions);

				// Grafik loaden - damit "in" die Grafik geschrieben wird
				step = "Load";
				img.Dispose();
				// Reloading from disk makes the following steps work on the JPEG-decoded image,
				// not on the original pixels.
				img = Accusoft.ImagXpressSdk.ImageX.FromFile(imagX,pFileName);

				// Ermitteln der Orginalgr&ouml;&szlig;e
				step = "GetOrigImgSize";


				OrigImgWidth = img.ImageXData.Width;
				OrigImgHeight = img.ImageXData.Height;

				// The file on disk is already the converted, unscaled JPEG; if either check below
				// throws, it stays that way.
				if (OrigImgWidth > 0 && OrigImgHeight > 0)
				{
					if ((pMaxWidth > 0) && (pMaxHeight > 0))
					{

						#region Skalieren!!!
						// Processor-Objekt erzeugen
						step = "Create ImageX Processor";
                        Accusoft.ImagXpressSdk.Processor prc = new Accusoft.ImagXpressSdk.Processor(imagX, img);

						// Grösse der Grafik
						#region Ausrichtung ermitteln und skalieren
						int tmpMaxHeight;
						step = "CheckMaxSize";

						// 2000x1000 with limits 500x500 gives 1000*500/2000 = 250, which is below
						// 500, so the target is 500x250.
						tmpMaxHeight = (int) (((float)OrigImgHeight * pMaxWidth) /  OrigImgWidth);

						if ( tmpMaxHeight < pMaxHeight)
						{
							// Nach breite ausrichten
							step = "ScaleToMaxWidth";
                            prc.Resize(
                                new System.Drawing.Size(pMaxWidth, tmpMaxHeight),
                                Accusoft.ImagXpressSdk.ResizeType.Normal,
                                true, true);
						}
						else
						{
							// Nach Höhe ausrichten
							
							int tmpMaxWidth;

							step = "ScaleToMaxHeight";
							tmpMaxWidth = (int) (((float)OrigImgWidth * pMaxHeight) /  OrigImgHeight);
                            prc.Resize(
                                new System.Drawing.Size(tmpMaxWidth, pMaxHeight),
                                Accusoft.ImagXpressSdk.ResizeType.Normal,
                                true, true);
						}
						#endregion Ausrichtung ermitteln und skalieren

						// Grafik in Datei schreiben
						step = "Save";
						// The second overwrite of the same path, now with the scaled JPEG.
						img.Save(pFileName,saveOptions);
						
						step = "Dispose Prc";
						prc.Dispose();
	
						step = "Dispose ImageX";
						img.Dispose();

						step = "Dispose ImageXPress";
						imagX.Dispose();

						#endregion			
					}
					else // ist pMaxWidth und pMaxHeight > 0
					{
						throw new ClsExplicitException(
							ClsIpsGlobal.Rm.GetMessage("ErrScaleMaxWidthHeight",
							pMaxWidth.ToString(),pMaxHeight.ToString()), step);
					}
				}
				else // ist OrigImgWidth und OrigImgHeight > 0
				{
					throw new ClsExplicitException(
						ClsIpsGlobal.Rm.GetMessage("ErrScaleOrigWidthHeight",
						OrigImgWidth.ToString(),OrigImgHeight.ToString()) , step);
				}
			}
			catch (ClsExplicitException exp)
			{
				// Fehler wurde bereits abgefangen - einfach weitergeben
				throw new ClsException(exp);
			}

			catch (ClsException exp)
			{
				throw new ClsException(exp, 
					ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsScale.ExecuteJpegOutput"), step);
			}
			catch (Exception exp)
			{
				// Every failure, including a failed first conversion, reaches the caller as a
				// ClsException with this method name and the step reached.
				throw new ClsException(exp, 
					ClsIpsGlobal.Rm.GetMessage("MethodFailed", "IPSLib.ClsScale.ExecuteJpegOutput"), step);
			}
		}//Execute
        #endregion
	}//ClsScale
}//Evreria.IPSLib
