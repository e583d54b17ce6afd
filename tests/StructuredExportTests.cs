/*
 * Runs the structured-export feature against the sample documents in
 * examples/StructuredExportHost/sample. Settings are serialized through a feature's Environment
 * bytes, placed as ProcessStep.ParameterSet and read back by Initialize before any Execute.
 * Execute then writes each document as a folder of XML and page images under a fresh temporary
 * export directory. Further tests check the Environment round trip, the fallback to defaults, the
 * two flags, and the exact messages of Execute's failures.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Evreria.Act.FurtherProcessingStructuredExport;
using Evreria.Connector;
using Evreria.Exceptions;
using StructuredExportHost;
using Xunit;

namespace Evreria.Tests
{
    public class StructuredExportTests : IDisposable
    {
        /// <summary>
        /// The path is resolved from the test binary's folder four levels up, so it depends on the
        /// build output layout.
        /// </summary>
        private static readonly string SampleDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../examples/StructuredExportHost/sample");
        /// <summary>
        /// The GUID in "N" format is 32 hex digits without hyphens, which keeps parallel runs in
        /// separate directories.
        /// </summary>
        private readonly string mExportDir = Path.Combine(Path.GetTempPath(), "sxp-test-" + Guid.NewGuid().ToString("N"));

        public StructuredExportTests() { Directory.CreateDirectory(mExportDir); }

        public void Dispose() { Directory.Delete(mExportDir, true); }

        /// <summary>
        /// The settings are serialized by assigning the ParameterSet to a throwaway feature and
        /// reading back its Environment bytes.
        /// </summary>
        private static byte[] Settings(string pExportPath, bool pDeleteExistingDir, bool pWorkOnEmptyPages)
        {
            ClsFeature feature = new ClsFeature();
            feature.ParameterSet = new ClsPsoExport { ExportPath = pExportPath, DeleteExistingDir = pDeleteExistingDir, WorkOnEmptyPages = pWorkOnEmptyPages };
            return feature.Environment;
        }

        private ClsFeature Initialized(bool pDeleteExistingDir = true, bool pWorkOnEmptyPages = false)
        {
            ClsFeature feature = new ClsFeature();
            feature.ProcessStep = new ProcessStep { ParameterSet = Settings(mExportDir, pDeleteExistingDir, pWorkOnEmptyPages) };
            feature.Initialize();
            return feature;
        }

        private static void ExportSample(ClsFeature pFeature)
        {
            foreach (Document document in Program.ReadDocuments(Path.Combine(SampleDir, "documents.xml")))
            {
                // Execute takes the document by ref, and a foreach variable cannot be passed by
                // ref, so it is copied to a local first.
                Document current = document;
                Assert.True(pFeature.Execute(ref current));
            }
        }

        private static string ErrorOf(Action pAction)
        {
            // Assert.Throws demands exactly ClsException, not a derived type, and the result is
            // only its outer message.
            return Assert.Throws<ClsException>(pAction).Message;
        }

        [Fact]
        public void EnvironmentRoundTripsTheSettings()
        {
            ClsFeature reader = new ClsFeature();
            reader.Environment = Settings("/x/y", false, true);
            Assert.Equal("/x/y", reader.ParameterSet.ExportPath);
            Assert.False(reader.ParameterSet.DeleteExistingDir);
            Assert.True(reader.ParameterSet.WorkOnEmptyPages);
            // A feature loaded through Environment does not count as changed.
            Assert.False(reader.EnvironmentChanged);

            ClsFeature fresh = new ClsFeature();
            XElement defaults = XElement.Parse(Encoding.UTF8.GetString(fresh.Environment).TrimStart('\uFEFF'));
            Assert.Equal("", (string)defaults.Attribute("ExportPath"));
            Assert.Equal("true", (string)defaults.Attribute("DeleteExistingDir"));
            // A feature left on its defaults does report a change, unlike the one loaded above.
            Assert.True(fresh.EnvironmentChanged);
        }

        [Fact]
        public void InitializeReadsStoredSetAndFallsBackToDefaults()
        {
            ClsFeature stored = Initialized(false, true);
            Assert.True(stored.Initialized);
            Assert.Equal(mExportDir, stored.ParameterSet.ExportPath);
            Assert.True(stored.ParameterSet.WorkOnEmptyPages);
            Assert.False(stored.EnvironmentChanged);

            // Both an empty array and unterminated XML must fall back to the defaults: an empty
            // path, DeleteExistingDir true, and EnvironmentChanged set.
            foreach (byte[] bad in new[] { new byte[0], Encoding.UTF8.GetBytes("<not settings") })
            {
                ClsFeature feature = new ClsFeature { ProcessStep = new ProcessStep { ParameterSet = bad } };
                feature.Initialize();
                Assert.True(feature.Initialized);
                Assert.Equal("", feature.ParameterSet.ExportPath);
                Assert.True(feature.ParameterSet.DeleteExistingDir);
                Assert.True(feature.EnvironmentChanged);
            }

            // Initialize without a ProcessStep fails with a message naming the mProcessStep field.
            Assert.Contains("mProcessStep", ErrorOf(() => new ClsFeature().Initialize()));
        }

        [Fact]
        public void ExecuteExportsTheDocumentTree()
        {
            ExportSample(Initialized());

            string invoice = Path.Combine(mExportDir, "Invoice1");
            // Each document gets a folder named after it. Page files carry upper-case extensions,
            // and page2 must be byte-identical to the sample JPEG.
            Assert.Equal(new[] { "Invoice1.xml", "page1.TIFF", "page2.JPEG" }, Directory.GetFiles(invoice).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(File.ReadAllBytes(Path.Combine(SampleDir, "page2.jpg")), File.ReadAllBytes(Path.Combine(invoice, "page2.JPEG")));
            // A child document goes in a subfolder named after it, and its XML is named
            // parent_child.
            Assert.True(File.Exists(Path.Combine(invoice, "Delivery", "Invoice1_Delivery.xml")));
            Assert.True(File.Exists(Path.Combine(invoice, "Delivery", "delivery1.TIFF")));
            Assert.Equal(new[] { "Invoice1", "Invoice2" }, Directory.GetDirectories(mExportDir).Select(Path.GetFileName).OrderBy(n => n));

            XElement xml = XElement.Load(Path.Combine(invoice, "Invoice1.xml"));
            Assert.Equal("Invoice", (string)xml.Attribute("Type"));
            // The field definitions must keep the sample's order.
            Assert.Equal(new[] { "InvoiceNo", "Amount", "Address" }, xml.Element("FieldDefs").Elements("FieldDef").Select(e => (string)e.Attribute("Name")));
            Assert.Equal("R-1001", xml.Element("Fields").Elements("Field").Select(e => (string)e.Attribute("Value")).First());
            // Descendants is used because Street sits below the top-level Fields list, under
            // Address.
            Assert.Contains(xml.Descendants("Field"), e => (string)e.Attribute("Name") == "Street" && (string)e.Attribute("Value") == "Main Street 1");
            Assert.Equal(new[] { "Paper", "Toner" }, xml.Descendants("Cell").Where(c => (string)c.Attribute("Name") == "Article").Select(c => (string)c.Attribute("Value")));
            Assert.Equal(new[] { "Pos", "Article" }, xml.Descendants("CellDef").Select(c => (string)c.Attribute("Name")));
        }

        [Fact]
        public void DeleteExistingDirDecidesWhetherOldFilesStay()
        {
            string stale = Path.Combine(mExportDir, "Invoice1", "stale.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(stale));
            File.WriteAllText(stale, "old");
            // With DeleteExistingDir false, a file that does not belong to the export survives
            // next to the new output.
            ExportSample(Initialized(pDeleteExistingDir: false));
            Assert.True(File.Exists(stale));

            // With DeleteExistingDir true, the Invoice1 folder is cleared before it is rewritten,
            // yet the new XML is still written.
            ExportSample(Initialized(pDeleteExistingDir: true));
            Assert.False(File.Exists(stale));
            Assert.True(File.Exists(Path.Combine(mExportDir, "Invoice1", "Invoice1.xml")));
        }

        [Fact]
        public void WorkOnEmptyPagesDecidesWhetherEmptyPagesAreExported()
        {
            ExportSample(Initialized(pWorkOnEmptyPages: false));
            // With WorkOnEmptyPages false, page3 is not exported; the second run below exports it.
            Assert.False(File.Exists(Path.Combine(mExportDir, "Invoice1", "page3.TIFF")));
            ExportSample(Initialized(pWorkOnEmptyPages: true));
            Assert.True(File.Exists(Path.Combine(mExportDir, "Invoice1", "page3.TIFF")));
        }

        [Fact]
        public void ExecuteErrorsEndInThePluginsMessages()
        {
            // The second sample document is used for every failure case below and is changed in
            // place from step to step.
            Document document = Program.ReadDocuments(Path.Combine(SampleDir, "documents.xml"))[1];

            ClsFeature missing = new ClsFeature { ProcessStep = new ProcessStep { ParameterSet = Settings(Path.Combine(mExportDir, "missing"), true, false) } };
            missing.Initialize();
            // Initialize accepts a missing export directory, and the failure only surfaces in
            // Execute with this exact message.
            Assert.Equal("Directory not found at path \"" + Path.Combine(mExportDir, "missing") + "\".", ErrorOf(() => missing.Execute(ref document)));

            ClsFeature feature = Initialized();
            // A name made only of whitespace counts as empty.
            document.Name = " ";
            Assert.Equal("Document does not exist, nameproperty is an empty string.", ErrorOf(() => feature.Execute(ref document)));

            document.Name = "Typed";
            document.Fields.Add(new Field { Name = "Flag", Type = FieldDataType.boolean, Value = "true" });
            // The field-type message sits at the bottom of the exception chain, so the loop walks
            // InnerException to the last one.
            Exception inner = Assert.Throws<ClsException>(() => feature.Execute(ref document));
            while (inner.InnerException != null) inner = inner.InnerException;
            Assert.Equal("Field type \"boolean\" cannot be exported.", inner.Message);

            // A document whose session holds a newly constructed Dsd must fail on the JPEG medium
            // format with this message.
            Document noJpeg = new Document("NoJpeg", new Process(new Session(new Dsd())));
            Assert.Equal("Medium format \"JPEG\" is not defined in the DSD.", ErrorOf(() => feature.Execute(ref noJpeg)));
        }
    }
}
