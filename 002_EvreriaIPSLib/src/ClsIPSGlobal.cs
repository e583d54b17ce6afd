using System;
using Evreria.Resources;
using Evreria.Logging;
using Evreria.Exceptions;
using Evreria.Unique;

namespace Evreria.IPSLib
{
	/// <summary>
	/// Static holder for this library's resource manager and log manager. The private constructor
	/// stops instances being created.
	/// </summary>
	internal class ClsIpsGlobal
	{
		/// <summary>
		/// This class provides an encapsulation for declaring shared resources.
		/// </summary>
		private ClsIpsGlobal()
		{
		}

		///' <summary>
		///' Used for the initialization of the internal ResourceManager.
		///' API Internal
		///' </summary>
		private static string sResourceId = "IPS";

		/// <summary>
		/// Gets the resource identifier for the assembly.
		/// </summary>
		/// <value>The resource identifier.</value>
		public static string ResourceId
		{
			get
			{
				return sResourceId;
			}
		}

		/// <summary>
		/// Retrieves a resource message by its name
		/// </summary>
		internal static ClsIdentifiedString GetMessage(enResource pResource, params object[] pArguments)
		{
			// Any failure, including a name missing from the resource set, returns the framework's
			// "resource not found" notice instead of throwing.
			try
			{
				string strResourceName = Enum.GetName(typeof(enResource), pResource);
				// The message carries the numeric enum value and the resource id, so callers can
				// identify it without parsing text.
				return new ClsIdentifiedString(Rm.GetMessage(strResourceName, pArguments).Text, (int)pResource, Rm.ResourceId);
			}
			catch
			{
				return Rm.GetMessage(Evreria.Resources.enResource.NotificationResNotFound, new object[] { Rm.ResourceId });
			}
		}

		/// <summary>
		/// Gets the framework resource manager.
		/// </summary>
		/// <value>The framework resource manager.</value>

		private static ClsResourceManager sRm;
		public static ClsResourceManager Rm
		{
			get
			{
				// Created on first use, with sResourceId as the identifier for the resource
				// lookup.
				if (sRm == null)
				{
					sRm = new ClsResourceManager("Evreria.IPSLib.Evreria.IPSLib", sResourceId);
				}
				return sRm;
			}
		}

		/// <summary>
		/// Gets the log manager.
		/// </summary>
		/// <value>The log manager.</value>

		private static ClsLogManager sLogMgr;
		public static ClsLogManager LogManager
		{
			get
			{
				if (sLogMgr == null)
				{
					// Entries go to the event log and not to a file, and messages per entry are
					// not limited. The manager is shared only once these options are set.
					ClsLogManager lLogMgr = new ClsLogManager();
				    lLogMgr.LoggingInEvent = true;
				    lLogMgr.LoggingInFile = false;
					lLogMgr.UnlimitedLogMessagesPerEntry = true;
					sLogMgr = lLogMgr;
				}
				return sLogMgr;
			}
		}

		/// <summary>
		/// Method for simple logging with framework log manager.
		/// </summary>
		/// <param name="pMsg">Message to log.</param>
		public void Log(string pMsg, ClsLogging.enEntryTyp pLogEntryTyp)
		{
			// The plain text is wrapped in an exception so it goes through the same logging call
			// as real errors.
			LogManager.Log(new ClsException(new Exception(pMsg)), pLogEntryTyp, 0);
		}

		/// <summary>
		/// Method implementing logging of the exceptions.
		/// </summary>
		public void Log(ClsException pEx, ClsLogging.enEntryTyp pLogEntryTyp)
		{
			LogManager.Log(pEx, pLogEntryTyp, 0);
		}
	}
}
