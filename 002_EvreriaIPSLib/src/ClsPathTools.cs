using System;
using System.IO;

namespace Evreria.IPSLib
{
    /// <summary>
    /// Helpers for file paths.
    /// </summary>
    public class ClsPathTools
    {
        /// <summary>
        /// Replaces the characters a file name may not hold with '_'. Callers pass whole paths, so
        /// the directory separators and a drive colon stay.
        /// </summary>
        public static string RemoveIllegalFileChars(string pPath)
        {
            if (string.IsNullOrEmpty(pPath))
                return pPath;

            char[] result = pPath.ToCharArray();
            for (int i = 0; i < result.Length; i++)
            {
                char c = result[i];
                if (c == '\\' || c == '/' || (c == ':' && i == 1))
                    continue;
                if (c < 32 || "<>:\"|?*".IndexOf(c) >= 0 || Array.IndexOf(Path.GetInvalidFileNameChars(), c) >= 0)
                    result[i] = '_';
            }
            return new string(result);
        }
    }
}
