using System;
using System.Xml.Serialization;

namespace Evreria.Act.FurtherProcessingStructuredExport
{
    /// <summary>
    /// This class holds the configuration settings of the export process.
    /// </summary>
    /// <history>
    /// 1.02  26-Apr-2011  [380845444]
    /// 3.0.0.0  29-May-2015 - changed namespaces for compliance with the latest Evreria release.
    /// </history>
    [Serializable, XmlRoot("FurtherProcessingConfiguration")]
    public class ClsPsoExport
    {
        /// <summary>
        /// The three settings are written as XML attributes of the FurtherProcessingConfiguration
        /// root, so renaming a property changes the attribute name and older stored configurations
        /// no longer fill it.
        /// </summary>
        private string mExportPath;
        private bool mDeleteExistingDir;
        private bool mWorkOnEmptyPages;

        /// <summary>
        /// Create a new instance of ClsPsoExport
        /// </summary>
        public ClsPsoExport()
        {
            // The path starts empty rather than null, so a new configuration serializes an
            // ExportPath attribute, and readers of the property never see null until a null is
            // assigned.
            mExportPath = "";
            // Only the folder deletion defaults to true; WorkOnEmptyPages keeps the bool default
            // of false, so a configuration without that attribute skips pages that have no
            // document.
            mDeleteExistingDir = true;
        }  //constructor ClsPsoExport


        /// <summary>
        /// Export path
        /// </summary>
        [XmlAttribute]
        public string ExportPath
        {
            get
            {
                return mExportPath;
            }
            set
            {
                mExportPath = value;
            }
        }  //property ExportPath


        /// <summary>
        /// Delete existing export directory if it already exists
        /// </summary>
        [XmlAttribute]
        public bool DeleteExistingDir
        {
            get
            {
                return mDeleteExistingDir;
            }
            set
            {
                mDeleteExistingDir = value;
            }
        }  //Property DeleteExistingDir


        /// <summary>
        /// Work on pages without an assigend document
        /// </summary>
        [XmlAttribute]
        public bool WorkOnEmptyPages
        {
            get
            {
                return mWorkOnEmptyPages;
            }
            set
            {
                mWorkOnEmptyPages = value;
            }
        }  //property WorkOnEmptyPages

    }  //class clsPsoExport


    #region XML export classes

    /// <summary>
    /// A cell in a row in a table as used by the XML export.
    /// </summary>
    [Serializable, XmlRoot("Cell")]
    public class ClsXmlExportCell
    {
        /// <summary>
        /// The cells name.
        /// </summary>
        [XmlAttribute("Name")]
        public string CellName { get { return mName; } set { mName = value; } }

        /// <summary>
        /// The cells value.
        /// </summary>
        [XmlAttribute("Value")]
        public string CellValue { get { return mValue; } set { mValue = value; } }

        private string mName;
        private string mValue;

        /// <summary>
        /// Create a new instance of ClsXmlExportCell
        /// </summary>
        public ClsXmlExportCell()
        {
            // Name and value start empty because the serializer omits null attributes; with empty
            // strings every cell always writes both attributes.
            mName = "";
            mValue = "";
        }  //constructor ClsXmlExportCell
    }  //class ClsXmlExportCell


    /// <summary>
    /// A definition of a cell object in a table row.
    /// </summary>
    [Serializable, XmlRoot("CellDef")]
    public class ClsXmlExportCellDef
    {
        /// <summary>
        /// Name of the cell.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get { return mName; } set { mName = value; } }

        private string mName;

        /// <summary>
        /// Create a new instance of ClsXmlExportCellDef
        /// </summary>
        public ClsXmlExportCellDef()
        {
            // Starting empty keeps the Name attribute present in the output even when no name is
            // assigned.
            mName = "";
        }  //constructor ClsXmlExportCellDef
    }  //class ClsXmlExportCellDef


    /// <summary>
    /// A document contained in an exported sequence.
    /// </summary>
    [Serializable, XmlRoot("Document")]
    public class ClsXmlExportDocument
    {
        /// <summary>
        /// The document name
        /// </summary>
        [XmlAttribute("Name")]
        public string DocumentName { get { return mDocumentName; } set { mDocumentName = value; } }

        /// <summary>
        /// Document type
        /// </summary>
        [XmlAttribute("Type")]
        public string DocumentType { get { return mDocumentType; } set { mDocumentType = value; } }

        /// <summary>
        /// The processed fields.
        /// </summary>
        [XmlArrayItem(ElementName = "Field")]
        public System.Collections.Generic.List<ClsXmlExportField> Fields { get { return mFields; } set { mFields = value; } }

        /// <summary>
        /// The processed field definitions.
        /// </summary>
        [XmlArrayItem(ElementName = "FieldDef")]
        public System.Collections.Generic.List<ClsXmlExportFieldDef> FieldDefs { get { return mFieldDefs; } set { mFieldDefs = value; } }

        /// <summary>
        /// The processed tables
        /// </summary>
        [XmlArrayItem(ElementName = "Table")]
        public System.Collections.Generic.List<ClsXmlExportTable> Tables { get { return mTables; } set { mTables = value; } }

        /// <summary>
        /// The processed table definitions.
        /// </summary>
        [XmlArrayItem(ElementName = "TableDef")]
        public System.Collections.Generic.List<ClsXmlExportTableDef> TableDefs { get { return mTableDefs; } set { mTableDefs = value; } }

        private string mDocumentName;
        private string mDocumentType;
        private System.Collections.Generic.List<ClsXmlExportField> mFields;
        private System.Collections.Generic.List<ClsXmlExportFieldDef> mFieldDefs;
        private System.Collections.Generic.List<ClsXmlExportTable> mTables;
        private System.Collections.Generic.List<ClsXmlExportTableDef> mTableDefs;


        /// <summary>
        /// Create a new instance of ClsXmlExportDocument.
        /// </summary>
        public ClsXmlExportDocument()
        {
            // Every list is created here, so a new document always serializes its four
            // collections, even when they hold no items, and callers can add items without
            // checking for null.
            mDocumentName = "";
            mDocumentType = "";
            // The serializer reuses these lists when reading, so whatever the constructor puts in
            // them stays in front of the items read from XML.
            mFields = new System.Collections.Generic.List<ClsXmlExportField>();
            mFieldDefs = new System.Collections.Generic.List<ClsXmlExportFieldDef>();
            mTables = new System.Collections.Generic.List<ClsXmlExportTable>();
            mTableDefs = new System.Collections.Generic.List<ClsXmlExportTableDef>();
        }  //constructor ClsXmlExportDocument
    }  //class ClsXmlExportDocument


    /// <summary>
    /// A single field.
    /// </summary>
    [Serializable, XmlRoot("Field")]
    public class ClsXmlExportField
    {
        /// <summary>
        /// The fields name.
        /// </summary>
        [XmlAttribute("Name")]
        public string FieldName { get { return mName; } set { mName = value; } }

        /// <summary>
        /// The fields value.
        /// </summary>
        [XmlAttribute("Value")]
        public string FieldValue { get { return mValue; } set { mValue = value; } }

        /// <summary>
        /// The fields subfields, if the field is a table.
        /// </summary>
        [XmlArrayItem(ElementName = "Field")]
        public System.Collections.Generic.List<ClsXmlExportField> SubFields { get { return mSubFields; } set { mSubFields = value; } }

        private string mName;
        private string mValue;
        private System.Collections.Generic.List<ClsXmlExportField> mSubFields;


        /// <summary>
        /// Create a new instance of ClsXmlExportField.
        /// </summary>
        public ClsXmlExportField()
        {
            // Name and value start empty so that both attributes are always written.
            mName = "";
            mValue = "";
            // A field that is not a table keeps an empty sub-field list, and that list is still
            // written as an empty element.
            mSubFields = new System.Collections.Generic.List<ClsXmlExportField>();
        }  //constructor ClsXmlExportField
    }  //class ClsXmlExportField


    /// <summary>
    /// A field in a document or a field in a table.
    /// </summary>
    [Serializable, XmlRoot("FieldDef")]
    public class ClsXmlExportFieldDef
    {
        /// <summary>
        /// The field name.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get { return mName; } set { mName = value; } }

        /// <summary>
        /// The datatype if the field
        /// </summary>
        [XmlAttribute("Type")]
        public string Type { get { return mType; } set { mType = value; } }

        /// <summary>
        /// The default value of the field (not used).
        /// </summary>
        [XmlAttribute("Default")]
        public string Default { get { return mDefault; } set { mDefault = value; } }

        /// <summary>
        /// The fields in the table (only if this field is a table field).
        /// </summary>
        [XmlArrayItem(ElementName = "SubFieldDef")]
        public System.Collections.Generic.List<ClsXmlExportFieldDef> SubFieldDefs { get { return mSubFieldDefs; } set { mSubFieldDefs = value; } }

        private string mName;
        private string mType;
        private string mDefault;
        private System.Collections.Generic.List<ClsXmlExportFieldDef> mSubFieldDefs;


        /// <summary>
        /// Create a new instance of ClsXmlExportFieldDef.
        /// </summary>
        public ClsXmlExportFieldDef()
        {
            // Default starts empty and is written out like the other attributes, so every
            // definition carries a Default attribute.
            mName = "";
            mType = "";
            mDefault = "";
            // Sub-definitions nest through this list, so a table field's columns appear as
            // SubFieldDef elements inside their parent FieldDef.
            mSubFieldDefs = new System.Collections.Generic.List<ClsXmlExportFieldDef>();
        }  //constructor ClsXmlExportFieldDef
    }  //class ClsXmlExportFieldDef


    /// <summary>
    /// A row in a table.
    /// </summary>
    [Serializable, XmlRoot("Row")]
    public class ClsXmlExportRow
    {
        /// <summary>
        /// The cells in a row.
        /// </summary>
        [XmlArrayItem(ElementName = "Cell")]
        public System.Collections.Generic.List<ClsXmlExportCell> Cells { get { return mCells; } set { mCells = value; } }

        private System.Collections.Generic.List<ClsXmlExportCell> mCells;


        /// <summary>
        /// Create a new instance of ClsXmlExportRow.
        /// </summary>
        public ClsXmlExportRow()
        {
            // The cell list is created here so that cells can be added straight after
            // construction.
            mCells = new System.Collections.Generic.List<ClsXmlExportCell>();
        }  //constructor ClsXmlExportRow
    }  //class ClsXmlExportRow


    /// <summary>
    /// A definition of a row object in a table.
    /// </summary>
    [Serializable, XmlRoot("RowDef")]
    internal class ClsXmlExportRowDef
    {
        /// <summary>
        /// All cell definitions of the row.
        /// </summary>
        [XmlArrayItem(ElementName = "CellDefs")]
        public System.Collections.Generic.List<ClsXmlExportCellDef> CellDefs { get { return mCellDefs; } set { mCellDefs = value; } }

        /// <summary>
        /// Each item in this list is written as an element named "CellDefs", unlike
        /// ClsXmlExportTableDef, whose items are written as "CellDef".
        /// </summary>
        private System.Collections.Generic.List<ClsXmlExportCellDef> mCellDefs;


        /// <summary>
        /// Create a new instance of ClsXmlExportRowDef
        /// </summary>
        public ClsXmlExportRowDef()
        {
            // The list starts empty so that an instance can be filled or serialized without a null
            // check.
            mCellDefs = new System.Collections.Generic.List<ClsXmlExportCellDef>();
        }  //constructor ClsXmlExportRowDef
    }  //class ClsXmlExportRowDef


    /// <summary>
    /// A table that is defined by a document type definition, not found elsewhere in the document.
    /// </summary>
    [Serializable, XmlRoot("Table")]
    public class ClsXmlExportTable
    {
        /// <summary>
        /// The table name.
        /// </summary>
        [XmlAttribute("Name")]
        public string TableName { get { return mName; } set { mName = value; } }

        /// <summary>
        /// The tables rows.
        /// </summary>
        [XmlArrayItem(ElementName = "Row")]
        public System.Collections.Generic.List<ClsXmlExportRow> Rows { get { return mRows; } set { mRows = value; } }

        private string mName;
        private System.Collections.Generic.List<ClsXmlExportRow> mRows;


        /// <summary>
        /// Create a new instance of ClsXmlExportTable.
        /// </summary>
        public ClsXmlExportTable()
        {
            // The name starts empty so the Name attribute is always present; the row list starts
            // empty so rows can be added directly.
            mName = "";
            mRows = new System.Collections.Generic.List<ClsXmlExportRow>();
        }  //constructor ClsXmlExportTable
    }  //class ClsXmlExportTable


    /// <summary>
    /// A defintion of a table object for a document type.
    /// </summary>
    [Serializable, XmlRoot("TableDef")]
    public class ClsXmlExportTableDef
    {
        /// <summary>
        /// The tables name.
        /// </summary>
        [XmlAttribute("Name")]
        public string TableDefName { get { return mName; } set { mName = value; } }

        /// <summary>
        /// The tables cell definitions.
        /// </summary>
        [XmlArrayItem(ElementName = "CellDef")]
        public System.Collections.Generic.List<ClsXmlExportCellDef> CellDefs { get { return mCellDefs; } set { mCellDefs = value; } }

        private string mName;
        private System.Collections.Generic.List<ClsXmlExportCellDef> mCellDefs;


        /// <summary>
        /// Create a new instance of ClsXmlExportTableDef.
        /// </summary>
        public ClsXmlExportTableDef()
        {
            // The name starts empty so the Name attribute is always present; the cell definition
            // list starts empty so definitions can be added directly.
            mName = "";
            mCellDefs = new System.Collections.Generic.List<ClsXmlExportCellDef>();
        }  //constructor ClsXmlExportTableDef
    }  //class ClsXmlExportTableDef

    #endregion

}  //namespace Evreria.Act.FurtherProcessingStructuredExport
