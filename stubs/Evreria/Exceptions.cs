// Stand-in for the Evreria framework's exceptions (Evreria.Exceptions): an exception that carries
// a message text, the place it was raised and the document it concerns.
using System;
using Evreria.Connector;
using Evreria.Unique;

namespace Evreria.Exceptions
{
    /// <summary>Reference information (document) handed on with exceptions and messages.</summary>
    public class ClsEvreriaContext
    {
        public Document Document { get; set; }
    }

    public class ClsException : Exception
    {
        /// <summary>Wraps an exception; a framework exception keeps its own message.</summary>
        public ClsException(Exception pInner)
            : this(pInner, (pInner as ClsException) != null ? ((ClsException)pInner).IdentifiedString : new ClsIdentifiedString(pInner.Message),
                   (pInner as ClsException) != null ? ((ClsException)pInner).Where : "", (pInner as ClsException) != null ? ((ClsException)pInner).Context : null)
        {
        }

        public ClsException(Exception pInner, ClsIdentifiedString pMessage, string pWhere)
            : this(pInner, pMessage, pWhere, (ClsEvreriaContext)null)
        {
        }

        public ClsException(Exception pInner, ClsIdentifiedString pMessage, string pWhere, ClsEvreriaContext pContext)
            : base(pMessage.Text, pInner)
        {
            IdentifiedString = pMessage;
            Where = pWhere;
            Context = pContext;
        }

        public ClsException(Exception pInner, string pWhere)
            : this(pInner, new ClsIdentifiedString(pInner.Message), pWhere, (ClsEvreriaContext)null)
        {
        }

        /// <summary>An exception raised where pClass.pWhere failed.</summary>
        public ClsException(Exception pInner, ClsIdentifiedString pMessage, string pClass, string pWhere)
            : this(pInner, pMessage, pClass + "." + pWhere, (ClsEvreriaContext)null)
        {
        }

        /// <summary>An exception carrying a message.</summary>
        public ClsException(Evreria.Messages.ClsMessage pMessage)
            : this(null, pMessage.IdentifiedString, pMessage.Where, pMessage.Context)
        {
        }

        public ClsIdentifiedString IdentifiedString { get; private set; }
        public string Where { get; private set; }
        public ClsEvreriaContext Context { get; private set; }
    }

    /// <summary>An error the code raises on purpose, with its own message.</summary>
    public class ClsExplicitException : ClsException
    {
        /// <summary>Raises a caught exception again as an explicit one, with its message.</summary>
        public ClsExplicitException(Exception pInner)
            : base(pInner)
        {
        }

        public ClsExplicitException(Exception pInner, ClsIdentifiedString pMessage, string pWhere)
            : base(pInner, pMessage, pWhere, (ClsEvreriaContext)null)
        {
        }

        public ClsExplicitException(ClsIdentifiedString pMessage, string pWhere)
            : base(null, pMessage, pWhere, (ClsEvreriaContext)null)
        {
        }

        public ClsExplicitException(ClsIdentifiedString pMessage, string pWhere, ClsEvreriaContext pContext)
            : base((Exception)null, pMessage, pWhere, pContext)
        {
        }
    }
}
