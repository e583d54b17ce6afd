// Stand-in for the Evreria framework's logging (Evreria.Logging, Evreria.ServiceLogging): each
// entry (type, text, where) is appended to a log file; there is no event log here.
using System;
using System.IO;
using Evreria.Exceptions;
using Evreria.Messages;
using Evreria.ServiceLogging;

namespace Evreria.ServiceLogging
{
    /// <summary>The log file every log manager writes to.</summary>
    public static class ClsLogFile
    {
        private static readonly object sLock = new object();

        /// <summary>Path of the log file; EVRERIA_LOG names it, else Evreria.log in the temp folder.</summary>
        public static string FileName =
            System.Environment.GetEnvironmentVariable("EVRERIA_LOG") ?? Path.Combine(Path.GetTempPath(), "Evreria.log");

        public static void Write(string pEntryTyp, string pText, string pWhere)
        {
            lock (sLock)
                File.AppendAllText(FileName, string.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\t{3}{4}", DateTime.Now, pEntryTyp, pText, pWhere, System.Environment.NewLine));
        }
    }
}

namespace Evreria.Logging
{
    public class ClsLogging
    {
        public enum enEntryTyp
        {
            INFO,
            DEBUG,
            Exception,
            Error,
            Warning,
            Start,
            Context,
            Information = INFO,
            Debug = DEBUG,
            error = Error,
            Err = Error,
            Wrn = Warning,
        }
    }

    public class ClsLogManager
    {
        public bool LoggingInEvent { get; set; }
        public bool LoggingInFile { get; set; }
        public bool UnlimitedLogMessagesPerEntry { get; set; }

        public void Log(ClsException pException, ClsLogging.enEntryTyp pEntryTyp, int pEventId = 0)
        {
            if (LoggingInFile)
                ClsLogFile.Write(pEntryTyp.ToString(), pException.Message, pException.Where);
        }
    }

    public class ClsLogManager2
    {
        public void Log(ClsMessage pMessage, ClsLogging.enEntryTyp pEntryTyp, int pEventId = 0)
        {
            ClsLogFile.Write(pEntryTyp.ToString(), pMessage.IdentifiedString.Text, pMessage.Where);
        }

        public void Log(ClsException pException, ClsLogging.enEntryTyp pEntryTyp, int pEventId = 0)
        {
            ClsLogFile.Write(pEntryTyp.ToString(), pException.Message, pException.Where);
        }
    }
}
