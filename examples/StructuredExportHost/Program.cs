// Host example for the structured-export plug-in: does the workflow host's part and no more.
//   export <settings.xml> <documents.xml>   runs the export of every document in the file
//   configure <settings.xml>                shows the plug-in's settings panel and saves it
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Evreria.Act.FurtherProcessingStructuredExport;
using Evreria.Connector;

namespace StructuredExportHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "export")
                return Export(args[1], args[2]);
            if (args.Length == 2 && args[0] == "configure")
                return Configure(args[1]);
            Console.Error.WriteLine("usage: StructuredExportHost export <settings.xml> <documents.xml>");
            Console.Error.WriteLine("       StructuredExportHost configure <settings.xml>");
            return 2;
        }

        /// <summary>Hands the saved settings to the plug-in and runs it on each document of the file.</summary>
        public static int Export(string pSettingsFile, string pDocumentsFile)
        {
            ClsFeature feature = new ClsFeature();
            try
            {
                feature.ProcessStep = new ProcessStep { ParameterSet = File.Exists(pSettingsFile) ? File.ReadAllBytes(pSettingsFile) : null };
                feature.Initialize();
                foreach (Document document in ReadDocuments(pDocumentsFile))
                {
                    Document current = document;
                    feature.Execute(ref current);
                    Console.WriteLine("Exported \"{0}\" to {1}", current.Name, Path.Combine(feature.ParameterSet.ExportPath, current.Name));
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Export failed: " + ex.Message);
                return 1;
            }
            finally
            {
                feature.Dispose();
            }
        }

        /// <summary>Shows the settings panel; a changed parameter set is written back to the file.</summary>
        public static int Configure(string pSettingsFile)
        {
            ClsFeature feature = new ClsFeature();
            if (File.Exists(pSettingsFile))
                feature.Environment = File.ReadAllBytes(pSettingsFile);
            byte[] environment = feature.Environment;
            feature.InitializeForm();
            using (Form window = new Form { Text = feature.DisplayName, ClientSize = feature.ParameterSetPanel.Size })
            {
                feature.ParameterSetPanel.Dock = DockStyle.Fill;
                window.Controls.Add(feature.ParameterSetPanel);
                Application.Run(window);
            }
            if (feature.EnvironmentChanged)
            {
                File.WriteAllBytes(pSettingsFile, feature.Environment);
                Console.WriteLine("Settings saved to " + pSettingsFile);
            }
            feature.Dispose();
            return 0;
        }

        /// <summary>
        /// Reads the documents of a run: &lt;Documents&gt; holds &lt;DocumentType&gt; (FieldDef with
        /// Name, Type, Default and nested FieldDef; TableDef with CellDef) and &lt;Document&gt; (Name,
        /// Type; Field with Name, Type, Value and nested Field; Table with Row and Cell; Medium with
        /// Name, Format, File, Empty; nested Document). Media files are relative to the file.
        /// </summary>
        public static List<Document> ReadDocuments(string pDocumentsFile)
        {
            XElement root = XDocument.Load(pDocumentsFile).Root;
            string baseDir = Path.GetDirectoryName(Path.GetFullPath(pDocumentsFile));
            Dsd dsd = new Dsd();
            foreach (string name in new[] { "TIFF", "JPEG" }.Concat(root.Descendants("Medium").Select(m => (string)m.Attribute("Format"))).Distinct(StringComparer.OrdinalIgnoreCase))
                dsd.GlobalMediumFormatCollection.Add(new MediumFormat(name));
            Process process = new Process(new Session(dsd));
            Dictionary<string, DocumentType> types = root.Elements("DocumentType").Select(ReadType).ToDictionary(t => t.Name);
            return root.Elements("Document").Select(e => ReadDocument(e, process, types, dsd, baseDir)).ToList();
        }

        private static DocumentType ReadType(XElement pElement)
        {
            DocumentType type = new DocumentType { Name = (string)pElement.Attribute("Name") };
            type.FieldDefinitions.AddRange(pElement.Elements("FieldDef").Select(ReadFieldDef));
            foreach (XElement tableDef in pElement.Elements("TableDef"))
            {
                TableDef def = new TableDef { Name = (string)tableDef.Attribute("Name") };
                def.CellDefs.AddRange(tableDef.Elements("CellDef").Select(c => new CellDef { Name = (string)c.Attribute("Name") }));
                type.TableDefinitions.Add(def);
            }
            return type;
        }

        private static FieldDefinition ReadFieldDef(XElement pElement)
        {
            FieldDefinition def = new FieldDefinition { Name = (string)pElement.Attribute("Name"), Type = ReadFieldType(pElement) };
            def.SubFieldDefinitions.AddRange(pElement.Elements("FieldDef").Select(ReadFieldDef));
            string value = (string)pElement.Attribute("Default");
            def.HasDefault = value != null;
            if (def.HasDefault)
            {
                def.VarcharValue = value;
                if (def.Type == FieldDataType.integer) def.IntValue = int.Parse(value, CultureInfo.InvariantCulture);
                if (def.Type == FieldDataType.floatingpoint) def.FloatValue = double.Parse(value, CultureInfo.InvariantCulture);
                if (def.Type == FieldDataType.datetime) def.DatetimeValue = DateTime.Parse(value, CultureInfo.InvariantCulture);
            }
            return def;
        }

        private static FieldDataType ReadFieldType(XElement pElement)
        {
            return (FieldDataType)Enum.Parse(typeof(FieldDataType), (string)pElement.Attribute("Type") ?? "varchar", true);
        }

        private static Field ReadField(XElement pElement)
        {
            Field field = new Field { Name = (string)pElement.Attribute("Name"), Type = ReadFieldType(pElement), Value = (string)pElement.Attribute("Value") ?? "" };
            field.SubFields.AddRange(pElement.Elements("Field").Select(ReadField));
            return field;
        }

        private static Document ReadDocument(XElement pElement, Process pProcess, Dictionary<string, DocumentType> pTypes, Dsd pDsd, string pBaseDir)
        {
            Document document = new Document((string)pElement.Attribute("Name"), pProcess);
            DocumentType type;
            if (pTypes.TryGetValue((string)pElement.Attribute("Type") ?? "", out type))
                document.Type = type;
            document.Fields.AddRange(pElement.Elements("Field").Select(ReadField));
            foreach (XElement table in pElement.Elements("Table"))
            {
                FieldTable fieldTable = new FieldTable { Name = (string)table.Attribute("Name") };
                foreach (XElement row in table.Elements("Row"))
                {
                    TableRow tableRow = new TableRow();
                    tableRow.Cells.AddRange(row.Elements("Cell").Select(c => new TableCell { Name = (string)c.Attribute("Name"), Value = (string)c.Attribute("Value") }));
                    fieldTable.Rows.Add(tableRow);
                }
                document.Tables.Add(fieldTable);
            }
            foreach (XElement medium in pElement.Elements("Medium"))
                document.Media.Add(new Medium((string)medium.Attribute("Name"), pDsd.GlobalMediumFormatCollection.GetByName((string)medium.Attribute("Format")),
                    Path.Combine(pBaseDir, (string)medium.Attribute("File"))) { Empty = (bool?)medium.Attribute("Empty") ?? false });
            foreach (XElement sub in pElement.Elements("Document"))
                document.AddSubDocument(ReadDocument(sub, pProcess, pTypes, pDsd, pBaseDir));
            return document;
        }
    }
}
