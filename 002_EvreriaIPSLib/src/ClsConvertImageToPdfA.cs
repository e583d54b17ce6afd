/*
 * Converts a list of image files into one PDF/A file, and optionally text and XML result files, by
 * driving a RecoStar BatchOperator. The constructor checks the working folder and writes the
 * embedded project resource Fpr.rsp into it, keeping its path in mProjectPath. Execute validates
 * its inputs, builds the operator chain on that project file, runs it over the images, then
 * terminates it. Both wrap failures in ClsException or ClsExplicitException, tagged with the
 * FunctionName step reached. The constructor must succeed before Execute has a project file;
 * Dispose only sets a flag.
 */
using System;
using System.Collections.Generic;
using RecoStar;
using RecoStar.Runtime;
using System.IO;
using System.Reflection;
using Evreria.Exceptions;
using Evreria.Resources;
using Evreria.Common;

namespace Evreria.IPSLib
{
    /// <summary>
    /// Holds no unmanaged handles itself; the RecoStar objects used by Execute are created and
    /// disposed within each call.
    /// </summary>
    public class ClsConvertImageToPdfA : IDisposable
    {
        #region 私有变数
        /// <summary>
        /// Makes Dispose(bool) run its body once, so repeated Dispose calls or the finalizer after
        /// Dispose do nothing.
        /// </summary>
        private bool mDisposed = false;
        /// <summary>
        /// Empty until the constructor writes the project file, after which it is the full path
        /// passed to BatchOperator.ProjectFileName.
        /// </summary>
        private string mProjectPath = "";
        private string mWorkingFolder = "";
        #endregion

        #region 解構函式與覆置
        /// <summary>
        /// 解構函式
        /// </summary>
        ~ClsConvertImageToPdfA()
        {
            // Finalizer path passes false, so only the disposed flag is touched.
            Dispose(false);
        }

        /// <summary>
        /// 覆置 IDisposable
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already run, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 覆置 IDisposable
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            if (!mDisposed)
            {
                if (disposing)
                {
                }
                mDisposed = true;
            }
        }
        #endregion

        #region 建構函式
        /// <summary>
        /// 建構函式
        /// </summary>
        /// <param name="pWorkingFolder">儲存暫存檔目錄</param>
        public ClsConvertImageToPdfA(string pWorkingFolder)
        {
            // Names the current step and is passed into any wrapped exception, so an error shows
            // how far the constructor got.
            string FunctionName = "Start";

            try
            {
                string lWorkingFolder;
                Assembly lAssembly;
                string[] lAssemblyNames;
                System.IO.Stream lAssemblyStream;
                int lLen;
                byte[] lArr;
                FileStream lFs;

                // Fails before anything is written if the folder is missing.
                if (!Directory.Exists(pWorkingFolder))
                    throw new ClsExplicitException(ClsIpsGlobal.GetMessage(enResource.ERR_IPS_PATHNOTEXIST, pWorkingFolder), FunctionName);

                mWorkingFolder = pWorkingFolder;

                //找出Project檔，若沒有則先由ClsIpsGlobal.Resources中取出存放在Workfolder中
                lWorkingFolder = Path.Combine(mWorkingFolder, "Fpr.rsp");
                // mProjectPath is still empty here and the combined path never is, so this branch
                // runs on every construction.
                if (string.Compare(lWorkingFolder, mProjectPath, true) != 0)
                {
                    FunctionName = "GetProjectFromResourceMemory";
                    lAssembly = GetType().Module.Assembly;
                    lAssemblyNames = lAssembly.GetManifestResourceNames();
                    lAssemblyStream = lAssembly.GetManifestResourceStream("Evreria.IPSLib.Resources.Fpr.rsp");
                    // The whole resource is read into one buffer, sized from the stream length
                    // cast to int.
                    lLen = (int)lAssemblyStream.Length;
                    lArr = new byte[lLen];
                    lAssemblyStream.Read(lArr, 0, lLen);
                    lAssemblyStream.Dispose();
                    // File.Create overwrites any existing Fpr.rsp in the working folder.
                    lFs = File.Create(lWorkingFolder);
                    using (lFs)
                    {
                        lFs.Write(lArr, 0, lLen);
                    }

                    // Set only after the file is fully written and closed.
                    mProjectPath = lWorkingFolder;
                }

            }
            catch (ClsExplicitException ex)
            {
                // Explicit errors keep their own message; all others get the default message plus
                // the step name.
                throw new ClsException(ex);
            }
            catch (Exception ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.ERR_SHOWMSG_DEFAULT), FunctionName);
            }
        }
        #endregion    

        #region 轉換運算
        /// <summary>
        /// 圖檔轉PDF/A(多個檔案)
        /// </summary>
        /// <param name="pFileNames">圖檔位置</param>
        /// <param name="pPdfAFileName">PDF/A檔名</param>
        /// <param name="pXmlFileName">xml檔名</param>
        /// <param name="pTxtFileName">txt檔名</param>
        /// <param name="saveAsText"></param>
        /// <param name="saveAsXml"></param>
        public void Execute(List<string> pFileNames, string pPdfAFileName, string pXmlFileName, string pTxtFileName, bool saveAsText, bool saveAsXml)
        {
            // Updated before each stage so a wrapped error names where Execute stopped.
            string FunctionName = "Start";
            // Declared outside the try so the finally block can unregister it; it stays null if
            // validation fails first.
            DefaultMessageHandler lMessageHandler = null;

            try
            {
                int lFileNamesLenX;
                string lCurrentFileName;

                if (pFileNames == null)
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.ERR_IPS_PARAMNULL, "pFileNames"), FunctionName);
                if (string.IsNullOrEmpty(pPdfAFileName))
                    throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.ERR_IPS_PARAMNULL, "pPdfAFileName"), FunctionName);

                FunctionName = "check files";
                lFileNamesLenX = 0;
                // The counter gives the index in the error text; an empty third entry reports
                // "pFileNames[2]".
                foreach (string lD in pFileNames)
                {
                    lCurrentFileName = lD;
                    if (string.IsNullOrEmpty(lCurrentFileName))
                        throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.ERR_IPS_PARAMNULL, "pFileNames[" + lFileNamesLenX.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) + "]"), FunctionName);
                    // Every file is checked before any RecoStar object is created.
                    if (!File.Exists(lCurrentFileName))
                        throw new ClsExplicitException(ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.ERR_IPS_FILENOTEXIST2, lCurrentFileName, ""), FunctionName);
                    lFileNamesLenX++;
                }

                FunctionName = "InitializeBatchOperator";
                // The using block disposes the operator even when a step below throws.
                using (var lBatchOperator = new BatchOperator())
                {
                    SaveTextOperator lTextOperator = null;
                    SaveXmlOperator lXmlOperator = null;

                    //set to pdf/a-format
                    SavePdfOperator lPdfOperator = lBatchOperator.InsertMember("SavePdfOperator", "ResultFormat") as SavePdfOperator;
                    // The as cast yields null when the inserted member is not a SavePdfOperator.
                    if (lPdfOperator == null)
                        throw new ClsExplicitException(ClsIpsGlobal.GetMessage(enResource.ERR_IPS_LIB_MAIN_INSTANCE, DefaultMessageHandler.GetErrorDescription()), FunctionName);

                    lPdfOperator.ImageType = SavePdfOperator.EImageType.eMixed;

                    lBatchOperator.ProjectFileName = mProjectPath;
                    // The target path is split for the operator; "C:\out\a.pdf" becomes directory
                    // "C:\out" and file name "a.pdf".
                    lBatchOperator.OutputDirectory = Path.GetDirectoryName(pPdfAFileName);        //PDF/A檔案路徑
                    lBatchOperator.OutputFileName = Path.GetFileName(pPdfAFileName);              //檔名

                    // The text and XML operators are optional, and their file names are taken as
                    // given without checks.
                    if (saveAsText)
                    {
                        //新增儲存txt operator
                        FunctionName = "insert text operator";
                        lTextOperator = lBatchOperator.InsertSaveTextOperator();
                        lTextOperator.FileName = pTxtFileName;
                    }
                    if (saveAsXml)
                    {
                        //新增儲存xml operator
                        FunctionName = "insert xml operator";
                        lXmlOperator = lBatchOperator.InsertSaveXmlOperator();
                        lXmlOperator.FileName = pXmlFileName;
                    }

                    // Registered before CheckRequirements, Init and Work, whose failures are
                    // described through DefaultMessageHandler.GetErrorDescription.
                    lMessageHandler = new DefaultMessageHandler();
                    lMessageHandler.Register();

                    //operator check and Init
                    if (!lBatchOperator.CheckRequirements())
                        throw new ClsExplicitException(ClsIpsGlobal.GetMessage(enResource.ERR_IPS_LIB_MAIN_INSTANCE, DefaultMessageHandler.GetErrorDescription()), FunctionName);
                    // Init comes after CheckRequirements and before Work.
                    if (!lBatchOperator.Init())
                        throw new ClsExplicitException(ClsIpsGlobal.GetMessage(enResource.ERR_IPS_LIB_MAIN_INSTANCE, DefaultMessageHandler.GetErrorDescription()), FunctionName);

                    //把圖檔放入PFileList
                    using (PFileList lFileList = new PFileList())
                    {
                        // Images are added in list order.
                        foreach (String lFileName in pFileNames)
                        {
                            lCurrentFileName = lFileName;
                            lFileList.AddFile(lCurrentFileName);
                        }
                        // The file list is scoped locally, which the existing note ties to
                        // avoiding locked files or folders.
                        FunctionName = "BatchOperatorWork";
                        //using local objactation define for clear TFS 15220
                        //else its will throw exception of folder or file locked.
                        if (!lBatchOperator.Work(lFileList, false))
                        {
                            string strDescription = DefaultMessageHandler.GetErrorDescription();
                            throw new ClsExplicitException(ClsIpsGlobal.GetMessage(enResource.ERR_IPS_LIB_MAIN_INSTANCE, strDescription), FunctionName);
                        }
                    }
                    FunctionName = "BatchOperatorTerm";
                    // Reached only when Work succeeds; a failure throws before Term is called.
                    lBatchOperator.Term();
                }

            }
            catch (ClsExplicitException ex)
            {
                // Explicit errors are rethrown as ClsExplicitException here, unlike the
                // constructor, which wraps them in ClsException.
                throw new ClsExplicitException(ex);
            }
            catch (Exception ex)
            {
                throw new ClsException(ex, ClsIpsGlobal.Rm.GetMessage(Evreria.Resources.enResource.ERR_SHOWMSG_DEFAULT), FunctionName);
            }
            finally
            {
                // Unregisters on success and on failure alike, once the handler exists.
                if (lMessageHandler != null)
                    lMessageHandler.Unregister();
            }
        }
        #endregion

    }


}
