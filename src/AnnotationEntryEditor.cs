/*
 * Shows a borderless, topmost, auto-sizing form that turns a list of editor elements into labels,
 * numeric spinners and combo boxes in one left-to-right flow panel, and passes user edits out
 * through ValueChanged. The constructor builds the panel and its controls before applying the
 * font, because SetFont and SetColorScheme walk the panel's children. The form registers with the
 * display environment registry when its control is created and unregisters on disposal only if
 * that happened. When the form loses focus or is deactivated, it unhooks every value-change
 * handler and queues its own close.
 */
using Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation;
using Zentevik.PmsMip.Private.Interfaces.Viewing.GuiControls;
using Zentevik.PmsMip.Private.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Interfaces.Viewing.ResourceManager;
using Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DisplayEnvironment = Zentevik.PmsMip.Private.Viewing.ResourceManager.DisplayEnvironment;
using Padding = System.Windows.Forms.Padding;

namespace Zentevik.RennoZo.Viewing.Annotators
{
    public class AnnotationEntryEditor : Form, IDisplayEnvironmentNotifiable, IInteractiveAnnotationView
    {
        private delegate void CloseDelegate();

        /// <summary>
        /// Set only in OnCreateControl and cleared in Dispose, so Unregister is called only for a
        /// form that was registered, and only once.
        /// </summary>
        private bool created;
        /// <summary>
        /// The list order decides the order of controls in the flow panel.
        /// </summary>
        private IList<EditorElement> elements;
        /// <summary>
        /// Given to every child control by SetFont, whatever font manager is passed in.
        /// </summary>
        private Font font;

        private FlowLayoutPanel childrenPanel;

        public AnnotationEntryEditor(IInteractiveAnnotationModel model, IList<EditorElement> elements, Font font)
        {
            this.Model = model;
            this.elements = elements;
            this.font = font;

            // This must run before SetFont, since childrenPanel stays null until
            // CreateChildrenPanel assigns it.
            CreateEditor();

            SetFont(DisplayEnvironment.Instance.FontManager);
        }

        protected override void OnCreateControl()
        {
            DisplayEnvironment.Registry.Register(this);
            created = true;

            base.OnCreateControl();
        }

        protected override void Dispose(bool disposing)
        {
            // After the first call, IsDisposed is true, so repeated Dispose calls do nothing.
            if (!IsDisposed)
            {
                try
                {
                    if (disposing)
                    {
                        if (created)
                        {
                            DisplayEnvironment.Registry.Unregister(this);
                        }

                        created = false;
                    }
                }
                finally
                {
                    // Running base.Dispose in finally releases the form even if Unregister throws.
                    base.Dispose(disposing);
                }
            }
        }

        private void CreateEditor()
        {
            SetEditorFormProperties();
            CreateChildControls();
        }

        private void SetEditorFormProperties()
        {
            // User painting in WM_PAINT with double buffering draws the form in one pass, and the
            // transparent style permits a BackColor with alpha.
            SetStyle(ControlStyles.UserPaint |
                    ControlStyles.SupportsTransparentBackColor |
                    ControlStyles.AllPaintingInWmPaint |
                    ControlStyles.DoubleBuffer,
                    true);

            BackColor = Color.Black;
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "InteractiveAnnotationEditor";
            ShowIcon = false;
            ShowInTaskbar = false;
            // With Manual placement, the form uses its Location property and does not position
            // itself.
            StartPosition = FormStartPosition.Manual;
            Opacity = 1;
            TopMost = true;

            // GrowAndShrink lets the form track the flow panel, which also grows and shrinks with
            // its controls.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            // Leaving the form and deactivating it share one handler, so either ends the edit.
            Leave += OnEditFormLeave;
            Deactivate += OnEditFormLeave;
        }

        private void OnEditFormLeave(object sender, EventArgs e)
        {
            // Every combo box and spinner is unhooked, so none raises a value change while the
            // form closes.
            foreach (Control control in childrenPanel.Controls)
            {
                PmsComboBox comboBox = control as PmsComboBox;
                if (comboBox != null)
                {
                    comboBox.SelectedValueChanged -= OnComboBoxValueChanged;
                    continue;
                }

                PmsNumericUpDown numericUpDown = control as PmsNumericUpDown;
                if (numericUpDown != null)
                {
                    numericUpDown.ValueChanged -= OnNumericUpDownValueChanged;
                    continue;
                }
            }

            // Close is queued through BeginInvoke, so it runs on the UI thread after the current
            // Leave or Deactivate event has finished.
            CloseDelegate closeDelegate = () =>
            {
                Close();
            };
            BeginInvoke(closeDelegate);
        }

        private void CreateChildControls()
        {
            SuspendLayout();

            CreateChildrenPanel();

            // An element whose type name matches none of the three cases gets no control.
            for (int i = 0; i < this.elements.Count; i++)
            {
                EditorElement element = this.elements[i];

                switch (element.ElementType.Name)
                {
                    case "PmsLabel":
                        {
                            // CreateLabel casts this to string, so a label's CurrentValue must be
                            // a string or null.
                            CreateLabel(element.CurrentValue);
                            break;
                        }
                    case "PmsNumericUpDown":
                        {
                            CreateNumericUpDown(element.Name,
                                                element.CurrentValue,
                                                element.MinimumValue,
                                                element.MaximumValue,
                                                element.DecimalPlaces,
                                                element.Increment);
                            break;
                        }
                    case "PmsComboBox":
                        {
                            CreateComboBox(element.Name,
                                           element.CurrentValue,
                                           element.Values);
                            break;
                        }
                }
            }

            ResumeLayout();
        }

        private void CreateComboBox(string name, object currentValue, object[] values)
        {
            PmsComboBox comboBox = new PmsComboBox();
            comboBox.Name = name;
            comboBox.AutoSize = true;
            comboBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            comboBox.Items.AddRange(values);
            // The selection is set before the handler is attached, so the starting value raises no
            // ValueChanged.
            comboBox.SelectedItem = currentValue;
            comboBox.SelectedValueChanged += OnComboBoxValueChanged;
            childrenPanel.Controls.Add(comboBox);
        }

        private void CreateChildrenPanel()
        {
            childrenPanel = new FlowLayoutPanel();
            childrenPanel.Parent = this;
            childrenPanel.AutoSize = true;
            childrenPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            childrenPanel.Padding = new Padding(0);
            childrenPanel.Margin = new Padding(0);
            childrenPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            childrenPanel.FlowDirection = FlowDirection.LeftToRight;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        private void CreateNumericUpDown(string name, object value, object minimumValue, object maximumValue, int decimalPlaces, decimal increment)
        {
            PmsNumericUpDown numericUpDown = new PmsNumericUpDown();
            numericUpDown.Name = name;
            // Convert.ToDecimal turns the boxed bounds into decimals; a null bound becomes 0.
            numericUpDown.Maximum = Convert.ToDecimal(maximumValue);
            numericUpDown.Minimum = Convert.ToDecimal(minimumValue);
            numericUpDown.AutoSize = true;

            numericUpDown.DecimalPlaces = decimalPlaces;
            numericUpDown.Increment = increment;

            numericUpDown.Anchor = AnchorStyles.Left | AnchorStyles.Right;

            // Setting Value outside Minimum..Maximum throws, so the start value is clamped first:
            // with range 0 to 10, 12.5 becomes 10 and -3 becomes 0.
            decimal currentValue = Convert.ToDecimal(value);
            decimal restrictedValue = Math.Min(Math.Max(currentValue, numericUpDown.Minimum), numericUpDown.Maximum);
            numericUpDown.Value = restrictedValue;
            // The handler is attached after Value is set, so the clamped start value is not
            // reported as a change.
            numericUpDown.ValueChanged += OnNumericUpDownValueChanged;
            childrenPanel.Controls.Add(numericUpDown);
        }

        private void CreateLabel(object value)
        {
            PmsLabel label = new PmsLabel();
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            label.Text = (string)value;
            childrenPanel.Controls.Add(label);
        }

        private void OnComboBoxValueChanged(object sender, EventArgs e)
        {
            PmsComboBox comboBox = sender as PmsComboBox;
            if (comboBox != null)
            {
                // Listeners receive the combo box's Text as a string, not the selected item
                // object.
                ValueChanged(this, comboBox.Text);
            }
        }

        private void OnNumericUpDownValueChanged(object sender, EventArgs e)
        {
            PmsNumericUpDown numericUpDown = sender as PmsNumericUpDown;
            if (numericUpDown != null)
            {
                // The inclusive check passes both bounds: with range 1 to 5, a value of 5 is
                // forwarded as a decimal.
                if (IsValid(numericUpDown.Value, numericUpDown.Minimum, numericUpDown.Maximum))
                {
                    ValueChanged(this, numericUpDown.Value);
                }
            }
        }

        private bool IsValid(decimal value, decimal minimum, decimal maximum)
        {
            return (value >= minimum && value <= maximum);
        }

        #region "IInteractive View Member"

        /// <summary>
        /// Assigned once in the constructor and read-only from outside.
        /// </summary>
        public IInteractiveAnnotationModel Model { get; private set; }

        public event ValueChangedEventHandler ValueChanged;

        #endregion

        #region IDisplayEnvironmentNotifiable Members

        /// <summary>
        /// Only labels take the interactive colour; spinners and combo boxes keep their own
        /// colours.
        /// </summary>
        public void SetColorScheme(IColorManager colorManager)
        {
            if (colorManager != null)
            {
                foreach (Control control in this.childrenPanel.Controls)
                {
                    PmsLabel label = control as PmsLabel;
                    if (label != null)
                    {
                        label.ForeColor = colorManager.GetColor(ColorContext.ImageInformationInteractiveColor);
                    }
                }
            }
        }

        public void SetCursor(ICursorManager cursorManager)
        {
        }

        /// <summary>
        /// The font manager is only checked for null; each child gets the font passed to the
        /// constructor.
        /// </summary>
        public void SetFont(IFontManager fontManager)
        {
            if (fontManager != null)
            {
                foreach (Control control in this.childrenPanel.Controls)
                {
                    control.Font = this.font;
                }
            }
        }

        public void SetText(ITextManager textManager)
        {
        }
        #endregion
    }
}
