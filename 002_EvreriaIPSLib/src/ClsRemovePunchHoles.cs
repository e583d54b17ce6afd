/*
 * Removes punch-hole marks from a scanned page image with the ImagXpress SDK, working either on a
 * caller's stream or on a file on disk through two overloads that follow the same steps. Each call
 * unlocks the runtime, loads the image, builds a processor, and works out search bands 5 mm in
 * from each selected edge and 10 mm thick, covering either the whole edge or a centred 90 mm span
 * of it. Blob removal runs in each band in the order left, right, top, bottom. The image is
 * written back only if something changed and no band found more objects than allowed. A local step
 * name follows progress so that failures are rethrown as ClsException carrying that step and
 * resource messages from ClsIpsGlobal.Rm.
 */
using System;
using System.Drawing;

using Evreria.Exceptions;
using Evreria.ServiceLogging;
using Evreria.Messages;

namespace Evreria.IPSLib
{
	/// <summary>
	/// Holds no state between calls: each Execute creates the SDK instance, image and processor it
	/// needs, and releases them before returning.
	/// </summary>
	public class ClsRemovePunchHoles
	{
		public ClsRemovePunchHoles()
		{
		}

		/// <summary>
		/// Works on pMediumStream in place: the stream is rewound before loading and, when the
		/// result is saved, rewound and truncated before writing, so it must support seeking and,
		/// for a save, writing. pMaxDetectedObjectsExceeded comes back true only when removal
		/// changed the image but the save was withheld because a band found more than
		/// pMaxNumbersOfObjects objects. A pMaxNumbersOfObjects of zero or less turns that limit
		/// off.
		/// </summary>
		public void Execute(System.IO.Stream pMediumStream, string pMediumName, string pDocumentName,
			bool pLeft, bool pRight, bool pTop, bool pBottom, bool pOrientationFullSide, int pMaxNumbersOfObjects, out bool pMaxDetectedObjectsExceeded, ClsEvreriaContext pEvreriaContext)
		{
            object[] args;
            
            // Each stage overwrites this label before it starts, and every handler passes it on,
            // so an exception records the step where processing stopped.
            string strMethodName = "Start";
            // Set before anything else so that every normal exit, including the early return
            // below, leaves the out value false unless the save is withheld.
            pMaxDetectedObjectsExceeded = false;

			// Declared null outside the try blocks so the finally block can tell which of the
			// three objects were created and dispose only those.
			Accusoft.ImagXpressSdk.ImagXpress ImagXpress = null;
			Accusoft.ImagXpressSdk.ImageX ImageX = null;
            Accusoft.ImagXpressSdk.Processor Processor = null;

			// Offset of each band from its page edge and thickness of the band, both in pixels
			// once computed from the resolution.
			int LastInchToIgnore;
			int DetectedBlobWidth;

			// ImageWasModified records whether any band changed pixels; MaxDetectedObjectsExceeded
			// records whether any band found more objects than the limit.
			bool ImageWasModified;
			bool MaxDetectedObjectsExceeded;
			Rectangle SearchRectangle;
			double RightSearchRectangleHeight;
			double RightSearchRectangleTop;
			double RightSearchRectangleTopAlignCenter;
			int RightSearchRectangleTopInt;
			int RightSearchRectangleHeightInt;
			double BottomSearchRectangleWidth;
			double BottomSearchRectangleLeftAlignCenter;
			int BottomSearchRectangleWidthInt;

            try
            {
                // With no side selected there is nothing to do, so the method returns before
                // checking the stream; a null stream is then accepted without error.
                if (!(pLeft || pRight || pTop || pBottom))
                {
                    return ;
                }

                //Verify paramters
                if (pMediumStream == null)
                {
                    args = new object[] {"pFileName"};
                    // This ClsExplicitException is raised outside the inner try, so it skips the
                    // inner handlers and is caught by type in the outermost catch.
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", args), strMethodName, pEvreriaContext);
                }

                // Unlocking, loading and building the processor run outside the inner try, so
                // their failures skip the PunchHoleRemovalStreamFailed wrapping and reach the
                // outer handlers with this label or the next ones.
                strMethodName = "Licensing";

                //Process
                ImagXpress = new Accusoft.ImagXpressSdk.ImagXpress();
                ImagXpress.Licensing.UnlockRuntime(0, 0, 0, 0);

                // Rewinds so the image is read from the start of the stream, whatever position the
                // caller left it at.
                pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);

                strMethodName = "Load";
                ImageX = Accusoft.ImagXpressSdk.ImageX.FromStream(ImagXpress, pMediumStream);

                strMethodName = "Create ImageX Processor";
                Processor = new Accusoft.ImagXpressSdk.Processor(ImagXpress, ImageX);

                // Both distances come from the horizontal resolution in dots per millimetre, so
                // they are 5 mm and 10 mm. That single value also serves the top and bottom bands,
                // which run vertically.
                ImageX.Resolution.Units = GraphicsUnit.Millimeter;
                // Example at 300 dpi, about 11.81 dots per millimetre: 11.81 × 5 = 59.06 rounds to
                // 59 pixels, and 11.81 × 10 = 118.11 rounds to 118.
                LastInchToIgnore = (int)Math.Round(ImageX.HorizontalResolution() * 5.0F);
                DetectedBlobWidth = (int)Math.Round(ImageX.HorizontalResolution() * 10.0F);

                // Both flags start false and change only to true inside the band blocks below, so
                // each records whether any band so far met its condition.
                ImageWasModified = false;
                MaxDetectedObjectsExceeded = false;

                try
                {
                    //SearchRectangle
                    strMethodName = "SetParameters";
                    SearchRectangle = new Rectangle();
                    ImageX.Resolution.Units = GraphicsUnit.Millimeter;

                    // Left band: starts LastInchToIgnore pixels in from the left edge and is
                    // DetectedBlobWidth pixels wide.
                    if (pLeft)
                    {
                        strMethodName = "Left";

                        // Full-side mode covers the whole image height; otherwise the band covers
                        // a centred span 90 times the vertical resolution long, clipped to the
                        // image height.
                        if (pOrientationFullSide)
                        {
                            SearchRectangle = new Rectangle(LastInchToIgnore, 0, DetectedBlobWidth, ImageX.ImageXData.Height);
                        }
                        else
                        {
                            // Example at 11.81 dots per millimetre: 11.81 × 90 gives about 1063
                            // pixels; on an image 600 pixels tall it is clipped to 600.
                            RightSearchRectangleHeight = ImageX.VerticalResolution() * 90F;
                            if (RightSearchRectangleHeight > ImageX.ImageXData.Height)
                            {
                                RightSearchRectangleHeight = ImageX.ImageXData.Height;
                            }

                            RightSearchRectangleTopAlignCenter = (RightSearchRectangleHeight / 2);
                            // Height is an integer, so Height / 2 truncates before the half span
                            // is subtracted. Example with a clipped span on an image 801 pixels
                            // tall: 801 / 2 = 400, and 400 − 400.5 = −0.5, which Math.Round takes
                            // to 0 because ties go to the even number.
                            RightSearchRectangleTop = (ImageX.ImageXData.Height / 2) - RightSearchRectangleTopAlignCenter;

                            RightSearchRectangleTopInt = (int)Math.Round(RightSearchRectangleTop);
                            // Keeps the top edge at zero or more whatever the rounding above
                            // produced.
                            if (RightSearchRectangleTopInt < 0)
                            {
                                RightSearchRectangleTopInt = 0;
                            }

                            RightSearchRectangleHeightInt = (int)Math.Round(RightSearchRectangleHeight);

                            SearchRectangle = new Rectangle(LastInchToIgnore, RightSearchRectangleTopInt, DetectedBlobWidth, RightSearchRectangleHeightInt);
                        }

                        // Step label for left removal; the right, top and bottom bands use
                        // RemovePunchHoles2, 3 and 4.
                        strMethodName = "RemovePunchHoles1";

                        // Blob removal runs only when every edge, size and corner value of the
                        // band is zero or more; a band with a negative value is skipped without
                        // raising an error and leaves both flags unchanged.
                        if ((SearchRectangle.Bottom >= 0) &&
                            (SearchRectangle.Height >= 0) &&
                            (SearchRectangle.Left >= 0) &&
                            (SearchRectangle.Right >= 0) &&
                            (SearchRectangle.Width >= 0) &&
                            (SearchRectangle.Height >= 0) &&
                            (SearchRectangle.X >= 0) &&
                            (SearchRectangle.Y >= 0))
                        {
                            // All four sides call this with the same numeric settings; only the
                            // search band differs.
                            Processor.DocumentBlobRemoval(SearchRectangle, 300, 10000, 50);

                            // Once true the flag is kept, so a later band that changes nothing
                            // cannot reset it to false.
                            if (!ImageWasModified)
                            {
                                ImageWasModified = Processor.ImageWasModified;
                            }

                            // The limit counts as passed only when the count is strictly greater:
                            // with a limit of 2, three objects set the flag and two do not.
                            if ((pMaxNumbersOfObjects > 0) && (pMaxNumbersOfObjects < Processor.CountOfObjectsFound))
                            {
                                MaxDetectedObjectsExceeded = true;
                            }
                        }
                    }

                    // Right band mirrors the left: x is Width − LastInchToIgnore −
                    // DetectedBlobWidth, so on a 2480-pixel-wide page with 59 and 118 it starts at
                    // 2303 and ends 59 pixels before the right edge.
                    if (pRight)
                    {
                        strMethodName = "Right";

                        if (pOrientationFullSide)
                        {
                            SearchRectangle = new Rectangle(ImageX.ImageXData.Width - LastInchToIgnore - DetectedBlobWidth, 0, DetectedBlobWidth, ImageX.ImageXData.Height);
                        }
                        else
                        {
                            // Same centred span, clipping and rounding as the left band, measured
                            // along the height.
                            RightSearchRectangleHeight = ImageX.VerticalResolution() * 90F;
                            if (RightSearchRectangleHeight > ImageX.ImageXData.Height)
                            {
                                RightSearchRectangleHeight = ImageX.ImageXData.Height;
                            }

                            RightSearchRectangleTopAlignCenter = (RightSearchRectangleHeight / 2);
                            RightSearchRectangleTop = (ImageX.ImageXData.Height / 2) - RightSearchRectangleTopAlignCenter;

                            RightSearchRectangleTopInt = (int)Math.Round(RightSearchRectangleTop);
                            if (RightSearchRectangleTopInt < 0)
                            {
                                RightSearchRectangleTopInt = 0;
                            }

                            RightSearchRectangleHeightInt = (int)Math.Round(RightSearchRectangleHeight);

                            SearchRectangle = new Rectangle(ImageX.ImageXData.Width - LastInchToIgnore - DetectedBlobWidth, RightSearchRectangleTopInt, DetectedBlobWidth, RightSearchRectangleHeightInt);
                        }

                        strMethodName = "RemovePunchHoles2";
                        // On an image narrower than LastInchToIgnore + DetectedBlobWidth, for
                        // example 150 pixels against 59 + 118 = 177, x becomes −27 and this band
                        // is skipped.
                        if ((SearchRectangle.Bottom >= 0) &&
                            (SearchRectangle.Height >= 0) &&
                            (SearchRectangle.Left >= 0) &&
                            (SearchRectangle.Right >= 0) &&
                            (SearchRectangle.Width >= 0) &&
                            (SearchRectangle.Height >= 0) &&
                            (SearchRectangle.X >= 0) &&
                            (SearchRectangle.Y >= 0))
                        {
                            Processor.DocumentBlobRemoval(SearchRectangle, 300, 10000, 50);

                            if (!ImageWasModified)
                            {
                                ImageWasModified = Processor.ImageWasModified;
                            }

                            if ((pMaxNumbersOfObjects > 0) && (pMaxNumbersOfObjects < Processor.CountOfObjectsFound))
                            {
                                MaxDetectedObjectsExceeded = true;
                            }
                        }
                    }

                    // Top band runs horizontally: y is LastInchToIgnore and its thickness
                    // DetectedBlobWidth, both taken from the horizontal resolution.
                    if (pTop)
                    {
                        strMethodName = "Top";

                        if (pOrientationFullSide)
                        {
                            SearchRectangle = new Rectangle(0, LastInchToIgnore, ImageX.ImageXData.Width, DetectedBlobWidth);
                        }
                        else
                        {
                            // In the centred case the span lies along the width, but its length is
                            // still 90 times the vertical resolution, clipped to the image width.
                            // RightSearchRectangleTop and its integer form are reused below as the
                            // band's left x.
                            BottomSearchRectangleWidth = ImageX.VerticalResolution() * 90F;
                            if (BottomSearchRectangleWidth > ImageX.ImageXData.Width)
                            {
                                BottomSearchRectangleWidth = ImageX.ImageXData.Width;
                            }

                            BottomSearchRectangleLeftAlignCenter = (BottomSearchRectangleWidth / 2);

                            RightSearchRectangleTop = (ImageX.ImageXData.Width / 2) - BottomSearchRectangleLeftAlignCenter;
                            RightSearchRectangleTopInt = (int)Math.Round(RightSearchRectangleTop);
                            if (RightSearchRectangleTopInt < 0)
                            {
                                RightSearchRectangleTopInt = 0;
                            }

                            BottomSearchRectangleWidthInt = (int)Math.Round(BottomSearchRectangleWidth);

                            SearchRectangle = new Rectangle(RightSearchRectangleTopInt, LastInchToIgnore, BottomSearchRectangleWidthInt, DetectedBlobWidth);
                        }

                        strMethodName = "RemovePunchHoles3";
                        if ((SearchRectangle.Bottom >= 0) &&
                            (SearchRectangle.Height >= 0) &&
                            (SearchRectangle.Left >= 0) &&
                            (SearchRectangle.Right >= 0) &&
                            (SearchRectangle.Width >= 0) &&
                            (SearchRectangle.Height >= 0) &&
                            (SearchRectangle.X >= 0) &&
                            (SearchRectangle.Y >= 0))
                        {
                            Processor.DocumentBlobRemoval(SearchRectangle, 300, 10000, 50);

                            if (!ImageWasModified)
                            {
                                ImageWasModified = Processor.ImageWasModified;
                            }

                            if ((pMaxNumbersOfObjects > 0) && (pMaxNumbersOfObjects < Processor.CountOfObjectsFound))
                            {
                                MaxDetectedObjectsExceeded = true;
                            }
                        }
                    }

                    // Bottom band: y is Height − LastInchToIgnore − DetectedBlobWidth, for example
                    // 3508 − 59 − 118 = 3331 on a page 3508 pixels tall.
                    if (pBottom)
                    {
                        strMethodName = "Bottom";

                        if (pOrientationFullSide)
                        {
                            SearchRectangle = new Rectangle(0, ImageX.ImageXData.Height - LastInchToIgnore - DetectedBlobWidth, ImageX.ImageXData.Width, DetectedBlobWidth);
                        }
                        else
                        {
                            // Same centred span along the width as the top band, with the same
                            // clipping and rounding.
                            BottomSearchRectangleWidth = ImageX.VerticalResolution() * 90F;
                            if (BottomSearchRectangleWidth > ImageX.ImageXData.Width)
                            {
                                BottomSearchRectangleWidth = ImageX.ImageXData.Width;
                            }

                            BottomSearchRectangleLeftAlignCenter = (BottomSearchRectangleWidth / 2);

                            RightSearchRectangleTop = (ImageX.ImageXData.Width / 2) - BottomSearchRectangleLeftAlignCenter;
                            RightSearchRectangleTopInt = (int)Math.Round(RightSearchRectangleTop);
                            if (RightSearchRectangleTopInt < 0)
                            {
                                RightSearchRectangleTopInt = 0;
                            }

                            BottomSearchRectangleWidthInt = (int)Math.Round(BottomSearchRectangleWidth);

                            SearchRectangle = new Rectangle(RightSearchRectangleTopInt, ImageX.ImageXData.Height - LastInchToIgnore - DetectedBlobWidth, BottomSearchRectangleWidthInt, DetectedBlobWidth);
                        }

                        strMethodName = "RemovePunchHoles4";
                        if ((SearchRectangle.Bottom >= 0) &&
                            (SearchRectangle.Height >= 0) &&
                            (SearchRectangle.Left >= 0) &&
                            (SearchRectangle.Right >= 0) &&
                            (SearchRectangle.Width >= 0) &&
                            (SearchRectangle.Height >= 0) &&
                            (SearchRectangle.X >= 0) &&
                            (SearchRectangle.Y >= 0))
                        {
                            Processor.DocumentBlobRemoval(SearchRectangle, 300, 10000, 50);

                            if (!ImageWasModified)
                            {
                                ImageWasModified = Processor.ImageWasModified;
                            }

                            if ((pMaxNumbersOfObjects > 0) && (pMaxNumbersOfObjects < Processor.CountOfObjectsFound))
                            {
                                MaxDetectedObjectsExceeded = true;
                            }
                        }
                    }

                    //Saving image...
                    if (ImageWasModified)
                    {
                        // Saving is all or nothing: when any band passed the object limit, none of
                        // the removals is written and the stream keeps its loaded content; the
                        // caller learns of this only through the out flag.
                        if (!MaxDetectedObjectsExceeded)
                        {
                            strMethodName = "CreateSaveOptions";

                            // The output keeps the loaded format. TIFF keeps its compression and
                            // is written as a single page, JPEG is written progressive with Ssf111
                            // subsampling, and other formats use the default options.
                            Accusoft.ImagXpressSdk.SaveOptions SaveOptions = new Accusoft.ImagXpressSdk.SaveOptions();
                            SaveOptions.Format = ImageX.ImageXData.Format;
                            if (SaveOptions.Format == Accusoft.ImagXpressSdk.ImageXFormat.Tiff)
                            {
                                SaveOptions.Tiff.Compression = ImageX.ImageXData.Compression;
                                SaveOptions.Tiff.MultiPage = false;
                            }
                            if (SaveOptions.Format == Accusoft.ImagXpressSdk.ImageXFormat.Jpeg)
                            {
                                SaveOptions.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.Ssf111;
                                SaveOptions.Jpeg.Progressive = true;
                            }

                            // Truncating after rewinding means an encoded image shorter than the
                            // original leaves none of the old bytes behind the new ones.
                            pMediumStream.Seek(0, System.IO.SeekOrigin.Begin);
                            pMediumStream.SetLength(0);

                            strMethodName = "Save image";
                            ImageX.SaveStream(pMediumStream, SaveOptions);
                        }
                        else
                        {
                            // The only place the out flag becomes true: the image changed, but the
                            // changes were withheld because of the limit.
                            pMaxDetectedObjectsExceeded = true;
                        }
                    }

                    // Disposal runs here on success, and the finally block below then runs as well
                    // and calls Dispose on the same objects.
                    strMethodName = "Dispose";
                    Processor.Dispose();
                    ImageX.Dispose();
                    ImagXpress.Dispose();
                }
                catch (ClsException exc)
                {
                    // Failures inside the processing block are wrapped with the medium and
                    // document names. These handlers throw a new ClsException, which the outer
                    // catch for ClsException wraps again with the method name.
                    throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("PunchHoleRemovalStreamFailed", new object[] { pMediumName, pDocumentName }), strMethodName, pEvreriaContext);
                }
                catch (Exception exc)
                {
                    throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("PunchHoleRemovalStreamFailed", new object[] { pMediumName, pDocumentName }), strMethodName, pEvreriaContext);
                }
                finally
                {
                    // Runs on success and on failure, releasing the processor, image and SDK
                    // instance in the reverse order of their creation; the null checks cover a
                    // failure before all three exist.
                    strMethodName = "Dispose 2";
                    if (Processor != null) { Processor.Dispose(); };
                    if (ImageX != null) { ImageX.Dispose(); };
                    if (ImagXpress != null) { ImagXpress.Dispose(); };
                }
            }
            catch (ClsExplicitException exc)
            {
                // Reached by the null-input error; it is rewrapped without the MethodFailed
                // message that the other two handlers attach.
                throw new ClsException(exc);
            }
            catch (ClsException exc)
            {
    			// After a failure in the inner block, its finally has already set strMethodName to
    			// Dispose 2, so that is the step recorded here. Failures before the inner block
    			// keep their own label, such as Load.
    			throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("MethodFailed", new object[] { "IPSLib.ClsRemovePunchHoles.Execute" }), strMethodName, pEvreriaContext);
            }
            catch (Exception exc)
            {
    			throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("MethodFailed", new object[] { "IPSLib.ClsRemovePunchHoles.Execute" }), strMethodName, pEvreriaContext);
            }
		}

        /// <summary>
        /// File-based counterpart of the stream overload: it loads from pFileName and, when the
        /// save is allowed, writes the result back to the same path. The file is rewritten only
        /// when removal changed the image and no band passed the object limit. The out flag and the
        /// limit follow the same rules as in the stream overload.
        /// </summary>
        public void Execute(string pFileName, string pMediumName, string pDocumentName,
            bool pLeft, bool pRight, bool pTop, bool pBottom, bool pOrientationFullSide, int pMaxNumbersOfObjects, out bool pMaxDetectedObjectsExceeded, ClsEvreriaContext pEvreriaContext)
		{
            object[] args;

            // Step label read by every handler, advanced in the same order as in the stream
            // overload.
            string strMethodName = "Start";
            pMaxDetectedObjectsExceeded = false;

            // Null until created so the finally block disposes only what exists.
            Accusoft.ImagXpressSdk.ImagXpress ImagXpress = null;
            Accusoft.ImagXpressSdk.ImageX ImageX = null;
            Accusoft.ImagXpressSdk.Processor Processor = null;

			int LastInchToIgnore;
			int DetectedBlobWidth;

			bool ImageWasModified;
			bool MaxDetectedObjectsExceeded;
			Rectangle SearchRectangle;
			double RightSearchRectangleHeight;
			double RightSearchRectangleTop;
			double RightSearchRectangleTopAlignCenter;
			int RightSearchRectangleTopInt;
			int RightSearchRectangleHeightInt;
			double BottomSearchRectangleWidth;
			double BottomSearchRectangleLeftAlignCenter;
			int BottomSearchRectangleWidthInt;

            try
            {
                // As in the stream overload, with no side selected the method returns before
                // pFileName is checked, so a null path then raises no error.
                if (!(pLeft || pRight || pTop || pBottom))
                {
                    return;
                }

				//Verify paramters
				if (pFileName == null)
				{
					args = new object[] {"pFileName"};
                    // A null pFileName raises ClsExplicitException outside the inner try, so the
                    // outermost handler catches it by type.
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage("NullReference", args), strMethodName, pEvreriaContext);
				}

                strMethodName = "Licensing";

                //Process
                ImagXpress = new Accusoft.ImagXpressSdk.ImagXpress();
                ImagXpress.Licensing.UnlockRuntime(0, 0, 0, 0);

                strMethodName = "Load";
                // Loads straight from the path, so there is no stream position to reset before
                // loading.
                ImageX = Accusoft.ImagXpressSdk.ImageX.FromFile(ImagXpress, pFileName);

                strMethodName = "Create ImageX Processor";
                Processor = new Accusoft.ImagXpressSdk.Processor(ImagXpress, ImageX);

				ImageX.Resolution.Units = GraphicsUnit.Millimeter;
				// The same 5 mm offset and 10 mm thickness as in the stream overload, in pixels
				// from the horizontal resolution.
				LastInchToIgnore = (int)Math.Round(ImageX.HorizontalResolution() * 5.0F);
				DetectedBlobWidth = (int)Math.Round(ImageX.HorizontalResolution() * 10.0F);

                ImageWasModified = false;
                MaxDetectedObjectsExceeded = false;

                try
                {
					//SearchRectangle
					strMethodName = "SetParameters";
					SearchRectangle = new Rectangle();
					ImageX.Resolution.Units = GraphicsUnit.Millimeter;

					// The four band blocks below match the stream overload step for step,
					// including the labels Left, Right, Top, Bottom and RemovePunchHoles1 to 4.
					if (pLeft)
					{
						strMethodName = "Left";

						if (pOrientationFullSide)
						{
							SearchRectangle = new Rectangle(LastInchToIgnore, 0, DetectedBlobWidth, ImageX.ImageXData.Height);
						}
						else 
						{
							// Example: on a page 600 pixels tall at 11.81 dots per millimetre, the
							// 1063-pixel span is clipped to 600, which gives a top of 300 − 300 =
							// 0.
							RightSearchRectangleHeight = ImageX.VerticalResolution() * 90F;
							if (RightSearchRectangleHeight > ImageX.ImageXData.Height)
							{
								RightSearchRectangleHeight = ImageX.ImageXData.Height;
							}

							RightSearchRectangleTopAlignCenter = (RightSearchRectangleHeight / 2) ;
							RightSearchRectangleTop = (ImageX.ImageXData.Height / 2) - RightSearchRectangleTopAlignCenter;

							RightSearchRectangleTopInt = (int)Math.Round(RightSearchRectangleTop);
							if (RightSearchRectangleTopInt < 0)
							{
								RightSearchRectangleTopInt = 0;
							}

							RightSearchRectangleHeightInt = (int)Math.Round(RightSearchRectangleHeight);

							SearchRectangle = new Rectangle(LastInchToIgnore, RightSearchRectangleTopInt, DetectedBlobWidth, RightSearchRectangleHeightInt);
						}

						strMethodName = "RemovePunchHoles1";

						// The band is skipped rather than raising an error when any of its values
						// comes out negative.
						if ((SearchRectangle.Bottom >= 0) &&
							(SearchRectangle.Height >= 0) &&
							(SearchRectangle.Left >= 0) &&
							(SearchRectangle.Right >= 0) &&
							(SearchRectangle.Width >= 0) &&
							(SearchRectangle.Height >= 0) &&
							(SearchRectangle.X >= 0) &&
							(SearchRectangle.Y >= 0))
						{
                            Processor.DocumentBlobRemoval(SearchRectangle, 300, 10000, 50);

							if (!ImageWasModified)
							{
                                ImageWasModified = Processor.ImageWasModified;
							}

                            // A limit of zero or less disables this check, and the save then
                            // depends only on whether the image changed.
                            if ((pMaxNumbersOfObjects > 0) && (pMaxNumbersOfObjects < Processor.CountOfObjectsFound))
							{
								MaxDetectedObjectsExceeded = true;
							}
						}
					}

					if (pRight)
					{
						strMethodName = "Right";

						if (pOrientationFullSide)
						{
							// Example: on a page 2480 pixels wide, with an offset of 59 and a
							// thickness of 118, x = 2480 − 59 − 118 = 2303.
							SearchRectangle = new Rectangle(ImageX.ImageXData.Width - LastInchToIgnore - DetectedBlobWidth, 0, DetectedBlobWidth, ImageX.ImageXData.Height);
						}
						else 
						{
							RightSearchRectangleHeight = ImageX.VerticalResolution() * 90F;
							if (RightSearchRectangleHeight > ImageX.ImageXData.Height)
							{
								RightSearchRectangleHeight = ImageX.ImageXData.Height;
							}

							RightSearchRectangleTopAlignCenter = (RightSearchRectangleHeight / 2) ;
							RightSearchRectangleTop = (ImageX.ImageXData.Height / 2) - RightSearchRectangleTopAlignCenter;

							RightSearchRectangleTopInt = (int)Math.Round(RightSearchRectangleTop);
							if (RightSearchRectangleTopInt < 0)
							{
								RightSearchRectangleTopInt = 0;
							}

							RightSearchRectangleHeightInt = (int)Math.Round(RightSearchRectangleHeight);

							SearchRectangle = new Rectangle(ImageX.ImageXData.Width - LastInchToIgnore - DetectedBlobWidth, RightSearchRectangleTopInt, DetectedBlobWidth, RightSearchRectangleHeightInt);
						}

						strMethodName = "RemovePunchHoles2";
						// As on the left, a negative x from an image narrower than offset plus
						// thickness skips this band.
						if ((SearchRectangle.Bottom >= 0) &&
							(SearchRectangle.Height >= 0) &&
							(SearchRectangle.Left >= 0) &&
							(SearchRectangle.Right >= 0) &&
							(SearchRectangle.Width >= 0) &&
							(SearchRectangle.Height >= 0) &&
							(SearchRectangle.X >= 0) &&
							(SearchRectangle.Y >= 0))
						{
                            Processor.DocumentBlobRemoval(SearchRectangle, 300, 10000, 50);

							if (!ImageWasModified)
							{
                                ImageWasModified = Processor.ImageWasModified;
							}

                            if ((pMaxNumbersOfObjects > 0) && (pMaxNumbersOfObjects < Processor.CountOfObjectsFound))
							{
								MaxDetectedObjectsExceeded = true;
							}
						}
					}

					if (pTop)
					{
						strMethodName = "Top";

						if (pOrientationFullSide)
						{
							SearchRectangle = new Rectangle(0, LastInchToIgnore, ImageX.ImageXData.Width, DetectedBlobWidth);
						}
						else 
						{
							// The span lies along the width, with its length still taken from the
							// vertical resolution and clipped to the width.
							BottomSearchRectangleWidth = ImageX.VerticalResolution() * 90F;
							if (BottomSearchRectangleWidth > ImageX.ImageXData.Width)
							{
								BottomSearchRectangleWidth = ImageX.ImageXData.Width;
							}

							BottomSearchRectangleLeftAlignCenter = (BottomSearchRectangleWidth / 2) ;

							RightSearchRectangleTop = (ImageX.ImageXData.Width / 2) - BottomSearchRectangleLeftAlignCenter;
							RightSearchRectangleTopInt = (int)Math.Round(RightSearchRectangleTop);
							if (RightSearchRectangleTopInt < 0)
							{
								RightSearchRectangleTopInt = 0;
							}

							BottomSearchRectangleWidthInt = (int)Math.Round(BottomSearchRectangleWidth);

							SearchRectangle = new Rectangle(RightSearchRectangleTopInt, LastInchToIgnore, BottomSearchRectangleWidthInt, DetectedBlobWidth);
						}

						strMethodName = "RemovePunchHoles3";
						// Removal for the top band runs only when every value of the band is zero
						// or more.
						if ((SearchRectangle.Bottom >= 0) &&
							(SearchRectangle.Height >= 0) &&
							(SearchRectangle.Left >= 0) &&
							(SearchRectangle.Right >= 0) &&
							(SearchRectangle.Width >= 0) &&
							(SearchRectangle.Height >= 0) &&
							(SearchRectangle.X >= 0) &&
							(SearchRectangle.Y >= 0))
						{
                            Processor.DocumentBlobRemoval(SearchRectangle, 300, 10000, 50);

							if (!ImageWasModified)
							{
                                ImageWasModified = Processor.ImageWasModified;
							}

                            if ((pMaxNumbersOfObjects > 0) && (pMaxNumbersOfObjects < Processor.CountOfObjectsFound))
							{
								MaxDetectedObjectsExceeded = true;
							}
						}
					}

					if (pBottom)
					{
						strMethodName = "Bottom";

						if (pOrientationFullSide)
						{
							// Example: on a page 3508 pixels tall, y = 3508 − 59 − 118 = 3331.
							SearchRectangle = new Rectangle(0, ImageX.ImageXData.Height - LastInchToIgnore - DetectedBlobWidth, ImageX.ImageXData.Width, DetectedBlobWidth);
						}
						else 
						{
							BottomSearchRectangleWidth = ImageX.VerticalResolution() * 90F;
							if (BottomSearchRectangleWidth > ImageX.ImageXData.Width)
							{
								BottomSearchRectangleWidth = ImageX.ImageXData.Width;
							}

							BottomSearchRectangleLeftAlignCenter = (BottomSearchRectangleWidth / 2) ;

							RightSearchRectangleTop = (ImageX.ImageXData.Width / 2) - BottomSearchRectangleLeftAlignCenter;
							RightSearchRectangleTopInt = (int)Math.Round(RightSearchRectangleTop);
							if (RightSearchRectangleTopInt < 0)
							{
								RightSearchRectangleTopInt = 0;
							}

							BottomSearchRectangleWidthInt = (int)Math.Round(BottomSearchRectangleWidth);

							SearchRectangle = new Rectangle(RightSearchRectangleTopInt, ImageX.ImageXData.Height - LastInchToIgnore - DetectedBlobWidth, BottomSearchRectangleWidthInt, DetectedBlobWidth);
						}

						strMethodName = "RemovePunchHoles4";
						// Removal for the bottom band runs only when every value of the band is
						// zero or more.
						if ((SearchRectangle.Bottom >= 0) &&
							(SearchRectangle.Height >= 0) &&
							(SearchRectangle.Left >= 0) &&
							(SearchRectangle.Right >= 0) &&
							(SearchRectangle.Width >= 0) &&
							(SearchRectangle.Height >= 0) &&
							(SearchRectangle.X >= 0) &&
							(SearchRectangle.Y >= 0))
						{
                            Processor.DocumentBlobRemoval(SearchRectangle, 300, 10000, 50);

							if (!ImageWasModified)
							{
                                ImageWasModified = Processor.ImageWasModified;
							}

                            if ((pMaxNumbersOfObjects > 0) && (pMaxNumbersOfObjects < Processor.CountOfObjectsFound))
							{
								MaxDetectedObjectsExceeded = true;
							}
						}
					}

					//Saving image...
					if (ImageWasModified)
					{
						// When the limit was passed nothing is saved, and the file on disk keeps
						// its original content.
						if (!MaxDetectedObjectsExceeded)
						{
							strMethodName = "CreateSaveOptions";

							Accusoft.ImagXpressSdk.SaveOptions SaveOptions = new Accusoft.ImagXpressSdk.SaveOptions();
							// Keeps the loaded format with the same TIFF and JPEG settings as in
							// the stream overload.
							SaveOptions.Format = ImageX.ImageXData.Format;
							if (SaveOptions.Format == Accusoft.ImagXpressSdk.ImageXFormat.Tiff)
							{
								SaveOptions.Tiff.Compression = ImageX.ImageXData.Compression;
								SaveOptions.Tiff.MultiPage = false;
							}
							if (SaveOptions.Format == Accusoft.ImagXpressSdk.ImageXFormat.Jpeg)
							{	
								SaveOptions.Jpeg.SubSampling = Accusoft.ImagXpressSdk.SubSampling.Ssf111;
								SaveOptions.Jpeg.Progressive = true;
							}

							strMethodName = "Save image";
							// Writes over the file that was loaded, using the same path.
							ImageX.Save(pFileName, SaveOptions);
						}
						else
						{
							pMaxDetectedObjectsExceeded = true;
						}
					}

                    // Disposal runs here on success and again in the finally block below.
                    strMethodName = "Dispose";
                    Processor.Dispose();
                    ImageX.Dispose();
                    ImagXpress.Dispose();
                }
                catch (ClsException exc)
                {
                    // Unlike the stream overload's message, the message arguments here include the
                    // file path as well as the medium and document names.
                    throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("PunchHoleRemovalFailed", new object[] { pFileName, pMediumName, pDocumentName }), strMethodName, pEvreriaContext);
                }
                catch (Exception exc)
                {
                    throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("PunchHoleRemovalFailed", new object[] { pFileName, pMediumName, pDocumentName }), strMethodName, pEvreriaContext);
                }
                finally
                {
                    // Releases whatever was created, in reverse order, on every exit from the
                    // inner block, and relabels the step as Dispose 2 before any outer handler
                    // runs.
                    strMethodName = "Dispose 2";
                    if (Processor != null) { Processor.Dispose(); };
                    if (ImageX != null) { ImageX.Dispose(); };
                    if (ImagXpress != null) { ImagXpress.Dispose(); };
                }
			}
            catch (ClsExplicitException exc)
            {
                // Catches the ClsExplicitException raised for a null pFileName and wraps it
                // without the MethodFailed message.
                throw new ClsException(exc);
            }
            catch (ClsException exc)
            {
				// Receives the rewrapped inner failures as well as failures during licensing,
				// loading or processor creation, which run outside the inner try.
				throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("MethodFailed", new object[] { "IPSLib.ClsRemovePunchHoles.Execute" }), strMethodName, pEvreriaContext);
            }
            catch (Exception exc)
            {
				throw new ClsException(exc, ClsIpsGlobal.Rm.GetMessage("MethodFailed", new object[] { "IPSLib.ClsRemovePunchHoles.Execute" }), strMethodName, pEvreriaContext);
            }
		}
	}
}
