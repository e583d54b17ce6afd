// Stand-in for the Evreria framework's messages (Evreria.Messages): a log message and the
// message box that shows an exception to the user.
using System.Windows.Forms;
using Evreria.Exceptions;
using Evreria.Logging;
using Evreria.Unique;

namespace Evreria.Messages
{
    public class ClsMessage
    {
        public ClsMessage(ClsIdentifiedString pText) : this(pText, "", null) { }

        public ClsMessage(ClsIdentifiedString pText, string pWhere) : this(pText, pWhere, null) { }

        /// <summary>A plain text message with its number, raised at pWhere.</summary>
        public ClsMessage(string pText, string pDetail, int pId, string pWhere)
            : this(new ClsIdentifiedString(string.IsNullOrEmpty(pDetail) ? pText : pText + ": " + pDetail, pId, ""), pWhere, null)
        {
        }

        public ClsMessage(ClsIdentifiedString pText, string pWhere, ClsEvreriaContext pContext)
        {
            IdentifiedString = pText;
            Where = pWhere;
            Context = pContext;
        }

        public ClsIdentifiedString IdentifiedString { get; private set; }
        public string Where { get; private set; }
        public ClsEvreriaContext Context { get; private set; }
    }

    public static class ClsMessageBox
    {
        public static DialogResult Show(ClsException pException, ClsLogging.enEntryTyp pEntryTyp)
        {
            return MessageBox.Show(pException.Message, pEntryTyp.ToString(), MessageBoxButtons.OK,
                pEntryTyp == ClsLogging.enEntryTyp.Exception ? MessageBoxIcon.Error : MessageBoxIcon.Information);
        }
    }
}
