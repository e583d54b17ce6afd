// Stand-in for the Evreria document model (Evreria.Connector): documents with their type, fields,
// tables, media and sub-documents, the process step, and the process/session/DSD chain.
using System;
using System.Collections.Generic;
using System.IO;

namespace Evreria.Connector
{
    public enum FieldDataType { varchar, integer, floatingpoint, datetime, group, boolean, binary }

    public class FieldDefinition
    {
        public FieldDefinition() { SubFieldDefinitions = new FieldDefinitionColl(); }
        public string Name { get; set; }
        public FieldDataType Type { get; set; }
        public FieldDefinitionColl SubFieldDefinitions { get; private set; }
        public bool HasDefault { get; set; }
        public string VarcharValue { get; set; }
        public int IntValue { get; set; }
        public double FloatValue { get; set; }
        public DateTime DatetimeValue { get; set; }
    }

    public class FieldDefinitionColl : List<FieldDefinition> { }

    public class CellDef
    {
        public string Name { get; set; }
    }

    public class TableDef
    {
        public TableDef() { CellDefs = new List<CellDef>(); }
        public string Name { get; set; }
        public List<CellDef> CellDefs { get; private set; }
    }

    public class DocumentType
    {
        public DocumentType()
        {
            FieldDefinitions = new FieldDefinitionColl();
            TableDefinitions = new List<TableDef>();
        }
        public string Name { get; set; }
        public FieldDefinitionColl FieldDefinitions { get; private set; }
        public List<TableDef> TableDefinitions { get; private set; }
    }

    public class Field
    {
        public Field() { SubFields = new FieldColl(); }
        public string Name { get; set; }
        public FieldDataType Type { get; set; }
        public string Value { get; set; }
        public FieldColl SubFields { get; private set; }
    }

    public class FieldColl : List<Field> { }

    public class TableCell
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class TableRow
    {
        public TableRow() { Cells = new List<TableCell>(); }
        public List<TableCell> Cells { get; private set; }
    }

    public class FieldTable
    {
        public FieldTable() { Rows = new List<TableRow>(); }
        public string Name { get; set; }
        public List<TableRow> Rows { get; private set; }
    }

    public class FieldTableColl : List<FieldTable> { }

    public class MediumFormat
    {
        public MediumFormat(string pName) { Name = pName; }
        public string Name { get; private set; }
    }

    public class MediumFormatColl : List<MediumFormat>
    {
        public MediumFormat GetByName(string pName)
        {
            return Find(f => string.Equals(f.Name, pName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>A medium (a page image or other file) of a document; its content is a file.</summary>
    public class Medium
    {
        public Medium(string pName, MediumFormat pFormat, string pFileName)
        {
            Name = pName;
            Format = pFormat;
            FileName = pFileName;
        }
        public string Name { get; set; }
        public MediumFormat Format { get; set; }
        public bool Empty { get; set; }
        public string FileName { get; set; }
        public string Identifier { get; set; } = Guid.NewGuid().ToString();
        public Document Document { get; internal set; }
        public bool Deleted { get; private set; }

        /// <summary>Marks the medium deleted; Save makes it so.</summary>
        public void Delete() { Deleted = true; }

        /// <summary>Persists the medium: a deleted one leaves its document and its content file goes.</summary>
        public void Save()
        {
            if (!Deleted)
                return;
            if (Document != null)
                Document.Media.Remove(this);
            if (File.Exists(FileName))
                File.Delete(FileName);
        }

        public void WriteToStream(Stream pStream)
        {
            using (FileStream content = File.OpenRead(FileName))
                content.CopyTo(pStream);
        }
    }

    /// <summary>The media of one document; adding a medium makes the document its owner.</summary>
    public class MediumColl : System.Collections.ObjectModel.Collection<Medium>
    {
        private readonly Document mOwner;
        public MediumColl(Document pOwner) { mOwner = pOwner; }

        protected override void InsertItem(int pIndex, Medium pMedium)
        {
            pMedium.Document = mOwner;
            base.InsertItem(pIndex, pMedium);
        }
    }

    /// <summary>The batch a document tree belongs to; the tree is held in memory, so loading has nothing to read.</summary>
    public class Batch
    {
        public Batch(Document pRoot) { Root = pRoot; }
        public Document Root { get; private set; }
        public void LoadBatch() { }
    }

    public class Dsd
    {
        public Dsd() { GlobalMediumFormatCollection = new MediumFormatColl(); }
        public MediumFormatColl GlobalMediumFormatCollection { get; private set; }
    }

    public class Session
    {
        private readonly Dsd mDsd;
        public Session(Dsd pDsd) { mDsd = pDsd; }
        public Dsd GetDsd() { return mDsd; }
    }

    public class Process
    {
        public Process(Session pSession) { OwnSession = pSession; }
        public Session OwnSession { get; private set; }
    }

    public class ProcessStep
    {
        public byte[] ParameterSet { get; set; }
    }

    public class Document
    {
        public Document(string pName, Process pProcess)
        {
            Name = pName;
            Process = pProcess;
            SubDocuments = new List<Document>();
            Media = new MediumColl(this);
            Fields = new FieldColl();
            Tables = new FieldTableColl();
        }
        public string Name { get; set; }
        public DocumentType Type { get; set; }
        public Process Process { get; private set; }
        public Document Parent { get; private set; }
        public List<Document> SubDocuments { get; private set; }
        public MediumColl Media { get; private set; }

        /// <summary>The batch of the tree this document belongs to.</summary>
        public Batch Batch { get { return Parent != null ? Parent.Batch : new Batch(this); } }
        public FieldColl Fields { get; private set; }
        public FieldTableColl Tables { get; private set; }

        /// <summary>Adds a sub-document and makes this document its parent.</summary>
        public Document AddSubDocument(Document pDocument)
        {
            pDocument.Parent = this;
            SubDocuments.Add(pDocument);
            return pDocument;
        }
    }
}
