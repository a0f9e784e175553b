namespace Zentevik.RennoZo.Viewing.Annotators
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Zentevik.PmsMip.Private.Interfaces.Utilities;
    using Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation;
    using Zentevik.PmsMip.Private.Viewing.Annotators.ImageInfo.Calculator;

    /// <summary>
    /// use the dicom UID showing in the image information panel.
    /// </summary>
    public class DicomUIDExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// EntryTagName: This is the name for this calculator in the Annotator.
        /// </summary>
        public const string EntryTagName = "DicomUIDExt";

        // DICOM tag (0040, A124)
        private uint dicomTag = 0x0040A124u;

        /// <summary>
        /// constructor of the DicomUIDExt class.
        /// </summary>
        public DicomUIDExt()
        {
            this.AddTag(this.dicomTag);
        }

        /// <summary>
        /// calculate the annotation.
        /// </summary>
        /// <param name="image">the image</param>
        /// <param name="presentationState">the presentation state</param>
        /// <param name="volume">the volume</param>
        /// <param name="parameters">the parameter information</param>
        /// <returns>the dicom uid message</returns>
        public override object Calculate(Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject image, Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject presentationState, Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolume volume, object[] parameters)
        {
            // Stays empty on every early exit, so the caller gets an empty string rather than null
            // when there is no data to read.
            System.Text.StringBuilder text = new System.Text.StringBuilder();

            Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject dataObject = image;
            Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject dharch = null;
            string messageName = string.Empty;
            // The header is looked up only when it will be shown; "UID: " is the fallback when the
            // text resource is missing.
            if (this.IncludeHeader)
            {
                messageName = Zentevik.PmsMip.Private.Viewing.ResourceManager.DisplayEnvironment.Instance.TextManager.GetText("string.annotation.DicomUid");

                if (null == messageName)
                {
                    messageName = "UID: ";
                }
            }

            // A direct image takes priority. The volume is used only when no image is given.
            if (image != null)
            {
                dataObject = image;
            }
            else if (volume != null)
            {
                // Without a volume set there is nothing to stream, so the result is an empty
                // string.
                if (volume.VolumeSet == null)
                {
                    return text.ToString();
                }

                Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolumeSet volumeSet = volume.VolumeSet;
                IDataObjectStreamable objectStreamable = volumeSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable;
                if (objectStreamable != null)
                {
                    // The streamed data object replaces the null image as the source of the tag.
                    dataObject = objectStreamable.StreamToDataObject();
                }

                if (dataObject == null)
                {
                    return text.ToString();
                }

                // Tag lookups can fall back to the first original image of the first volume. This
                // assumes both collections hold at least one entry.
                dharch = volume.VolumeSet.Volumes[0].OriginalImages[0] as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject;
            }

            // Any failure while reading tags hides the annotation (null) instead of showing
            // partial text.
            try
            {
                string modality = AnnoUtil.GetModality(dataObject, dharch).ToUpper();
                string dicomUID = AnnoUtil.GetStringValue(dataObject, dharch, this.dicomTag);

                if (!string.IsNullOrEmpty(dicomUID))
                {
                    text.AppendFormat("{0} {1}", messageName, dicomUID);
                }

                string strValue = text.ToString();

                // No UID means no annotation: null here, unlike the empty string from the early
                // exits above.
                if (string.IsNullOrEmpty(strValue))
                {
                    return null;
                }

                // In a grid with several images, the text is rebuilt with the modality in front,
                // e.g. "CT: UID: 1.2.3". Without a header the text stays as it is.
                if (this.MultiDataViews)
                {
                    text = new System.Text.StringBuilder();
                    if (this.IncludeHeader)
                    {
                        text.AppendFormat("{0}: {1}", modality, strValue);
                    }
                    else
                    {
                        text.Append(strValue);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return text.ToString();
        }

        /// <summary>
        /// calculate the annotation. base on images in the grid layout.
        /// </summary>
        /// <param name="images">the images array</param>
        /// <param name="presentationStates">the presentation states array</param>
        /// <param name="volumes">the volumes array</param>
        /// <param name="parameters">the parameter information</param>
        /// <returns>the dicom uid message</returns>
        public override object[] Calculate(Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject[] images, Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject[] presentationStates, Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolume[] volumes, object[] parameters)
        {
            // Set before the per-image call, so the single-image overload sees whether modality
            // prefixes are needed.
            this.MultiDataViews = images.Length > 1;
            object[] results = null;
            int spec = 0;
            // The last parameter selects which grid cell to annotate. A non-string or unparsable
            // value falls back to cell 0.
            if (parameters != null && parameters.Length > 0)
            {
                try
                {
                    spec = int.Parse((string)parameters[parameters.Length - 1]);
                }
                catch
                {
                    spec = 0;
                }
            }

            // Only the selected cell is calculated. If the index is past the end of the array, the
            // result is null. presentationStates and volumes must be at least as long as images.
            for (int i = 0; i < images.Length; i++)
            {
                if (i == spec)
                {
                    results = new object[1];
                    results[0] = this.Calculate(images[i], presentationStates[i], volumes[i], parameters);
                }
            }

            return results;
        }
    }

    /// <summary>
    /// use the diffusion sequence showing in the image information panel.
    /// </summary>
    public class DiffusionSequenceExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// EntryTagName: This is the name for this calculator in the Annotator.
        /// </summary>
        public const string EntryTagName = "DiffusionSequenceExt";
        
        /// <summary>
        /// constructor of the DiffusionSequenceExt class.
        /// </summary>
        public DiffusionSequenceExt()
        {
            // DICOM dictionary tag (0018, 9117)
            const uint newTag = 0x00189117u;
            // Registers the tag with the base class. The base class reads the value from DicomTag
            // using ValueType and labels it with LabelID.
            this.AddTag(newTag);

            this.DicomTag = newTag;
            this.ValueType = (int)Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.ValueType.VT_STRING;
            this.LabelID = "string.annotation.diffusionsequence";
        }
    }

    /// <summary>
    /// A control for editing values directly in the image.
    /// </summary>
    public class DoubleAnnotationEntryEditor : Form, Zentevik.PmsMip.Private.Interfaces.Viewing.GuiControls.IDisplayEnvironmentNotifiable, Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation.IInteractiveAnnotationView
    {
        /// <summary>
        /// Records whether registration happened, so Dispose unregisters only a form that was
        /// registered.
        /// </summary>
        private bool created;
        /// <summary>
        /// Used to post Close back to the message loop instead of closing inside the event handler.
        /// </summary>
        private delegate void CloseDelegate();

        #region Definition of local variables

        private System.Collections.Generic.IList<EditorElement> elements;
        private System.Drawing.Font font;
        private Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsNumericUpDown numericUpDown;
        private FlowLayoutPanel childrenPanel;
        #endregion

        #region Events

        /// <summary>
        /// Event for a new value.
        /// </summary>
        public event ValueChangedEventHandler ValueChanged;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Windows.Forms.Form"></see> class.
        /// </summary>
        public DoubleAnnotationEntryEditor(Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation.IInteractiveAnnotationModel model, System.Collections.Generic.IList<EditorElement> elements, System.Drawing.Font font)
        {            
            // The editor is built right away from the elements list. Font and layout are fixed at
            // construction.
            this.Model = model;
            this.elements = elements;
            this.font = font;

            this.CreateEditor();
            this.SetFont(Zentevik.PmsMip.Private.Viewing.ResourceManager.DisplayEnvironment.Instance.FontManager);
        }

        #endregion

        #region Properties

        /// <inheritdocs cref="IInteractiveAnnotationView.Model"/>
        public Zentevik.PmsMip.Private.Interfaces.Viewing.Annotation.IInteractiveAnnotationModel Model
        {
            get;

            private set;
        }        

        /// <summary>
        /// Gets the first editor.
        /// </summary>
        /// <value>
        /// The first editor.
        /// </value>
        public Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsNumericUpDown FirstEditor
        {
            get
            {
                // Relies on the element order label, up-down, label, up-down. Index 1 is the first
                // up-down. Another order returns null or throws.
                return this.childrenPanel.Controls[1] as Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsNumericUpDown;                
            }
        }

        /// <summary>
        /// Gets the second editor.
        /// </summary>
        /// <value>
        /// The second editor.
        /// </value>
        public Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsNumericUpDown SecondEditor
        {
            get
            {
                // Index 3 is the second up-down under the same order as FirstEditor.
                return this.childrenPanel.Controls[3] as Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsNumericUpDown;                
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.CreateControl" /> event.
        /// </summary>
        protected override void OnCreateControl()
        {
            // Registration happens here rather than in the constructor, so only forms that
            // actually got a handle are registered.
            Zentevik.PmsMip.Private.Viewing.ResourceManager.DisplayEnvironment.Registry.Register(this);
            this.created = true;
            
            base.OnCreateControl();
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control" /> and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // A second Dispose call does nothing.
            if (!this.IsDisposed)
            {
                // Detaches the Validating handler added in CreateNumericUpDown. Only the last
                // created up-down is tracked here.
                if (this.numericUpDown != null && this.numericUpDown.UpDownEdit != null)
                {
                    TextBox upDownEditor = (TextBox)this.numericUpDown.UpDownEdit;

                    if (upDownEditor != null)
                    {
                        upDownEditor.Validating -= this.OnNumericUpDownTextBoxValidating;
                    }
                }

                try
                {
                    if (disposing)
                    {
                        // Unregisters only what OnCreateControl registered. The flag is then
                        // cleared so a repeat cannot unregister twice.
                        if (this.created)
                        {
                            Zentevik.PmsMip.Private.Viewing.ResourceManager.DisplayEnvironment.Registry.Unregister(this);
                        }

                        this.created = false;
                    }
                }
                finally
                {
                    // Runs even if unregistering throws, so the form's own resources are still
                    // released.
                    base.Dispose(disposing);
                }
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Handles the <see cref="Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsComboBox.SelectedValueChanged" /> event of the current <see cref="DoubleAnnotationEntryEditor" /> instance.
        /// </summary>
        /// <param name="sender">The <see cref="Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsComboBox"/> instance containing the event data.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void OnComboBoxValueChanged(object sender, EventArgs e)
        {
            Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsComboBox pmsComboBox = sender as Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsComboBox;

            if (pmsComboBox != null)
            {
                // Combo boxes report the selected text alone. Up-downs report a value/name pair.
                this.ValueChanged(this, pmsComboBox.Text);
            }
        }

        /// <summary>
        /// Handles the <see cref="Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsNumericUpDown.ValueChanged" /> event of the current <see cref="DoubleAnnotationEntryEditor" /> instance.
        /// </summary>
        /// <param name="sender">The <see cref="Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsNumericUpDown"/> instance containing the event data.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void OnNumericUpDownValueChanged(object sender, EventArgs e)
        {
            Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsNumericUpDown numericUpDown = sender as Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsNumericUpDown;

            // Values outside Minimum..Maximum are not passed on to listeners.
            if (numericUpDown != null &&
                this.IsValid(numericUpDown.Value, numericUpDown.Minimum, numericUpDown.Maximum))
            {
                // The control name is sent with the value, so the listener can tell the two
                // up-downs apart.
                object[] parameters = new object[] { numericUpDown.Value, numericUpDown.Name };
                this.ValueChanged(this, parameters);
            }
        }

        /// <summary>
        /// Handles the Leave and Deactivate events of the current <see cref="DoubleAnnotationEntryEditor" /> instance.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void OnEditFormLeave(object sender, EventArgs e)
        {
            // Detaches every combo box and up-down, so none raises a value change while the form
            // closes.
            foreach (System.Windows.Forms.Control control in this.childrenPanel.Controls)
            {
                Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsComboBox pmsComboBox = control as Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsComboBox;

                if (pmsComboBox != null)
                {
                    pmsComboBox.SelectedValueChanged -= this.OnComboBoxValueChanged;
                    continue;
                }

                Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsNumericUpDown numericUpDown = control as Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsNumericUpDown;

                if (numericUpDown != null)
                {
                    numericUpDown.ValueChanged -= this.OnNumericUpDownValueChanged;
                    continue;
                }
            }

            // Close is posted with BeginInvoke, so it runs after the Leave or Deactivate handling
            // has finished, not while the form is still inside it.
            CloseDelegate closeDelegate = delegate
            {
                this.Close();
            };

            this.BeginInvoke(closeDelegate);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Create the interactive annotation editor.
        /// </summary>
        private void CreateEditor()
        {
            // The panel must exist before SetFont runs in the constructor, because SetFont
            // iterates its controls.
            this.SetEditorFormProperties();
            this.CreateChildControls();
        }

        /// <summary>
        /// Set the editor form properties.
        /// </summary>
        private void SetEditorFormProperties()
        {
            // UserPaint, double buffering and painting in WM_PAINT only, so the borderless overlay
            // is drawn without flicker.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            this.BackColor = Color.Black;
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;           
            this.Name = "InteractiveAnnotationEditor";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;            
            // Manual start position, so the caller can place the form over the annotation text in
            // the image.
            this.StartPosition = FormStartPosition.Manual;            
            this.Opacity = 1.0d;
            // Keeps the editor above the viewer window it edits.
            this.TopMost = true;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;            
           
            // Leaving or deactivating the form closes it. Clicking elsewhere ends the edit.
            this.Leave += this.OnEditFormLeave;
            this.Deactivate += this.OnEditFormLeave;
        }

        /// <summary>
        /// Create the child controls.
        /// </summary>
        private void CreateChildControls()
        {
            // Layout is suspended while the children are added, so the flow panel arranges them
            // once.
            this.SuspendLayout();

            this.CreateChildrenPanel();

            for (int i = 0; i < this.elements.Count; ++i)
            {
                EditorElement element = this.elements[i];
                // Dispatches on the short type name. Types other than these three are skipped
                // without a control.
                switch (element.ElementType.Name)
                {                
                    case "PmsLabel":
                        this.CreateLabel(element.CurrentValue);
                        break;
                    case "PmsNumericUpDown":
                        this.CreateNumericUpDown(element.Name, element.CurrentValue, element.MinimumValue, element.MaximumValue, element.DecimalPlaces, element.Increment);
                        break;
                    case "PmsComboBox":
                        this.CreateComboBox(element.Name, element.CurrentValue, element.Values);
                        break;
                }               
            }

            this.ResumeLayout();
        }

        /// <summary>
        /// Create the combo box.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="currentValue">The current value.</param>
        /// <param name="values">The values.</param>
        private void CreateComboBox(string name, object currentValue, object[] values)
        {
            Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsComboBox comboBox = new Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsComboBox();
            comboBox.Name = name;
            comboBox.AutoSize = true;
            comboBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            // Values must be non-null, or AddRange throws. A current value that is not in the list
            // leaves nothing selected.
            comboBox.Items.AddRange(values);            
            comboBox.SelectedItem = currentValue;
            // Hooked after the initial selection, so building the combo box does not raise
            // ValueChanged.
            comboBox.SelectedValueChanged += this.OnComboBoxValueChanged;
            this.childrenPanel.Controls.Add(comboBox);
        }

        /// <summary>
        /// Create the children panel.
        /// </summary>
        private void CreateChildrenPanel()
        {
            this.childrenPanel = new FlowLayoutPanel();
            // Setting Parent adds the panel to the form's controls. Auto-size on both panel and
            // form makes the form fit its children.
            this.childrenPanel.Parent = this;
            this.childrenPanel.AutoSize = true;
            this.childrenPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.childrenPanel.Padding = new Padding(0);
            this.childrenPanel.Margin = new Padding(0);
            this.childrenPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;            
            this.childrenPanel.FlowDirection = FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Create the Numeric UpDown control.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        private void CreateNumericUpDown(string name, object value, object minimumValue, object maximumValue, int decimalPlaces, decimal increment)
        {
            this.numericUpDown = new Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsNumericUpDown();
            this.numericUpDown.Name = name;            
            // Maximum is set before Minimum, so a new Minimum above the default Maximum is not
            // clipped to it. Null bounds convert to 0, so an element with no bounds gets the range
            // 0..0.
            this.numericUpDown.Maximum = Convert.ToDecimal(maximumValue);
            this.numericUpDown.Minimum = Convert.ToDecimal(minimumValue);
            this.numericUpDown.AutoSize = true;
            this.numericUpDown.DecimalPlaces = decimalPlaces;
            this.numericUpDown.Increment = increment;
            this.numericUpDown.Anchor = (((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            // Example: with Minimum 1, Maximum 10 and value 15, the starting value becomes 10. A
            // value of -3 becomes 1.
            decimal numericValue = Convert.ToDecimal(value);

            // make sure the starting value is valid (in-range)
            numericValue = Math.Min(Math.Max(numericValue, this.numericUpDown.Minimum), this.numericUpDown.Maximum);
            this.numericUpDown.Value = numericValue;

            // Hooked after the initial Value is set, so setting the starting value does not notify
            // listeners.
            this.numericUpDown.ValueChanged += this.OnNumericUpDownValueChanged;

            if (this.numericUpDown.UpDownEdit != null)
            {
                TextBox upDownEditor = (TextBox)this.numericUpDown.UpDownEdit;

                if (upDownEditor != null)
                {
                    // Validating catches text typed into the edit box, which is reported even if
                    // ValueChanged does not fire for it.
                    upDownEditor.Validating += this.OnNumericUpDownTextBoxValidating;
                }
                
            }

            // Only the last created up-down stays in the numericUpDown field. Earlier ones are
            // reached only through the panel.
            this.childrenPanel.Controls.Add(this.numericUpDown);
        }

        /// <summary>
        /// Create the label control.
        /// </summary>
        /// <param name="value">The value.</param>
        private void CreateLabel(object value)
        {
            Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsLabel label = new Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsLabel();
            label.AutoSize = true;
            label.Anchor = (((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            // The label text must be a string or null; any other type throws here.
            label.Text = (string)value;
            this.childrenPanel.Controls.Add(label);
        }

        /// <summary>
        /// Check whether the specified <c>value</c> is within range.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="minimum">The minimum.</param>
        /// <param name="maximum">The maximum.</param>
        private bool IsValid(decimal value, decimal minimum, decimal maximum)
        {
            // Both ends are inclusive: with range 1..10, both 1 and 10 are valid.
            return (minimum <= value) && (value <= maximum);
        }

        /// <summary>
        /// Handles the Validating event of the text box inside the numeric up down control.
        /// </summary>
        /// <param name="sender">The text box.</param>
        /// <param name="args">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void OnNumericUpDownTextBoxValidating(object sender, System.ComponentModel.CancelEventArgs args)
        {
            TextBox textBox = sender as TextBox;

            // Range checks use the up-down that holds the text box, else the last created one.
            var upDown = (textBox != null ? textBox.Parent as Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsNumericUpDown : null) ?? this.numericUpDown;
            decimal value = upDown.Minimum;

            if (textBox != null)
            {
                // Text that cannot be parsed is ignored. Validation is not cancelled, so focus can
                // still leave.
                if (!decimal.TryParse(textBox.Text, out value))
                {
                    return;
                }
            }

            if (this.IsValid(value, upDown.Minimum, upDown.Maximum) &&
                textBox.Parent != null)
            {
                // The parent of the edit box is the up-down itself, so its name identifies which
                // value changed.
                object[] parameters = new object[] { value, textBox.Parent.Name };

                this.ValueChanged(this, parameters);
            }
        }
        #endregion

        #region Interface Methods - Interactive_annotation_ilColorable

        /// <summary>
        /// SetColorScheme: take a reference to the IColorManager, we are interested in for getting color information.
        /// </summary>
        /// <param name="colorManager">This is the Viewers ColorManager.</param>
        public void SetColorScheme(Zentevik.PmsMip.Public.Interfaces.Viewing.ResourceManager.IColorManager colorManager)
        {
           if (colorManager != null)
            {
                // Only labels take the interactive annotation color. Editors keep their own
                // colors.
                foreach (System.Windows.Forms.Control control in this.childrenPanel.Controls)
                {
                    Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsLabel label = control as Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls.PmsLabel;

                    if (label != null)
                    {
                        label.ForeColor = colorManager.GetColor(Zentevik.PmsMip.Public.Interfaces.Viewing.ResourceManager.ColorContext.ImageInformationInteractiveColor);                       
                    }
                }
            }
        }
        #endregion

        #region Interface Methods - Interactive_annotation_ilCursorable

        /// <summary>
        /// SetCursor: take a reference to the ICursorManager, we are interested in for getting cursor information.
        /// </summary>
        /// <param name="cursorManager">This is the Viewers CursorManager.</param>
        public void SetCursor(Zentevik.PmsMip.Public.Interfaces.Viewing.ResourceManager.ICursorManager cursorManager)
        {   
        }
        #endregion

        #region Interface Methods - Interactive_annotation_ilFontable

        /// <summary>
        /// SetFont: take a reference to the IFontManager, we are interested in for getting font information.
        /// </summary>
        /// <param name="fontManager">This is the Viewers FontManager.</param>
        public void SetFont(Zentevik.PmsMip.Public.Interfaces.Viewing.ResourceManager.IFontManager fontManager)
        {
            // The manager only acts as a gate. Every child gets the font passed to the
            // constructor, not one taken from the manager.
            if (fontManager != null)
            {
                foreach (System.Windows.Forms.Control control in this.childrenPanel.Controls)
                {
                    control.Font = this.font;
                }
            }
        }
        #endregion

        #region Interface Methods - Interactive_annotation_ilTextable

        /// <summary>
        /// SetText: take a reference to the ITextManager, we are interested in for getting system text.
        /// </summary>
        /// <param name="textManager">This is the Viewers TextManager.</param>
        public void SetText(Zentevik.PmsMip.Public.Interfaces.Viewing.ResourceManager.ITextManager textManager)
        {
            // TextManager not being used.
        }
        #endregion
    }
    /// <summary>
    /// use the dynamic spect rotation showing in the image information panel.
    /// </summary>
    public class DynamicSpectRotationExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// EntryTagName: This is the name for this calculator in the Annotator.
        /// </summary>
        public const string EntryTagName = "DynamicSpectRotationExt";
        
        /// <summary>
        /// constructor of the DynamicSpectRotationExt class.
        /// </summary>
        public DynamicSpectRotationExt()
        {
            // Only the label is set here. The value comes from the override below rather than from
            // a DICOM tag.
            this.LabelID = "string.annotation.NumberOfRotations";
        }
        
        /// <summary>
        /// calculate the annotation.
        /// </summary>
        /// <param name="image">the image</param>
        /// <param name="presentationState">the presentation state</param>
        /// <param name="volume">the volume</param>
        /// <param name="parameters">the parameter information</param>
        /// <returns>the dynamic spect rotation message</returns>
        public override object Calculate(Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject image, Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject presentationState, Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolume volume, object[] parameters)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();

            Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject dataObject = image;
            Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject dharch = null;
            if (image != null)
            {
                dataObject = image;
            }
            else if (volume != null)
            {
                if (volume.VolumeSet == null)
                {
                    return text.ToString();
                }

                Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolumeSet volumeSet = volume.VolumeSet;
                IDataObjectStreamable objectStreamable = volumeSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable;
                if (objectStreamable != null)
                {
                    dataObject = objectStreamable.StreamToDataObject();
                }

                if (dataObject == null)
                {
                    return text.ToString();
                }

                dharch = volume.VolumeSet.Volumes[0].OriginalImages[0] as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject;
            }

            try
            {
                // Modality is stored on the base class for its own use; this text does not include
                // it.
                this.Modality = AnnoUtil.GetModality(dataObject, dharch).ToUpper();

                bool tagExists = false;
                int numberOfRotations = AnnoUtil.GetDynamicSpectRotation(dataObject, out tagExists);

                // The number is shown only when the tag is present, so an absent tag gives an
                // empty string rather than "0".
                if (tagExists)
                {                    
                    text.AppendFormat("{0}", numberOfRotations);
                }
            }
            catch (Exception)
            {
                // Failures give an empty string here, not null as in the other calculators.
                return string.Empty;
            }

            return text.ToString();
        }
    }
    /// <summary>
    /// A class holding the information for an <see cref="IInteractiveAnnotationView"/> editor element.
    /// </summary>
    public class EditorElement
    {
        #region Constructor        
        
        /// <summary>
        /// Initializes a new instance of the <see cref="EditorElement"/> class.
        /// </summary>
        /// <param name="elementType">Type of the element.</param>
        /// <param name="name">The name.</param>
        /// <param name="currentValue">The current value.</param>
        public EditorElement(System.Type elementType, string name, object currentValue)
            : this(elementType, name, currentValue, null, null, null, 0, 1)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorElement"/> class.
        /// </summary>
        /// <param name="elementType">Type of the element.</param>
        /// <param name="name">The name.</param>
        /// <param name="currentValue">The current value.</param>
        /// <param name="values">The values.</param>
        public EditorElement(System.Type elementType, string name, object currentValue, object[] values)
            : this(elementType, name, currentValue, values, null, null, 0, 1)
        {            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorElement"/> class.
        /// </summary>
        /// <param name="elementType">Type of the element.</param>
        /// <param name="name">The name.</param>
        /// <param name="currentValue">The current value.</param>
        /// <param name="values">The values.</param>
        /// <param name="minimumValue">The minimum value.</param>
        /// <param name="maximumValue">The maximum value.</param>
        public EditorElement(System.Type elementType, string name, object currentValue, object[] values, object minimumValue, object maximumValue)
            : this(elementType, name, currentValue, values, minimumValue, maximumValue, 0, 1)
        {            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorElement"/> class.
        /// </summary>
        /// <param name="elementType">Type of the element.</param>
        /// <param name="name">The name.</param>
        /// <param name="currentValue">The current value.</param>
        /// <param name="values">The values.</param>
        /// <param name="minimumValue">The minimum value.</param>
        /// <param name="maximumValue">The maximum value.</param>
        /// <param name="decimalPlaces">The decimal places.</param>
        /// <param name="increment">The increment.</param>
        public EditorElement(System.Type elementType, string name, object currentValue, object[] values, object minimumValue, object maximumValue, int decimalPlaces, decimal increment)
        {
            // Every constructor ends here. Properties are read-only after construction.
            this.ElementType = elementType;
            this.Name = name;
            this.Values = values;
            this.CurrentValue = currentValue;
            this.MinimumValue = minimumValue;
            this.MaximumValue = maximumValue;
            this.DecimalPlaces = decimalPlaces;
            this.Increment = increment;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the type of the element.
        /// </summary>
        /// <value>
        /// The type of the element.
        /// </value>
        public System.Type ElementType
        {
            get;

            private set;
        }

        /// <summary>
        /// Gets the name of the element.
        /// </summary>
        /// <value>
        /// The name of the element.
        /// </value>
        public string Name
        {
            get;

            private set;
        }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <value>
        /// The values.
        /// </value>
        public object[] Values
        {
            get;

            private set;
        }

        /// <summary>
        /// Gets the current value.
        /// </summary>
        /// <value>
        /// The current value.
        /// </value>
        public object CurrentValue
        {
            get;

            private set;
        }

        /// <summary>
        /// Gets the minimum value.
        /// </summary>
        /// <value>
        /// The minimum value.
        /// </value>
        public object MinimumValue
        {
            get;

            private set;
        }

        /// <summary>
        /// Gets the maximum value.
        /// </summary>
        /// <value>
        /// The maximum value.
        /// </value>
        public object MaximumValue
        {
            get;

            private set;
        }

        /// <summary>
        /// Gets the decimal places.
        /// </summary>
        /// <value>
        /// The decimal places.
        /// </value>
        public int DecimalPlaces
        {
            get;

            private set;
        }

        /// <summary>
        /// Gets the increment.
        /// </summary>
        /// <value>
        /// The increment.
        /// </value>
        public decimal Increment
        {
            get;

            private set;
        }
        #endregion
    }
    /// <summary>
    /// use the equipment name showing in the image information panel.
    /// </summary>
    public class EquipmentNameExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// EntryTagName: This is the name for this calculator in the Annotator.
        /// </summary>
        public const string EntryTagName = "EquipmentNameExt";

        /// <summary>
        /// constructor of the EquipmentNameExt class.
        /// </summary>        
        public EquipmentNameExt()
        {
            // DICOM dictionary tag (0008, 1090)
            const uint newTag = 0x00081090u;
            // Value reading and display are left to the base class. No LabelID is set here.
            this.AddTag(newTag);

            this.DicomTag = newTag;
            this.ValueType = (int)Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.ValueType.VT_SHORT_STRING;
        }
    }
    /// <summary>
    /// use the exposure showing in the image information panel.
    /// </summary>
    public class ExposureExt : AnnotatorCalculatorBase
    {
        /// <summary>
        /// EntryTagName: This is the name for this calculator in the Annotator.
        /// </summary>
        public const string EntryTagName = "ExposureExt";

        /// <summary>
        /// constructor of the ExposureExt class.
        /// </summary>
        public ExposureExt()
        {
            // DICOM dictionary tag (0018, 1152)
            const uint newTag = 0x00181152u;
            this.AddTag(newTag);

            this.DicomTag = newTag;
            this.ValueType = (int)Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.ValueType.VT_INTEGER;
            this.LabelID = "string.annotation.masexposure";
        }
    }
    /// <summary>
    /// use the field of view showing in the image information panel.
    /// </summary>
    public class FieldOfViewExt : AnnotatorCalculatorBase
    {
        /// <summary>
        ///  EntryTagName: This is the name for this calculator in the Annotator.
        /// </summary>
        public const string EntryTagName = "FieldOfViewExt";

        /// <summary>
        /// constructor of the FieldOfViewExt class.
        /// </summary>        
        public FieldOfViewExt()
        {
            // DICOM dictionary tag (0018, 1149)
            const uint newTag = 0x00181149u;
            // ValueType is not set, because the override below reads the value itself.
            this.AddTag(newTag);

            this.DicomTag = newTag;
            this.LabelID = "string.annotation.fieldofview";
        }

        /// <summary>
        /// calculate the annotation.
        /// </summary>
        /// <param name="image">the image</param>
        /// <param name="presentationState">the presentation state</param>
        /// <param name="volume">the volume</param>
        /// <param name="parameters">the parameter information</param>
        /// <returns>the field of view message</returns>
        public override object Calculate(Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject image, Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject presentationState, Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolume volume, object[] parameters)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();

            Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject dataObject = image;
            Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject dharch = null;
            if (image != null)
            {
                dataObject = image;
            }
            else if (volume != null)
            {
                if (volume.VolumeSet == null)
                {
                    return text.ToString();
                }

                Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.IVolumeSet volumeSet = volume.VolumeSet;
                IDataObjectStreamable objectStreamable = volumeSet as Zentevik.PmsMip.Private.Interfaces.Utilities.IDataObjectStreamable;
                if (objectStreamable != null)
                {
                    dataObject = objectStreamable.StreamToDataObject();
                }

                if (dataObject == null)
                {
                    return text.ToString();
                }

                dharch = volume.VolumeSet.Volumes[0].OriginalImages[0] as Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IHierarchicalDataObject;
            }

            try
            {
                this.Modality = AnnoUtil.GetModality(dataObject, dharch).ToUpper();
                
                // Looks in the image first, then the fallback image taken from the volume.
                Zentevik.PmsMip.Public.Interfaces.DataAccess.DataObject.IDataObject tagHolder = AnnoUtil.FindTagAnywhere(image, DicomTag);
                if(tagHolder == null)
                {
                    tagHolder = AnnoUtil.FindTagAnywhere(dharch, DicomTag);
                }
                          
                if (tagHolder != null)
                {
                    bool tagExists = false;

                    //read multi-valued IS
                    int[] vals = Zentevik.PmsMip.Private.Base.Utilities.DataAccess.DAIUtil.GetInt32ArrayValue(tagHolder, DicomTag, ref tagExists);
                    
                    if (vals != null)
                    {
                        if (this.IncludeHeader)
                        {
                            text.Append(this.Header);
                        }

                        // Example: {250} gives "250 mm", and {250, 300} gives "250 300 mm".
                        if (vals.Length == 1)
                        { // single value
                            text.AppendFormat("{0}", vals[0]);
                        }
                        else
                        {
                            for (int i = 0; i < vals.Length; ++i)
                            {
                                text.AppendFormat("{0}", vals[i]);
                                if (i < vals.Length - 1)
                                {
                                    text.Append(" ");
                                }
                            }
                        }
                        // Falls back to "mm" when the text resource is missing or empty.
                        string mmUnit = Zentevik.PmsMip.Private.Viewing.ResourceManager.DisplayEnvironment.Instance.TextManager.GetText("string.annotation.unit.si.millimeter.short");
                        if (string.IsNullOrEmpty(mmUnit)) 
                        {
                            mmUnit = "mm";
                        }
                        text.AppendFormat(" {0}", mmUnit);
                    }
                }
            }
            catch (Exception)
            {
                // Errors hide the annotation rather than showing partial text.
                return null;
            }

            return text.ToString();
        }
    }
    /// <summary>
    /// use the flipangle showing in the image information panel.
    /// </summary>
    public class FlipAngleExt : AnnotatorCalculatorBase
    {
        /// <summary>
        ///  EntryTagName: This is the name for this calculator in the Annotator.
        /// </summary>
        public const string EntryTagName = "FlipAngleExt";

        /// <summary>
        /// constructor of the FlipAngleExt class.
        /// </summary>        
        public FlipAngleExt()
        {
            // existing DICOM dictionary tag (0018, 1314)            
            const uint newTag = 0x00181314u;
            this.AddTag(newTag);

            this.DicomTag = newTag;
            this.ValueType = (int)Zentevik.PmsMip.Public.Interfaces.Viewing.Volume.ValueType.VT_DOUBLE;
            this.LabelID = "string.annotation.imageinformation.calculator.flipangle";
        }
    }
}
