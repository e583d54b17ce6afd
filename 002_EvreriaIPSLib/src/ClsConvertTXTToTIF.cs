/*
 * Renders a plain text file as black monospace text on white pages and saves the pages as Group 4
 * compressed TIFF files. Execute treats the page size as millimetres and converts it to pixels at
 * the given DPI. It derives from the font size how many characters fit on a row and how many rows
 * fit on a page. It then reads every line, wraps long lines at spaces and cuts words that are
 * still too long. Whenever a page fills, it is saved as base_N.tif and CreateNewImageX supplies a
 * fresh blank image, and the saved names are returned as an array.
 */
using System;
using System.Collections.Generic;


using Evreria.Exceptions;
using Evreria.Resources;
using Accusoft.ImagXpressSdk;

namespace Evreria.IPSLib
{
    /// <summary>
    /// Has no fields beyond the unlock constants. Each Execute call creates and disposes its own
    /// ImagXpress instance, so calls share no state.
    /// </summary>
    public class ClsConvertTXTToTIF
    {
        // ImagXpress runtime unlock codes
        private const int cIX_UNLOCK_1 = 0;
        private const int cIX_UNLOCK_2 = 0;
        private const int cIX_UNLOCK_3 = 0;
        private const int cIX_UNLOCK_4 = 0;

        /// <summary>
        /// Creates a blank white 24-bit image of pWidth by pHeight pixels and stamps it with pDpi
        /// pixels per inch, so every saved page records the resolution it was laid out for.
        /// </summary>
        private Accusoft.ImagXpressSdk.ImageX CreateNewImageX(Accusoft.ImagXpressSdk.ImagXpress pImagXpress, int pWidth, int pHeight, int pDpi)
        {
            string cFUNCTION_NAME = "Start";

            //'''''''''''''''''''''''''''''''''''''''''''''''''''''
            //Func      : CreateNewImageX 
            //Input     : pDpi - DPI
            //Return    : imageX
            //'''''''''''''''''''''''''''''''''''''''''''''''''''''


            try
            {
                Accusoft.ImagXpressSdk.ImageX lImageX;

                lImageX = new Accusoft.ImagXpressSdk.ImageX(pImagXpress, pWidth, pHeight, 24, System.Drawing.Color.White);
                // Set the ImageXData.Resolution to " values
                lImageX.ImageXData.Resolution.Units = System.Drawing.GraphicsUnit.Inch;
                lImageX.ImageXData.Resolution.Dimensions = new System.Drawing.SizeF(pDpi, pDpi);

                return lImageX;
            }
            catch (Evreria.Exceptions.ClsExplicitException ex)
            {
                throw new Evreria.Exceptions.ClsException(ex);
            }
            catch (Evreria.Exceptions.ClsException ex)
            {
                throw new Evreria.Exceptions.ClsException(ex, ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.OPERATION_FAILED), cFUNCTION_NAME);
            }
            catch (System.Exception ex)
            {
                throw new Evreria.Exceptions.ClsException(ex, ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.OPERATION_FAILED), cFUNCTION_NAME);
            }
        }


        /// <summary>
        /// pWidth and pHeight are the page size in millimetres, pDpi must be 100 or 300, and
        /// pFontSize is in points. It returns the TIFF file names, one per page, and an empty text
        /// file still yields one blank page. Validation errors are rethrown unchanged; any other
        /// failure is wrapped with OPERATION_FAILED and the current step.
        /// </summary>
        public string[] Execute(string pTextFileName, string pNewTiffBaseName,
                                 int pWidth, int pHeight, int pDpi, float pFontSize)
        {
            string cFUNCTION_NAME = "Start";

            //'''''''''''''''''''''''''''''''''''''''''''''''''''''
            //Func      : Execute 
            //Parameter : pTextFileName - source textfile
            //          : pNewTiffBaseName - first 
            //          : pWidth - empty image width
            //          : pHeight - empty image height
            //          : pDPI - Resolution must be 100 or 300 dpi
            //          : pFontSize - Fontsize von text
            //Return    : Array of the new Tiff names
            //'''''''''''''''''''''''''''''''''''''''''''''''''''''

            System.IO.StreamReader lFileReader = null;

            try
            {
                if (string.IsNullOrEmpty(pTextFileName))
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.NULL_REFERENCE, "pTextFileName"), cFUNCTION_NAME);

                if (!System.IO.File.Exists(pTextFileName))
                    throw new ClsExplicitException(ClsIpsGlobal.GetMessage(enResource.FileNotExists, pTextFileName), cFUNCTION_NAME);

                string[] lTifFiles = null;
                // Maps the page number, counting from 1, to the file name saved for that page.
                Dictionary<int, string> lImagefiles = new Dictionary<int, string>();


                cFUNCTION_NAME = "Licensing";

                Accusoft.ImagXpressSdk.ImagXpress _ImagXpress;
                _ImagXpress = new Accusoft.ImagXpressSdk.ImagXpress();
                _ImagXpress.Licensing.UnlockRuntime(cIX_UNLOCK_1, cIX_UNLOCK_2, cIX_UNLOCK_3, cIX_UNLOCK_4);

                Accusoft.ImagXpressSdk.SaveOptions Options;
                Options = new Accusoft.ImagXpressSdk.SaveOptions();
                Options.Format = Accusoft.ImagXpressSdk.ImageXFormat.Tiff;
                Options.Tiff.Compression = Accusoft.ImagXpressSdk.Compression.Group4Fax;

                cFUNCTION_NAME = "Create imageX";
                // Example: pWidth 210 at pDpi 300 gives 210 / 10 / 2.54 ≈ 8.27 inches, and 8.27 ×
                // 300 ≈ 2480.3, truncated to 2480 pixels.
                double line = ((double)pWidth / 10 / 2.54);
                int _DPIWidth = (int)(line * pDpi);

                line = (double)pHeight / 10 / 2.54;
                // Example: pHeight 297 at 300 dpi gives about 11.69 inches, which is 3507 pixels
                // after truncation.
                int _DPIHeight = (int)(line * pDpi);

                Accusoft.ImagXpressSdk.ImageX imageX;
                imageX = CreateNewImageX(_ImagXpress, _DPIWidth, _DPIHeight, pDpi);

                cFUNCTION_NAME = "GetGraphics";
                System.Drawing.Graphics graph;
                graph = imageX.GetGraphics();


                //draw text
                float fontSize = pFontSize;
                float Vertikal = 0.0f;
                // The row step is fontSize + 5 + vertShift. At 300 dpi vertShift stays at 2 ×
                // fontSize, so a 10-point font moves down 35 per row.
                float vertShift = (2 * fontSize);
                int lineCounter = 0;
                // Stays true until the first page is saved mid-text. The final save uses it so
                // that a file with no drawable lines still produces one blank page.
                bool newTiffNeeded = true;
                int TiffCounter = 1;
                string newTiffname = pNewTiffBaseName;


                int endOfLineMaxChars = 0;
                // Example at 300 dpi: a width of 2480 and font size 10 give 2480 / (2.6 × 10) ≈
                // 95.4, so at most 95 characters per row. At 100 dpi, a width of 826 gives 826 /
                // 13 ≈ 63. Any other DPI throws before any text is read.
                switch (pDpi)
                {
                    case 100:
                        endOfLineMaxChars = (int)((double)_DPIWidth / (1.3 * pFontSize));
                        break;
                    case 300:
                        endOfLineMaxChars = (int)((double)_DPIWidth / (2.6 * pFontSize));
                        break;
                    default:
                        throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.INVALID_PARAMETER_VALUE, pDpi), cFUNCTION_NAME);
                }

                // Example: 3507 / (3.508 × 10) ≈ 99.97, so LimitLinesPerTiff is 99 at 300 dpi for
                // a 10-point font. At 100 dpi, 1169 / 13.2 ≈ 88.6 gives 88.
                int LimitLinesPerTiff = 0;
                switch (pDpi)
                {
                    case 100:
                        LimitLinesPerTiff = (int)((double)_DPIHeight / (1.32 * pFontSize));
                        // At 100 dpi the row step becomes fontSize + 3, for example 13 for a
                        // 10-point font.
                        vertShift = -2f;
                        break;
                    case 300:
                        LimitLinesPerTiff = (int)((double)_DPIHeight / (3.508 * pFontSize));
                        break;
                    default:
                        throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.INVALID_PARAMETER_VALUE, pDpi), cFUNCTION_NAME);
                }


                cFUNCTION_NAME = "create text file from stream";
                // Holds the text lines keyed by line number from 1. The last entry is always null,
                // because the loop stores the ReadLine result that ended it. For an empty file,
                // that null is the only entry.
                Dictionary<int, string> myWeight = new Dictionary<int, string>();

                int myLine = 1;

                using (lFileReader = new System.IO.StreamReader(pTextFileName, System.Text.Encoding.Default))
                {
                    string line2 = lFileReader.ReadLine();
                    myWeight.Add(myLine, line2);
                    myLine = myLine + 1;

                    while (line2 != null)
                    {
                        line2 = lFileReader.ReadLine();
                        myWeight.Add(myLine, line2);
                        myLine = myLine + 1;
                    }
                    lFileReader.Close();
                }




                // Null entries are skipped. An empty line is drawn as an empty string and still
                // takes a row, so blank lines keep their vertical space.
                foreach (var line3 in myWeight)
                {
                    string printString = null;
                    if (line3.Value != null)
                        printString = line3.Value.ToString();
                    if (printString != null)
                    {
                        if (lineCounter == 133)
                            cFUNCTION_NAME = "";
                        {
                            //wenn printString größer endOfLineMaxChars ist muss bei endOfLineMaxChars noch einmal  in einem leerzeichen
                            //gesplittet werden
                            if (printString.Length > endOfLineMaxChars)
                            {
                                // Words are split on single spaces, so runs of spaces produce
                                // empty words, which are joined like any other word.
                                string[] workstring = printString.Split(' ');

                                // Collects the words of the row being built. The row is drawn once
                                // the next word would push it past endOfLineMaxChars.
                                string Endproc_workstring = "";

                                for (int i = 0; i < workstring.Length; i++)
                                {
                                    string proc_workstring = workstring[i];

                                    if (proc_workstring.Length > endOfLineMaxChars)
                                    {
                                        // The words collected so far lead the long word, so they
                                        // are drawn first, in its first chunk.
                                        proc_workstring = (Endproc_workstring + " " + proc_workstring).Trim();
                                        Endproc_workstring = "";
                                        // Example with endOfLineMaxChars 95: a 200-character chunk
                                        // is drawn as 95 characters, then 95, then the remaining
                                        // 10, each on its own row. A chunk of exactly 95 is drawn
                                        // whole and leaves an empty remainder, which ends the
                                        // loop.
                                        while (proc_workstring.Length > 0)
                                        {
                                            if (proc_workstring.Length < endOfLineMaxChars)
                                            {
                                                graph.DrawString(proc_workstring.Substring(0), new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace.Name, fontSize, System.Drawing.GraphicsUnit.Point), System.Drawing.Brushes.Black, 0, Vertikal);
                                                lineCounter = lineCounter + 1;
                                                // Any row that pushes lineCounter past
                                                // LimitLinesPerTiff completes the page, so a full
                                                // page holds LimitLinesPerTiff + 1 rows, for example
                                                // 100 rows when the limit is 99. The page is saved
                                                // as base_N.tif, a fresh image replaces it, and
                                                // drawing restarts at the top.
                                                if (lineCounter > LimitLinesPerTiff)
                                                {
                                                    cFUNCTION_NAME = "ReleaseGraphics";
                                                    imageX.ReleaseGraphics(true);

                                                    cFUNCTION_NAME = "Save image";
                                                    newTiffname = pNewTiffBaseName + "_" + TiffCounter + ".tif";

                                                    imageX.Save(newTiffname, Options);
                                                    imageX.Dispose();

                                                    imageX = this.CreateNewImageX(_ImagXpress, _DPIWidth, _DPIHeight, pDpi);
                                                    graph = imageX.GetGraphics();

                                                    lImagefiles.Add(TiffCounter, newTiffname);
                                                    lineCounter = 0;
                                                    Vertikal = 0;
                                                    TiffCounter = TiffCounter + 1;
                                                    newTiffNeeded = false;
                                                }
                                                proc_workstring = "";
                                            }
                                            else
                                            {
                                                graph.DrawString(proc_workstring.Substring(0, endOfLineMaxChars), new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace.Name, fontSize, System.Drawing.GraphicsUnit.Point), System.Drawing.Brushes.Black, 0, Vertikal);
                                                lineCounter = lineCounter + 1;
                                                if (lineCounter > LimitLinesPerTiff)
                                                {
                                                    cFUNCTION_NAME = "ReleaseGraphics";
                                                    imageX.ReleaseGraphics(true);

                                                    cFUNCTION_NAME = "Save image";
                                                    newTiffname = pNewTiffBaseName + "_" + TiffCounter + ".tif";

                                                    imageX.Save(newTiffname, Options);
                                                    imageX.Dispose();

                                                    imageX = this.CreateNewImageX(_ImagXpress, _DPIWidth, _DPIHeight, pDpi);
                                                    graph = imageX.GetGraphics();

                                                    lImagefiles.Add(TiffCounter, newTiffname);
                                                    lineCounter = 0;
                                                    Vertikal = 0;
                                                    TiffCounter = TiffCounter + 1;
                                                    newTiffNeeded = false;

                                                }
                                                // Keeps everything after the first endOfLineMaxChars
                                                // characters for the next pass.
                                                proc_workstring = proc_workstring.Substring(endOfLineMaxChars);
                                            }
                                            // Each chunk gets its own row unless a new page has
                                            // just started.
                                            if (lineCounter > 0)
                                                Vertikal = Vertikal + fontSize + 5 + vertShift;
                                        }
                                    }
                                    else
                                    {
                                        // The + 1 counts the joining space. With a limit of 95, a
                                        // pending row of 90 characters cannot take a 5-character
                                        // word (90 + 1 + 5 = 96), so the row is drawn and the word
                                        // starts the next one.
                                        if ((Endproc_workstring.Length + 1 + proc_workstring.Length) > endOfLineMaxChars)
                                        {
                                            graph.DrawString(Endproc_workstring, new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace.Name, fontSize, System.Drawing.GraphicsUnit.Point), System.Drawing.Brushes.Black, 0, Vertikal);
                                            lineCounter = lineCounter + 1;
                                            if (lineCounter > LimitLinesPerTiff)
                                            {
                                                cFUNCTION_NAME = "ReleaseGraphics";
                                                imageX.ReleaseGraphics(true);

                                                cFUNCTION_NAME = "Save image";
                                                newTiffname = pNewTiffBaseName + "_" + TiffCounter + ".tif";

                                                imageX.Save(newTiffname, Options);
                                                imageX.Dispose();

                                                imageX = this.CreateNewImageX(_ImagXpress, _DPIWidth, _DPIHeight, pDpi);
                                                graph = imageX.GetGraphics();

                                                lImagefiles.Add(TiffCounter, newTiffname);
                                                lineCounter = 0;
                                                Vertikal = 0;
                                                TiffCounter = TiffCounter + 1;
                                                newTiffNeeded = false;

                                            }
                                            else
                                                Vertikal = Vertikal + fontSize + 5 + vertShift;
                                            // The word that did not fit becomes the start of the
                                            // next row; an empty word leaves the next row empty.
                                            if (proc_workstring.Length > 0)
                                                Endproc_workstring = proc_workstring;
                                            else
                                                Endproc_workstring = "";
                                        }
                                        else
                                        {
                                            Endproc_workstring = Endproc_workstring + " " + proc_workstring;
                                        }
                                    }
                                }
                                // Draws whatever remains of the row after the last word of the
                                // source line, so a source line never shares a row with the
                                // following one.
                                if (!string.IsNullOrEmpty(Endproc_workstring))
                                {
                                    graph.DrawString(Endproc_workstring, new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace.Name, fontSize, System.Drawing.GraphicsUnit.Point), System.Drawing.Brushes.Black, 0, Vertikal);
                                    lineCounter = lineCounter + 1;
                                    if (lineCounter > LimitLinesPerTiff)
                                    {
                                        cFUNCTION_NAME = "ReleaseGraphics";
                                        imageX.ReleaseGraphics(true);

                                        cFUNCTION_NAME = "Save image";
                                        newTiffname = pNewTiffBaseName + "_" + TiffCounter + ".tif";

                                        imageX.Save(newTiffname, Options);
                                        imageX.Dispose();

                                        imageX = this.CreateNewImageX(_ImagXpress, _DPIWidth, _DPIHeight, pDpi);
                                        graph = imageX.GetGraphics();

                                        lImagefiles.Add(TiffCounter, newTiffname);
                                        lineCounter = 0;
                                        Vertikal = 0;
                                        TiffCounter = TiffCounter + 1;
                                        newTiffNeeded = false;

                                    }
                                    else
                                        Vertikal = Vertikal + fontSize + 5 + vertShift;
                                }
                            }
                            else
                            {
                                // Lines that fit are drawn as they stand, on a single row.
                                graph.DrawString(printString, new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace.Name, fontSize, System.Drawing.GraphicsUnit.Point), System.Drawing.Brushes.Black, 0, Vertikal);
                                lineCounter = lineCounter + 1;
                                if (lineCounter > LimitLinesPerTiff)
                                {
                                    cFUNCTION_NAME = "ReleaseGraphics";
                                    imageX.ReleaseGraphics(true);

                                    cFUNCTION_NAME = "Save image";
                                    newTiffname = pNewTiffBaseName + "_" + TiffCounter + ".tif";

                                    imageX.Save(newTiffname, Options);
                                    imageX.Dispose();

                                    imageX = this.CreateNewImageX(_ImagXpress, _DPIWidth, _DPIHeight, pDpi);
                                    graph = imageX.GetGraphics();

                                    lImagefiles.Add(TiffCounter, newTiffname);
                                    lineCounter = 0;
                                    Vertikal = 0;
                                    TiffCounter = TiffCounter + 1;
                                    newTiffNeeded = false;

                                }
                                else
                                    Vertikal = Vertikal + fontSize + 5 + vertShift;
                            }


                        }
                    }
                }

                // Graphics are released only when rows were drawn since the last page was saved.
                if (lineCounter > 0)
                {
                    cFUNCTION_NAME = "ReleaseGraphics";
                    imageX.ReleaseGraphics(true);
                }

                cFUNCTION_NAME = "Save";
                newTiffname = pNewTiffBaseName + "_" + TiffCounter + ".tif";

                // Saves the last, partly filled page. When the text ends exactly at a page break,
                // lineCounter is 0 and newTiffNeeded is false, so no empty extra file is written.
                // When nothing was drawn at all, newTiffNeeded is still true and a blank
                // base_1.tif is saved.
                if (newTiffNeeded | lineCounter > 0)
                {
                    imageX.Save(newTiffname, Options);
                    lImagefiles.Add(TiffCounter, newTiffname);
                }

                // Copies the names from the dictionary into the result array, one element per
                // saved page.
                lTifFiles = new string[lImagefiles.Count];
                int index = 0;

                foreach (var file in lImagefiles)
                {
                    string value = null;
                    if (file.Value != null)
                        value = file.Value.ToString();
                    lTifFiles[index] = value;
                    index = index + 1;
                }


                if (imageX != null)
                    imageX.Dispose();
                if (_ImagXpress != null)
                    _ImagXpress.Dispose();


                return lTifFiles;
            }
            catch (Evreria.Exceptions.ClsExplicitException ex)
            {
                // Validation errors, such as a missing file or an unsupported DPI, reach the
                // caller as the original ClsExplicitException, unlike in CreateNewImageX, which
                // wraps them.
                throw ex;
            }
            catch (Evreria.Exceptions.ClsException ex)
            {
                // Other failures are wrapped with OPERATION_FAILED and cFUNCTION_NAME, the step
                // that was running, for example "Save image" when a page could not be written.
                throw new Evreria.Exceptions.ClsException(ex, ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.OPERATION_FAILED), cFUNCTION_NAME);
            }
            catch (System.Exception ex)
            {
                throw new Evreria.Exceptions.ClsException(ex, ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.OPERATION_FAILED), cFUNCTION_NAME);
            }
            finally
            {

                if (lFileReader != null)
                    lFileReader.Close();
            }

        }
    }
}
