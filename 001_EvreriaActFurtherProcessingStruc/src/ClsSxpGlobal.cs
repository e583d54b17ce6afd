using System;
using Evreria.Exceptions;
using Evreria.Resources;
using Evreria.Logging;

namespace Evreria.Act.FurtherProcessingStructuredExport
{
    /// <summary>
    /// Global procedures and variables   (Sxp = structured expansion (export) plugin)
    /// </summary>
    /// <history>
    /// 1.01  15-Mar-2011  [380844997]
    /// 1.02  26-Apr-2011  [380845444]
    /// 3.0.0.0  29-May-2015 - changed namespaces for compliance with the latest Evreria release.
    /// </history>
    internal class ClsSxpGlobal
    {
        // Resource manager.
        private static ClsResourceManager sRm = null;

        // The log manager.
        private static ClsLogManager sLogMgr = null;


        // Constructor, not used.
        private ClsSxpGlobal() { }  // ClsSxpGlobal - not used


        /// <summary>
        /// Resource ID
        /// </summary>
        public static string ResourceId
        {
            get
            {
                // The value is fixed at "Sxp" and is also handed to the resource manager when it
                // is created.
                return sResourceId;
            }
        }  //read-only property ResourceId


        /// <summary>
        /// Resource Manager
        /// </summary>
        public static ClsResourceManager Rm
        {
            get
            {
                if (sRm == null)
                {
                    // The resource base name joins the generated resource class's namespace with
                    // itself, giving "<namespace>.<namespace>"; the generated class uses that same
                    // doubled name, so renaming the namespace or the resx file breaks both
                    // lookups.
                    sRm = new ClsResourceManager(typeof(Evreria_Act_FurtherProcessingStructuredExport).Namespace + "." + typeof(Evreria_Act_FurtherProcessingStructuredExport).Namespace, sResourceId);
                }  //if (sRm == null)

                return sRm;
            }
        }  //Rm property


        /// <summary>
        /// global log manager
        /// </summary>
        public static ClsLogManager LogManager
        {
            get
            {
                if (sLogMgr == null)
                {
                    // The log manager is built once on first use and shared by every caller; it
                    // writes to the event log and to a file, and each entry may hold any number of
                    // messages.
                    sLogMgr = new ClsLogManager();
                    sLogMgr.LoggingInEvent = true;
                    sLogMgr.LoggingInFile = true;
                    sLogMgr.UnlimitedLogMessagesPerEntry = true;
                }  //if (sLogMgr == null)

                return sLogMgr;
            }
        }  //LogManager property        


        /// <summary>
        /// Log a Xb exception
        /// </summary>
        /// <param name="pMsg">log this message</param>
        /// <param name="pLogEntryTyp">: Enum type - details </param>
        public void Log(string pMsg, ClsLogging.enEntryTyp pLogEntryTyp)
        {
            // The plain message is wrapped in an exception so that it goes through the same log
            // path as real exceptions; the trailing zero is passed unchanged on every call.
            LogManager.Log(new ClsException(new Exception(pMsg)), pLogEntryTyp, (short)0);
        }  //Log


        /// <summary>
        /// Log a Xb exception
        /// </summary>
        /// <param name="pEx">a Xb exception</param>
        /// <param name="pLogEntryTyp">: Enum type - details </param>
        public void Log(ClsException pEx, ClsLogging.enEntryTyp pLogEntryTyp)
        {
            LogManager.Log(pEx, pLogEntryTyp, (short)0);
        }  //Log


        // Resource ID.
        private static string sResourceId = "Sxp"; // Structured Expansion(Export) Plugin

    }  //class ClsSxpGlobal
}
