/*
 * Keeps the working path passed to the constructor in a private field, next to two public string
 * fields and a public int field g_iDocIndex that starts at 0.
 */
using Evreria.Messages;
using Evreria.Exceptions;
using Evreria.Logging;
using Accusoft.ImagXpressSdk;

namespace Evreria.IPSLib
{
    public partial class ClsPage
    {
        public ClsPage(string pWorkingPath)
        {
            this.mWorkingPath = pWorkingPath;
        }
        //DLL-Interne-Globale Variablen
        private string mWorkingPath;
        public string g_sFullFileName;
        public string g_sFileName;
        public int g_iDocIndex = 0;
    }
}
