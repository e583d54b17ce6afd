// Stand-in for Infragistics WinForms (Infragistics.Win, .Misc, .UltraWinEditors): each control
// derives from the WinForms control it stands for, with the members the settings panel uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win
{
    public enum UIElementBorderStyle { Default, None, Solid, Inset, Raised }

    public enum TextRenderingMode { Default, GDI, GDIPlus }

    /// <summary>The font part of an appearance.</summary>
    public class FontData
    {
        public string Name { get; set; }
        public float SizeInPoints { get; set; }
        public DefaultableBoolean Bold { get; set; }
    }

    public enum DefaultableBoolean { Default, True, False }

    /// <summary>How an element looks: its image and font.</summary>
    public class Appearance
    {
        public Appearance() { FontData = new FontData(); }
        public object Image { get; set; }
        public FontData FontData { get; private set; }
        public string ForceApplyResources { get; set; }
    }
}

namespace Infragistics.Win.Misc
{
    /// <summary>A panel whose child controls sit in its ClientArea.</summary>
    public class UltraPanel : Panel
    {
        public UltraPanel()
        {
            ClientArea = new Panel { Dock = DockStyle.Fill };
            Controls.Add(ClientArea);
        }

        public Panel ClientArea { get; private set; }
        public string StyleSetName { get; set; }
        public Color BackColorInternal { get { return BackColor; } set { BackColor = value; } }

        public new UIElementBorderStyle BorderStyle
        {
            // Only None and Solid come back from this getter. Default, Inset and Raised are all
            // set as FixedSingle and then read back as Solid.
            get { return base.BorderStyle == System.Windows.Forms.BorderStyle.None ? UIElementBorderStyle.None : UIElementBorderStyle.Solid; }
            set { base.BorderStyle = value == UIElementBorderStyle.None ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
        }
    }

    public class UltraLabel : Label
    {
        public string StyleSetName { get; set; }
        public TextRenderingMode TextRenderingMode { get; set; }
    }
}

namespace Infragistics.Win.UltraWinEditors
{
    /// <summary>A button shown at the edge of an editor.</summary>
    public class EditorButton
    {
        public string Key { get; set; }
        public string Text { get; set; }
        public Appearance Appearance { get; set; }
        public int Width { get; set; }
    }

    public class EditorButtonEventArgs : EventArgs
    {
        public EditorButtonEventArgs(EditorButton pButton) { Button = pButton; }
        public EditorButton Button { get; private set; }
    }

    public delegate void EditorButtonEventHandler(object sender, EditorButtonEventArgs e);

    /// <summary>A text box with buttons on its right edge.</summary>
    public class UltraTextEditor : UserControl, ISupportInitialize
    {
        private readonly TextBox mTextBox = new TextBox { Dock = DockStyle.Fill };

        public UltraTextEditor()
        {
            Controls.Add(mTextBox);
            mTextBox.TextChanged += delegate { if (ValueChanged != null) ValueChanged(this, EventArgs.Empty); };
        }

        public event EventHandler ValueChanged;
        public event EditorButtonEventHandler EditorButtonClick;

        public List<EditorButton> ButtonsRight { get; } = new List<EditorButton>();

        public override string Text { get { return mTextBox.Text; } set { mTextBox.Text = value; } }

        public void BeginInit() { }

        /// <summary>Shows one WinForms button per editor button, right of the text.</summary>
        public void EndInit()
        {
            // In this stub the WinForms buttons are made only here, so an editor button added to
            // ButtonsRight after EndInit is never shown. A button with no text shows "..." and one
            // without a positive Width is 30 pixels wide.
            foreach (EditorButton button in ButtonsRight)
            {
                EditorButton current = button;
                Button control = new Button
                {
                    Text = string.IsNullOrEmpty(button.Text) ? "..." : button.Text,
                    Image = button.Appearance != null ? button.Appearance.Image as Image : null,
                    Dock = DockStyle.Right,
                    Width = button.Width > 0 ? button.Width : 30,
                };
                control.Click += delegate { if (EditorButtonClick != null) EditorButtonClick(this, new EditorButtonEventArgs(current)); };
                Controls.Add(control);
            }
        }
    }

    public class UltraCheckEditor : CheckBox, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }
}
