// Stand-in for the Evreria framework's resource access (Evreria.Resources, Evreria.Unique):
// messages are read from the calling assembly's embedded resources and formatted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Evreria.Unique;

namespace Evreria.Unique
{
    /// <summary>A message text with the number and the resource id it was read under.</summary>
    public class ClsIdentifiedString
    {
        public ClsIdentifiedString(string pText) : this(pText, 0, "") { }

        public ClsIdentifiedString(string pText, int pId, string pResourceId)
        {
            Text = pText;
            Id = pId;
            ResourceId = pResourceId;
        }

        public string Text { get; private set; }
        public int Id { get; private set; }
        public string ResourceId { get; private set; }

        public override string ToString() { return Text; }
    }
}

namespace Evreria.Resources
{
    /// <summary>The framework's own messages.</summary>
    public enum enResource
    {
        NullReference = 1,
        NotificationResNotFound,
        NULL_REFERENCE,
        argument_empty,
        file_xxx_doesnotexist,
        ERR_IPS_FILENOTEXIST,
        ERR_IPS_PARAMNULL,
        ERR_SHOWMSG_DEFAULT,
        OPERATION_FAILED,
        INVALID_PARAMETER_VALUE,
    }

    /// <summary>Reads message texts of one assembly and formats them with the caller's arguments.</summary>
    public class ClsResourceManager
    {
        // The framework's own messages, asked for by plug-ins that do not declare them.
        private static readonly Dictionary<string, string> sFrameworkMessages = new Dictionary<string, string>
        {
            { "NullReference", "Object reference \"{0}\" is not set." },
            { "UnhandledException", "An unhandled exception occurred." },
            { "NotificationResNotFound", "Resource \"{0}\" not found in \"{1}\"." },
            { "NULL_REFERENCE", "Object reference \"{0}\" is not set." },
            { "argument_empty", "Argument \"{0}\" is empty." },
            { "file_xxx_doesnotexist", "File \"{0}\" does not exist." },
            { "ERR_IPS_FILENOTEXIST", "File \"{0}\" does not exist." },
            { "ERR_IPS_PARAMNULL", "Parameter \"{0}\" is not set." },
            { "ERR_SHOWMSG_DEFAULT", "An error occurred: {0}" },
            { "OPERATION_FAILED", "The operation failed." },
            { "INVALID_PARAMETER_VALUE", "Invalid parameter value \"{0}\"." },
        };

        private readonly ResourceManager mResourceManager;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ClsResourceManager(string pBaseName, string pResourceId)
        {
            mResourceManager = new ResourceManager(pBaseName, Assembly.GetCallingAssembly());
            BaseName = pBaseName;
            ResourceId = pResourceId;
        }

        public string BaseName { get; private set; }
        public string ResourceId { get; private set; }

        /// <summary>The text stored under pName, formatted with pArguments; missing arguments stay empty.</summary>
        public ClsIdentifiedString GetMessage(string pName, params object[] pArguments)
        {
            string text = null;
            try
            {
                text = mResourceManager.GetString(pName, CultureInfo.CurrentUICulture);
            }
            catch (MissingManifestResourceException)
            {
            }
            if (text == null && !sFrameworkMessages.TryGetValue(pName, out text))
                return new ClsIdentifiedString(Format(sFrameworkMessages["NotificationResNotFound"], new object[] { pName, BaseName }), 0, ResourceId);
            return new ClsIdentifiedString(Format(text, pArguments), 0, ResourceId);
        }

        /// <summary>One of the framework's own messages.</summary>
        public ClsIdentifiedString GetMessage(enResource pResource, params object[] pArguments)
        {
            ClsIdentifiedString message = GetMessage(pResource.ToString(), pArguments);
            return new ClsIdentifiedString(message.Text, (int)pResource, ResourceId);
        }

        private static string Format(string pText, object[] pArguments)
        {
            int count = 0;
            foreach (Match m in Regex.Matches(pText, @"(?<!\{)\{(\d+)[^{}]*\}"))
                count = Math.Max(count, int.Parse(m.Groups[1].Value) + 1);
            if (count == 0)
                return pText;
            object[] args = new object[count];
            for (int i = 0; i < count; i++)
                args[i] = pArguments != null && i < pArguments.Length ? pArguments[i] : "";
            return string.Format(CultureInfo.CurrentCulture, pText, args);
        }
    }
}
