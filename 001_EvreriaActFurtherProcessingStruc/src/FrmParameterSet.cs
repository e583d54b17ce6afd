/*
 * A settings form that edits the export parameters held by a ClsFeature: an export path, a flag to
 * delete an existing directory, and a flag to work on empty pages. The constructor checks the
 * feature, then copies the current parameter values into the controls while mInit is true, and
 * clears mInit at the end. After that, each control's change handler writes its new value into
 * mFeature.ParameterSet and sets ParameterSetChanged. MainPanel exposes pnMain, the panel that
 * holds all of the controls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Evreria.Act.FurtherProcessingStructuredExport
{
    public class FrmParameterSet : Form
    {
        #region Fields (15) 

        /// <summary>
        /// The feature whose ParameterSet this form reads and writes. It is assigned only after
        /// both null checks in the constructor have passed.
        /// </summary>
        private ClsFeature mFeature;
        /// <summary>
        /// True while the constructor loads values into the controls. The checkbox handlers test it
        /// so that programmatic assignments to Checked do not write back or set
        /// ParameterSetChanged.
        /// </summary>
        private bool mInit;

        private System.ComponentModel.IContainer components;
        private Panel pnMain;
        public Infragistics.Win.Misc.UltraPanel pnParameterSetExport;
        private Infragistics.Win.Misc.UltraPanel pnHeader;
        private Infragistics.Win.UltraWinEditors.UltraTextEditor mUTxtExportPath;
        private Infragistics.Win.Misc.UltraLabel mULbExportPath;
        private Infragistics.Win.Misc.UltraPanel pnLine;
        private Infragistics.Win.Misc.UltraLabel lblHeaderTitle;
        private Infragistics.Win.Misc.UltraLabel lblHeaderText;
        private Infragistics.Win.UltraWinEditors.UltraCheckEditor chkDeleteDir;
        private Infragistics.Win.Misc.UltraLabel lblDeleteDir;
        private Infragistics.Win.UltraWinEditors.UltraCheckEditor uchkWorkOnEmptyPages;
        private Infragistics.Win.Misc.UltraLabel ulblWorkOnEmptyPages;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Standard-Constructor
        /// </summary>
        ///   <param name="pFeature">Feature-Instanz</param>
        public FrmParameterSet(ClsFeature pFeature)
        {
            // Records the step currently running. It is passed into the wrapping ClsException so
            // that a failure reports which stage it happened in.
            string strExceptionMessage = "Start";

            try
            {
                // Set before InitializeComponent and before the checkbox assignments below. Any
                // CheckedChanged event raised during construction is then ignored by the guarded
                // handlers.
                mInit = true;

                InitializeComponent();

                #region Parameter check

                if (pFeature == null)
                {
                    // This explicit exception is caught below and rewrapped without the generic
                    // "UnhandledException" message.
                    throw new Exceptions.ClsExplicitException(ClsSxpGlobal.Rm.GetMessage("NullReference", "pFeature"), strExceptionMessage);
                }
                if (pFeature.ParameterSet == null)
                {
                    throw new Exceptions.ClsExplicitException(ClsSxpGlobal.Rm.GetMessage("NullReference", "pFeature.ParameterSet"), strExceptionMessage);
                }

                mFeature = pFeature;

                #endregion

                strExceptionMessage = "set ExportPath";

                // A null path is normalised to an empty string in both the text box and the
                // parameter set. Because the stored value was altered, the set is marked as
                // changed.
                if (mFeature.ParameterSet.ExportPath == null)
                {
                    mUTxtExportPath.Text = "";
                    mFeature.ParameterSet.ExportPath = "";
                    mFeature.ParameterSetChanged = true;
                }
                else
                {
                    mUTxtExportPath.Text = mFeature.ParameterSet.ExportPath;
                }

                strExceptionMessage = "set DeleteExistingDir";

                // The designer sets chkDeleteDir to checked, so loading false here raises
                // CheckedChanged. mInit keeps that event from counting as a user edit.
                chkDeleteDir.Checked = mFeature.ParameterSet.DeleteExistingDir;
                uchkWorkOnEmptyPages.Checked = mFeature.ParameterSet.WorkOnEmptyPages;

                // From this point on, user edits to the checkboxes are written through to the
                // parameter set.
                mInit = false;
            }
            catch (Exceptions.ClsExplicitException exc)
            {
                // Explicit exceptions are wrapped as they are. Any other exception gets the
                // generic "UnhandledException" message plus the step name in strExceptionMessage.
                // All of them are rethrown to the caller.
                throw new Exceptions.ClsException(exc);
            }
            catch (Exceptions.ClsException exc)
            {
                throw new Exceptions.ClsException(exc, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), strExceptionMessage);
            }
            catch (Exception exc)
            {
                throw new Exceptions.ClsException(exc, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), strExceptionMessage);
            }
        }

        #endregion Constructors 

        #region Properties (1) 

        /// <summary>
        /// Returns pnMain, which contains the header, the line and the export parameter panel.
        /// </summary>
        public Panel MainPanel
        {
            get { return pnMain; }
        }

        #endregion Properties 

        #region Methods (6) 

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mUTxtProjectPath_ValueChanged(object sender, EventArgs e)
        {
            // Handles ValueChanged of mUTxtExportPath. It does not check mInit, and it stores the
            // text exactly as typed, with no validation. Errors are shown in a message box instead
            // of being rethrown, because this runs from a UI event.
            string strExceptionMessage = "Start";

            try
            {
                // Every change to the text replaces ExportPath, including the change made when a
                // folder is picked with the editor button.
                mFeature.ParameterSet.ExportPath = mUTxtExportPath.Text;
                mFeature.ParameterSetChanged = true;
            }
            catch (Exceptions.ClsExplicitException exc)
            {
                Evreria.Exceptions.ClsException extmp = new Evreria.Exceptions.ClsException(exc);
                Messages.ClsMessageBox.Show(extmp, Evreria.Logging.ClsLogging.enEntryTyp.Exception);
            }
            catch (Exceptions.ClsException exc)
            {
                Evreria.Exceptions.ClsException extmp = new Evreria.Exceptions.ClsException(exc, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), strExceptionMessage);
                Messages.ClsMessageBox.Show(extmp, Evreria.Logging.ClsLogging.enEntryTyp.Exception);
            }
            catch (Exception exc)
            {
                Evreria.Exceptions.ClsException extmp = new Evreria.Exceptions.ClsException(exc, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), strExceptionMessage);
                Messages.ClsMessageBox.Show(extmp, Evreria.Logging.ClsLogging.enEntryTyp.Exception);
            }
        }

        /// <summary>
        /// Runs when the button on the right of the path editor is clicked.
        /// </summary>
        private void mUTxtExportPath_EditorButtonClick(object sender, Infragistics.Win.UltraWinEditors.EditorButtonEventArgs e)
        {
            string strExceptionMessage = "Start";
            try
            {
                using (FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog())
                {
                    // If the dialog is cancelled, the path and the parameter set stay unchanged.
                    DialogResult result = folderBrowserDialog1.ShowDialog();

                    if (result == DialogResult.OK)
                    {
                        // Setting Text raises ValueChanged, and that handler is what stores the
                        // chosen folder in ExportPath.
                        mUTxtExportPath.Text = folderBrowserDialog1.SelectedPath;
                    }
                }
            }
            catch (Exceptions.ClsExplicitException exc)
            {
                Evreria.Exceptions.ClsException extmp = new Evreria.Exceptions.ClsException(exc);
                Messages.ClsMessageBox.Show(extmp, Evreria.Logging.ClsLogging.enEntryTyp.Exception);
            }
            catch (Exceptions.ClsException exc)
            {
                Evreria.Exceptions.ClsException extmp = new Evreria.Exceptions.ClsException(exc, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), strExceptionMessage);
                Messages.ClsMessageBox.Show(extmp, Evreria.Logging.ClsLogging.enEntryTyp.Exception);
            }
            catch (Exception exc)
            {
                Evreria.Exceptions.ClsException extmp = new Evreria.Exceptions.ClsException(exc, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), strExceptionMessage);
                Messages.ClsMessageBox.Show(extmp, Evreria.Logging.ClsLogging.enEntryTyp.Exception);
            }
        }

        /// <summary>
        /// Copies the checkbox state into DeleteExistingDir only after construction has finished.
        /// This handler has no try/catch, so any exception it raises is not caught here.
        /// </summary>
        private void chkDeleteDir_CheckedChanged(object sender, EventArgs e)
        {
            if (!mInit)
            {
                mFeature.ParameterSet.DeleteExistingDir = chkDeleteDir.Checked;
                mFeature.ParameterSetChanged = true;
            }
        }

        /// <summary>
        /// Works the same way as the delete-directory handler for WorkOnEmptyPages. On failure it
        /// also logs the wrapped exception through mFeature.LogManager before showing it.
        /// </summary>
        private void uchkWorkOnEmptyPages_CheckedChanged(object sender, EventArgs e)
        {
            String strExceptionMessage = "Start";

            try
            {
                if (!mInit)
                {
                    mFeature.ParameterSet.WorkOnEmptyPages = uchkWorkOnEmptyPages.Checked;
                    mFeature.ParameterSetChanged = true;
                }
            }
            catch (Exceptions.ClsExplicitException exc)
            {
                Exceptions.ClsException extmp = new Exceptions.ClsException(exc);
                mFeature.LogManager.Log(extmp, Logging.ClsLogging.enEntryTyp.Exception, 0);
                Messages.ClsMessageBox.Show(extmp, Logging.ClsLogging.enEntryTyp.Exception);
            }
            catch (Exceptions.ClsException exc)
            {
                Exceptions.ClsException extmp = new Exceptions.ClsException(exc, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), strExceptionMessage);
                mFeature.LogManager.Log(extmp, Logging.ClsLogging.enEntryTyp.Exception, 0);
                Messages.ClsMessageBox.Show(extmp, Logging.ClsLogging.enEntryTyp.Exception);
            }
            catch (Exception exc)
            {
                Exceptions.ClsException extmp = new Exceptions.ClsException(exc, ClsSxpGlobal.Rm.GetMessage("UnhandledException"), strExceptionMessage);
                mFeature.LogManager.Log(extmp, Logging.ClsLogging.enEntryTyp.Exception, 0);
                Messages.ClsMessageBox.Show(extmp, Logging.ClsLogging.enEntryTyp.Exception);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose call, not during finalisation.
            // The base Form then disposes its child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmParameterSet));
            Infragistics.Win.UltraWinEditors.EditorButton editorButton1 = new Infragistics.Win.UltraWinEditors.EditorButton();
            Infragistics.Win.Appearance appearance1 = new Infragistics.Win.Appearance();
            this.pnMain = new System.Windows.Forms.Panel();
            this.pnParameterSetExport = new Infragistics.Win.Misc.UltraPanel();
            this.uchkWorkOnEmptyPages = new Infragistics.Win.UltraWinEditors.UltraCheckEditor();
            this.mULbExportPath = new Infragistics.Win.Misc.UltraLabel();
            this.lblDeleteDir = new Infragistics.Win.Misc.UltraLabel();
            this.ulblWorkOnEmptyPages = new Infragistics.Win.Misc.UltraLabel();
            this.mUTxtExportPath = new Infragistics.Win.UltraWinEditors.UltraTextEditor();
            this.chkDeleteDir = new Infragistics.Win.UltraWinEditors.UltraCheckEditor();
            this.pnLine = new Infragistics.Win.Misc.UltraPanel();
            this.pnHeader = new Infragistics.Win.Misc.UltraPanel();
            this.lblHeaderText = new Infragistics.Win.Misc.UltraLabel();
            this.lblHeaderTitle = new Infragistics.Win.Misc.UltraLabel();
            this.pnMain.SuspendLayout();
            this.pnParameterSetExport.ClientArea.SuspendLayout();
            this.pnParameterSetExport.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.uchkWorkOnEmptyPages)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mUTxtExportPath)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkDeleteDir)).BeginInit();
            this.pnLine.SuspendLayout();
            this.pnHeader.ClientArea.SuspendLayout();
            this.pnHeader.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnMain
            // 
            resources.ApplyResources(this.pnMain, "pnMain");
            this.pnMain.Controls.Add(this.pnParameterSetExport);
            this.pnMain.Controls.Add(this.pnLine);
            this.pnMain.Controls.Add(this.pnHeader);
            this.pnMain.Name = "pnMain";
            // 
            // pnParameterSetExport
            // 
            resources.ApplyResources(this.pnParameterSetExport, "pnParameterSetExport");
            this.pnParameterSetExport.BackColorInternal = System.Drawing.Color.FromArgb(((int)(((byte)(197)))), ((int)(((byte)(203)))), ((int)(((byte)(219)))));
            // 
            // pnParameterSetExport.ClientArea
            // 
            resources.ApplyResources(this.pnParameterSetExport.ClientArea, "pnParameterSetExport.ClientArea");
            this.pnParameterSetExport.ClientArea.Controls.Add(this.uchkWorkOnEmptyPages);
            this.pnParameterSetExport.ClientArea.Controls.Add(this.mULbExportPath);
            this.pnParameterSetExport.ClientArea.Controls.Add(this.lblDeleteDir);
            this.pnParameterSetExport.ClientArea.Controls.Add(this.ulblWorkOnEmptyPages);
            this.pnParameterSetExport.ClientArea.Controls.Add(this.mUTxtExportPath);
            this.pnParameterSetExport.ClientArea.Controls.Add(this.chkDeleteDir);
            this.pnParameterSetExport.Name = "pnParameterSetExport";
            this.pnParameterSetExport.StyleSetName = "Dialog.Main";
            // 
            // uchkWorkOnEmptyPages
            // 
            resources.ApplyResources(this.uchkWorkOnEmptyPages, "uchkWorkOnEmptyPages");
            this.uchkWorkOnEmptyPages.Name = "uchkWorkOnEmptyPages";
            this.uchkWorkOnEmptyPages.CheckedChanged += new System.EventHandler(this.uchkWorkOnEmptyPages_CheckedChanged);
            // 
            // mULbExportPath
            // 
            resources.ApplyResources(this.mULbExportPath, "mULbExportPath");
            this.mULbExportPath.Name = "mULbExportPath";
            // 
            // lblDeleteDir
            // 
            resources.ApplyResources(this.lblDeleteDir, "lblDeleteDir");
            this.lblDeleteDir.Name = "lblDeleteDir";
            // 
            // ulblWorkOnEmptyPages
            // 
            resources.ApplyResources(this.ulblWorkOnEmptyPages, "ulblWorkOnEmptyPages");
            this.ulblWorkOnEmptyPages.Name = "ulblWorkOnEmptyPages";
            // 
            // mUTxtExportPath
            // 
            resources.ApplyResources(this.mUTxtExportPath, "mUTxtExportPath");
            resources.ApplyResources(editorButton1, "editorButton1");
            appearance1.Image = resources.GetObject("appearance1.Image");
            resources.ApplyResources(appearance1, "appearance1");
            resources.ApplyResources(appearance1.FontData, "appearance1.FontData");
            appearance1.ForceApplyResources = "FontData|";
            editorButton1.Appearance = appearance1;
            this.mUTxtExportPath.ButtonsRight.Add(editorButton1);
            this.mUTxtExportPath.Name = "mUTxtExportPath";
            this.mUTxtExportPath.ValueChanged += new System.EventHandler(this.mUTxtProjectPath_ValueChanged);
            this.mUTxtExportPath.EditorButtonClick += new Infragistics.Win.UltraWinEditors.EditorButtonEventHandler(this.mUTxtExportPath_EditorButtonClick);
            // 
            // chkDeleteDir
            // 
            resources.ApplyResources(this.chkDeleteDir, "chkDeleteDir");
            this.chkDeleteDir.Checked = true;
            this.chkDeleteDir.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkDeleteDir.Name = "chkDeleteDir";
            this.chkDeleteDir.CheckedChanged += new System.EventHandler(this.chkDeleteDir_CheckedChanged);
            // 
            // pnLine
            // 
            resources.ApplyResources(this.pnLine, "pnLine");
            this.pnLine.BorderStyle = Infragistics.Win.UIElementBorderStyle.None;
            // 
            // pnLine.ClientArea
            // 
            resources.ApplyResources(this.pnLine.ClientArea, "pnLine.ClientArea");
            this.pnLine.Name = "pnLine";
            this.pnLine.StyleSetName = "Dialog.Top.Line";
            // 
            // pnHeader
            // 
            resources.ApplyResources(this.pnHeader, "pnHeader");
            this.pnHeader.BackColorInternal = System.Drawing.SystemColors.ControlLightLight;
            // 
            // pnHeader.ClientArea
            // 
            resources.ApplyResources(this.pnHeader.ClientArea, "pnHeader.ClientArea");
            this.pnHeader.ClientArea.Controls.Add(this.lblHeaderText);
            this.pnHeader.ClientArea.Controls.Add(this.lblHeaderTitle);
            this.pnHeader.Name = "pnHeader";
            this.pnHeader.StyleSetName = "Dialog.Top";
            // 
            // lblHeaderText
            // 
            resources.ApplyResources(this.lblHeaderText, "lblHeaderText");
            this.lblHeaderText.Name = "lblHeaderText";
            this.lblHeaderText.StyleSetName = "Dialog.Top.Description";
            // 
            // lblHeaderTitle
            // 
            resources.ApplyResources(this.lblHeaderTitle, "lblHeaderTitle");
            this.lblHeaderTitle.Name = "lblHeaderTitle";
            this.lblHeaderTitle.StyleSetName = "Dialog.Top.Header";
            this.lblHeaderTitle.TextRenderingMode = Infragistics.Win.TextRenderingMode.GDIPlus;
            // 
            // FrmParameterSet
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnMain);
            this.Name = "FrmParameterSet";
            this.pnMain.ResumeLayout(false);
            this.pnParameterSetExport.ClientArea.ResumeLayout(false);
            this.pnParameterSetExport.ClientArea.PerformLayout();
            this.pnParameterSetExport.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.uchkWorkOnEmptyPages)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mUTxtExportPath)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkDeleteDir)).EndInit();
            this.pnLine.ResumeLayout(false);
            this.pnHeader.ClientArea.ResumeLayout(false);
            this.pnHeader.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion Methods 
    }
}
