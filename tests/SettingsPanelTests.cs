/*
 * Checks the settings panel of the structured-export feature in both directions. It checks that
 * stored settings are shown in the panel's named controls, and that edits made in those controls
 * are written back to the ParameterSet and its serialized Environment.
 */
using System.Windows.Forms;
using Evreria.Act.FurtherProcessingStructuredExport;
using Xunit;

namespace Evreria.Tests
{
    public class SettingsPanelTests
    {
        /// <summary>
        /// Searches nested controls too. It throws IndexOutOfRangeException if no control has the
        /// name, so a renamed control fails the test right away.
        /// </summary>
        private static T Find<T>(Control pPanel, string pName) where T : Control
        {
            return (T)pPanel.Controls.Find(pName, true)[0];
        }

        /// <summary>
        /// The settings are first serialized through one feature, and only the Environment bytes
        /// are handed to the feature whose form is built. The panel is therefore filled from
        /// deserialized settings, not from the object created here.
        /// </summary>
        private static ClsFeature FeatureWithForm(string pExportPath, bool pDeleteExistingDir, bool pWorkOnEmptyPages)
        {
            ClsFeature stored = new ClsFeature { ParameterSet = new ClsPsoExport { ExportPath = pExportPath, DeleteExistingDir = pDeleteExistingDir, WorkOnEmptyPages = pWorkOnEmptyPages } };
            ClsFeature feature = new ClsFeature { Environment = stored.Environment };
            feature.InitializeForm();
            return feature;
        }

        [Fact]
        public void PanelShowsTheStoredParameterSet()
        {
            ClsFeature feature = FeatureWithForm("/data/out", false, true);
            Panel panel = feature.ParameterSetPanel;
            Assert.Equal("/data/out", Find<Control>(panel, "mUTxtExportPath").Text);
            Assert.False(Find<CheckBox>(panel, "chkDeleteDir").Checked);
            Assert.True(Find<CheckBox>(panel, "uchkWorkOnEmptyPages").Checked);
            Assert.Equal("Export path:", Find<Label>(panel, "mULbExportPath").Text);
            Assert.False(string.IsNullOrEmpty(Find<Label>(panel, "lblHeaderTitle").Text));
            feature.Dispose();
        }

        [Fact]
        public void UserChangesReachTheParameterSet()
        {
            ClsFeature feature = FeatureWithForm("/data/out", true, false);
            Panel panel = feature.ParameterSetPanel;

            // ParameterSetChanged is cleared before each edit, so the EnvironmentChanged check
            // that follows is tied to that one edit.
            feature.ParameterSetChanged = false;
            Find<Control>(panel, "mUTxtExportPath").Text = "/data/new";
            Assert.Equal("/data/new", feature.ParameterSet.ExportPath);
            Assert.True(feature.EnvironmentChanged);

            feature.ParameterSetChanged = false;
            // The feature was built with DeleteExistingDir true, so unchecking is a real change.
            Find<CheckBox>(panel, "chkDeleteDir").Checked = false;
            Assert.False(feature.ParameterSet.DeleteExistingDir);
            Assert.True(feature.EnvironmentChanged);

            feature.ParameterSetChanged = false;
            // WorkOnEmptyPages started out false, so checking it is a real change.
            Find<CheckBox>(panel, "uchkWorkOnEmptyPages").Checked = true;
            Assert.True(feature.ParameterSet.WorkOnEmptyPages);
            Assert.True(feature.EnvironmentChanged);

            // A fresh feature fed only the Environment bytes shows that all three edits were
            // serialized, not just kept in memory.
            ClsFeature reread = new ClsFeature { Environment = feature.Environment };
            Assert.Equal("/data/new", reread.ParameterSet.ExportPath);
            Assert.False(reread.ParameterSet.DeleteExistingDir);
            Assert.True(reread.ParameterSet.WorkOnEmptyPages);
            feature.Dispose();
        }
    }
}
