/*
 * Edits the parameters of a visual attention model and a heat map through a WinForms panel of
 * numeric fields, check boxes and two radio buttons. Each control's change handler writes its
 * single value into the attached VisualSystem as soon as it changes, and the fovea size also goes
 * to the HeatMap. ApplyParameters copies every control into the model at once, and LoadParameters
 * copies the other way, from the model into the controls. Serialize and Deserialize wrap these
 * with XmlSerializer so the whole VisualSystem can be stored as an XML string and restored. With
 * no VisualSystem attached, these paths leave the model untouched, so the controls can be edited
 * before one is set.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Drararen.Vision.ConfigUI
{
    /// <summary>
    /// Represents a panel providing controls to adjust the parameters of
    /// the visual attention system and the heat map.
    /// </summary>
    public class SystemParametersPanel : UserControl
    {
        #region Constructors.
        /// <summary>
        /// Constructs a system parameters panel.
        /// </summary>
        public SystemParametersPanel()
        {
            // Builds the controls and attaches their change handlers. The panel can be edited at
            // once, but nothing is written to a model until a VisualSystem is attached.
            InitializeComponent();
        }
        #endregion

        #region Public methods.
        /// <summary>
        /// Serializes the whole visual attention system state.
        /// </summary>
        /// <returns>A string containing the serialized visual system state.</returns>
        public string Serialize()
        {
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();

            // Pushes every control value into the model before writing XML, so the output matches
            // what is shown. This covers values changed while no VisualSystem was attached, whose
            // handlers had nothing to write to.
            ApplyParameters();

            // With no model attached, the buffer stays empty and an empty string is returned.
            if (m_visualSystem != null)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(VisualSystem));
                System.IO.StringWriter writer = new System.IO.StringWriter(buffer);
                serializer.Serialize(writer, m_visualSystem);
                writer.Dispose();
            }

            return buffer.ToString();
        }

        /// <summary>
        /// Deserializes the whole visual attention system state.
        /// </summary>
        /// <param name="data">String containing the serialized visual system state.</param>
        public void Deserialize(string data)
        {
            // A null string is ignored, leaving the current model and the controls unchanged.
            if (data != null)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(VisualSystem));
                System.IO.StringReader reader = new System.IO.StringReader(data);
                // Replaces the attached model with a new instance built from the XML. Any other
                // code still holding the previous VisualSystem reference keeps the old object,
                // which this panel no longer edits.
                m_visualSystem = (VisualSystem)serializer.Deserialize(reader);
                reader.Dispose();

                // Shows the restored values. Each control set here raises its change handler,
                // which writes the same value back into the new model.
                LoadParameters();
            }
        }

        /// <summary>
        /// Loads the current panel state from visual attention system and heat map.
        /// </summary>
        public void LoadParameters()
        {
            // Copies the model into the controls. Each assignment that changes a control raises
            // its ValueChanged or CheckedChanged handler, which writes the value straight back. A
            // model value outside a NumericUpDown's Minimum–Maximum range makes the Value setter
            // throw ArgumentOutOfRangeException, and the controls after it are then not loaded.
            if (m_visualSystem != null)
            {
                minScale.Value = m_visualSystem.Maps.MinScale;
                maxScale.Value = m_visualSystem.Maps.MaxScale;
                surroundSize.Value = m_visualSystem.Maps.SurroundSize;
                mapsDownscale.Value = m_visualSystem.Maps.MapsDownscaling;
                scarcityBoost.Checked = m_visualSystem.Maps.ScarcityBoost;
                retinalFilter.Checked = m_visualSystem.Maps.RetinalFilter;
                foveaSize.Value = Convert.ToDecimal(m_visualSystem.Maps.FoveaSize);

                initalValue.Value = Convert.ToDecimal(m_visualSystem.Attention.InitialValue);
                minValue.Value = Convert.ToDecimal(m_visualSystem.Attention.MinValue);
                maxValue.Value = Convert.ToDecimal(m_visualSystem.Attention.MaxValue);
                timeStep.Value = Convert.ToDecimal(m_visualSystem.Attention.TimeStep);
                numberOfIterations.Value = Convert.ToDecimal(m_visualSystem.Attention.NbIterations);
                preysBirth.Value = Convert.ToDecimal(m_visualSystem.Attention.PreyBirth);
                preysDeath.Value = Convert.ToDecimal(m_visualSystem.Attention.PreyDeath);
                predation.Value = Convert.ToDecimal(m_visualSystem.Attention.Predation);
                predatorsDeath.Value = Convert.ToDecimal(m_visualSystem.Attention.PredatorDeath);
                diffusion.Value = Convert.ToDecimal(m_visualSystem.Attention.Diffusion);
                noise.Value = Convert.ToDecimal(m_visualSystem.Attention.Noise);
                quadraticTerm.Value = Convert.ToDecimal(m_visualSystem.Attention.QuadraticTerm);
                centralBias.Value = Convert.ToDecimal(m_visualSystem.Attention.CenterPreference);

                // Only the two known methods select a radio button; any other value leaves the
                // current selection as it is. Checking one button unchecks the other, so both
                // CheckedChanged handlers can run during this step.
                if (m_visualSystem.FixationMethod == FixationMethod.Hysteresis)
                {
                    fixationHysteresis.Checked = true;
                }
                else if (m_visualSystem.FixationMethod == FixationMethod.Max)
                {
                    fixationMax.Checked = true;
                }
                // The model keeps the threshold as a fraction and the control shows a percent, so
                // 0.35 is shown as 35. The control keeps NumericUpDown's default 0–100 range, so a
                // fraction above 1 or below 0 throws here.
                hysteresisThreshold.Value = Convert.ToDecimal(m_visualSystem.HysteresisThreshold * 100);
            }
        }

        /// <summary>
        /// Applies the panel state parameters to visual attention system and heat map.
        /// </summary>
        public void ApplyParameters()
        {
            // Copies every control into the model in one pass, the reverse of LoadParameters.
            // Integer settings go through Convert.ToInt32, which rounds a decimal to the nearest
            // integer, with ties going to the even number.
            if (m_visualSystem != null)
            {
                m_visualSystem.Maps.MinScale = Convert.ToInt32(minScale.Value);
                m_visualSystem.Maps.MaxScale = Convert.ToInt32(maxScale.Value);
                m_visualSystem.Maps.SurroundSize = Convert.ToInt32(surroundSize.Value);
                m_visualSystem.Maps.MapsDownscaling = Convert.ToInt32(mapsDownscale.Value);
                m_visualSystem.Maps.ScarcityBoost = scarcityBoost.Checked;
                m_visualSystem.Maps.RetinalFilter = retinalFilter.Checked;
                m_visualSystem.Maps.FoveaSize = Convert.ToDouble(foveaSize.Value);

                m_visualSystem.Attention.InitialValue = Convert.ToDouble(initalValue.Value);
                m_visualSystem.Attention.MinValue = Convert.ToDouble(minValue.Value);
                m_visualSystem.Attention.MaxValue = Convert.ToDouble(maxValue.Value);
                m_visualSystem.Attention.TimeStep = Convert.ToDouble(timeStep.Value);
                m_visualSystem.Attention.NbIterations = Convert.ToInt32(numberOfIterations.Value);
                m_visualSystem.Attention.PreyBirth = Convert.ToDouble(preysBirth.Value);
                m_visualSystem.Attention.PreyDeath = Convert.ToDouble(preysDeath.Value);
                m_visualSystem.Attention.Predation = Convert.ToDouble(predation.Value);
                m_visualSystem.Attention.PredatorDeath = Convert.ToDouble(predatorsDeath.Value);
                m_visualSystem.Attention.Diffusion = Convert.ToDouble(diffusion.Value);
                m_visualSystem.Attention.Noise = Convert.ToDouble(noise.Value);
                m_visualSystem.Attention.QuadraticTerm = Convert.ToDouble(quadraticTerm.Value);
                m_visualSystem.Attention.CenterPreference = Convert.ToDouble(centralBias.Value);
                
                // If neither radio button is checked, the model's fixation method is left as it
                // was.
                if (fixationMax.Checked)
                {
                    m_visualSystem.FixationMethod = FixationMethod.Max;
                }
                else if (fixationHysteresis.Checked)
                {
                    m_visualSystem.FixationMethod = FixationMethod.Hysteresis;
                }

                // Converts the percent back to a fraction, so 35 in the control becomes 0.35 in
                // the model.
                m_visualSystem.HysteresisThreshold = Convert.ToDouble(hysteresisThreshold.Value) / 100.0;
            }

            // The heat map is checked separately from the model, so it still gets the fovea size
            // when no VisualSystem is attached.
            if (m_heatMap != null)
            {
                m_heatMap.FoveaSize = Convert.ToDouble(foveaSize.Value);
            }
        }
        #endregion

        #region Public properties.
        /// <summary>
        /// Gets and sets the visual attention system.
        /// </summary>
        public VisualSystem VisualSystem
        {
            get { return m_visualSystem; }
            set
            {
                // Only stores the reference; the controls are not refreshed here. Call
                // LoadParameters, or assign HeatMap afterwards, to show the new model's values.
                m_visualSystem = value;
            }
        }

        /// <summary>
        /// Gets and sets the heat map.
        /// </summary>
        public HeatMap HeatMap
        {
            get { return m_heatMap; }
            set
            {
                m_heatMap = value;
                // Assigning the heat map also reloads the controls from the current VisualSystem.
                // Setting VisualSystem first and HeatMap second therefore fills the panel in one
                // step.
                LoadParameters();
            }
        }
        #endregion

        #region Event handlers.
        /// <summary>
        /// Each handler from here on copies one control into the model as soon as it changes. With
        /// no model attached, the change stays only in the control until ApplyParameters or
        /// Serialize runs.
        /// </summary>
        private void minScale_ValueChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Maps.MinScale = Convert.ToInt32(minScale.Value);
            }
        }

        private void maxScale_ValueChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Maps.MaxScale = Convert.ToInt32(maxScale.Value);
            }
        }

        private void surroundSize_ValueChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Maps.SurroundSize = Convert.ToInt32(surroundSize.Value);
            }
        }

        private void mapsDownscale_ValueChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Maps.MapsDownscaling = Convert.ToInt32(mapsDownscale.Value);
            }
        }

        private void initalValue_ValueChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Attention.InitialValue = Convert.ToDouble(initalValue.Value);
            }
        }

        private void minValue_ValueChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Attention.MinValue = Convert.ToDouble(minValue.Value);
            }
        }

        private void maxValue_ValueChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Attention.MaxValue = Convert.ToDouble(maxValue.Value);
            }
        }

        private void timeStep_ValueChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Attention.TimeStep = Convert.ToDouble(timeStep.Value);
            }
        }

        private void numberOfIterations_ValueChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Attention.NbIterations = Convert.ToInt32(numberOfIterations.Value);
            }
        }

        private void preysBirth_ValueChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Attention.PreyBirth = Convert.ToDouble(preysBirth.Value);
            }
        }

        private void preysDeath_ValueChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Attention.PreyDeath = Convert.ToDouble(preysDeath.Value);
            }
        }

        private void predation_ValueChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Attention.Predation = Convert.ToDouble(predation.Value);
            }
        }

        private void predatorsDeath_ValueChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Attention.PredatorDeath = Convert.ToDouble(predatorsDeath.Value);
            }
        }

        private void diffusion_ValueChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Attention.Diffusion = Convert.ToDouble(diffusion.Value);
            }
        }

        private void noise_ValueChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Attention.Noise = Convert.ToDouble(noise.Value);
            }
        }

        private void quadraticTerm_ValueChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Attention.QuadraticTerm = Convert.ToDouble(quadraticTerm.Value);
            }
        }

        private void centralBias_ValueChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Attention.CenterPreference = Convert.ToDouble(centralBias.Value);
            }
        }

        /// <summary>
        /// Fovea size is the one setting held by both objects, and each object is updated only if
        /// it is attached.
        /// </summary>
        private void foveaSize_ValueChanged(object sender, EventArgs e)
        {
            if (m_heatMap != null)
            {
                m_heatMap.FoveaSize = Convert.ToDouble(foveaSize.Value);
            }

            if (m_visualSystem != null)
            {
                m_visualSystem.Maps.FoveaSize = Convert.ToDouble(foveaSize.Value);
            }
        }

        private void scarcityBoost_CheckedChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Maps.ScarcityBoost = scarcityBoost.Checked;
            }
        }

        private void retinalFilter_CheckedChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.Maps.RetinalFilter = retinalFilter.Checked;
            }
        }

        /// <summary>
        /// CheckedChanged fires both when this button is checked and when it is unchecked, and the
        /// handler does not read Checked. Either change sets Max and disables the threshold field,
        /// but only while a model is attached.
        /// </summary>
        private void fixationMax_CheckedChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.FixationMethod = FixationMethod.Max;
                hysteresisThreshold.Enabled = false;
            }
        }

        /// <summary>
        /// Counterpart of the Max handler: it selects Hysteresis and enables the threshold field,
        /// again on either change and only while a model is attached.
        /// </summary>
        private void fixationHysteresis_CheckedChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                m_visualSystem.FixationMethod = FixationMethod.Hysteresis;
                hysteresisThreshold.Enabled = true;
            }
        }

        private void hysteresisThreshold_ValueChanged(object sender, EventArgs e)
        {
            if (m_visualSystem != null)
            {
                // Uses the same percent-to-fraction conversion as ApplyParameters, so 50 in the
                // control becomes 0.5.
                m_visualSystem.HysteresisThreshold = Convert.ToDouble(hysteresisThreshold.Value) / 100.0;
            }
        }
        #endregion

        #region Protected methods.
        /// <summary>
        /// Cleans up any resources being used.
        /// </summary>
        /// <param name="disposing">Determines whether to release both managed and unmanaged
        /// resources or only unmanaged ones.</param>
        protected override void Dispose(bool disposing)
        {
            // The container is disposed only on an explicit Dispose, not during finalization.
            // base.Dispose then disposes the child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Private methods.
        /// <summary>
        /// Creates four group boxes (maps generation, prey/predator system, heat map, fixation
        /// method) with their labels and inputs. It sets each NumericUpDown's range, decimal places
        /// and step, and hooks every change handler. BeginInit/EndInit and
        /// SuspendLayout/ResumeLayout bracket the setup, so values are not checked and layout is
        /// not redone until all properties are set.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.retinalFilter = new System.Windows.Forms.CheckBox();
            this.scarcityBoost = new System.Windows.Forms.CheckBox();
            this.mapsDownscale = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.surroundSize = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.maxScale = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.minScale = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label14 = new System.Windows.Forms.Label();
            this.centralBias = new System.Windows.Forms.NumericUpDown();
            this.label18 = new System.Windows.Forms.Label();
            this.quadraticTerm = new System.Windows.Forms.NumericUpDown();
            this.label15 = new System.Windows.Forms.Label();
            this.noise = new System.Windows.Forms.NumericUpDown();
            this.label16 = new System.Windows.Forms.Label();
            this.diffusion = new System.Windows.Forms.NumericUpDown();
            this.label17 = new System.Windows.Forms.Label();
            this.predatorsDeath = new System.Windows.Forms.NumericUpDown();
            this.label12 = new System.Windows.Forms.Label();
            this.predation = new System.Windows.Forms.NumericUpDown();
            this.label13 = new System.Windows.Forms.Label();
            this.preysDeath = new System.Windows.Forms.NumericUpDown();
            this.label10 = new System.Windows.Forms.Label();
            this.preysBirth = new System.Windows.Forms.NumericUpDown();
            this.label11 = new System.Windows.Forms.Label();
            this.numberOfIterations = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.timeStep = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.maxValue = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.initalValue = new System.Windows.Forms.NumericUpDown();
            this.minValue = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.foveaSize = new System.Windows.Forms.NumericUpDown();
            this.Label20 = new System.Windows.Forms.Label();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.hysteresisThreshold = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.fixationHysteresis = new System.Windows.Forms.RadioButton();
            this.fixationMax = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mapsDownscale)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.surroundSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxScale)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minScale)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.centralBias)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.quadraticTerm)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.noise)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.diffusion)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.predatorsDeath)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.predation)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.preysDeath)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.preysBirth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numberOfIterations)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.timeStep)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.initalValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minValue)).BeginInit();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.foveaSize)).BeginInit();
            this.groupBox4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hysteresisThreshold)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.retinalFilter);
            this.groupBox1.Controls.Add(this.scarcityBoost);
            this.groupBox1.Controls.Add(this.mapsDownscale);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.surroundSize);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.maxScale);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.minScale);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(314, 107);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Maps generation:";
            // 
            // retinalFilter
            // 
            this.retinalFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.retinalFilter.AutoSize = true;
            this.retinalFilter.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
            this.retinalFilter.Location = new System.Drawing.Point(198, 81);
            this.retinalFilter.Name = "retinalFilter";
            this.retinalFilter.Size = new System.Drawing.Size(84, 17);
            this.retinalFilter.TabIndex = 10;
            this.retinalFilter.Text = "Retinal filter:";
            this.retinalFilter.UseVisualStyleBackColor = true;
            this.retinalFilter.CheckedChanged += new System.EventHandler(this.retinalFilter_CheckedChanged);
            // 
            // scarcityBoost
            // 
            this.scarcityBoost.AutoSize = true;
            this.scarcityBoost.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
            this.scarcityBoost.Location = new System.Drawing.Point(5, 81);
            this.scarcityBoost.Name = "scarcityBoost";
            this.scarcityBoost.Size = new System.Drawing.Size(96, 17);
            this.scarcityBoost.TabIndex = 9;
            this.scarcityBoost.Text = "Scarcity boost:";
            this.scarcityBoost.UseVisualStyleBackColor = true;
            this.scarcityBoost.CheckedChanged += new System.EventHandler(this.scarcityBoost_CheckedChanged);
            // 
            // mapsDownscale
            // 
            this.mapsDownscale.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mapsDownscale.Location = new System.Drawing.Point(268, 55);
            this.mapsDownscale.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.mapsDownscale.Name = "mapsDownscale";
            this.mapsDownscale.Size = new System.Drawing.Size(41, 20);
            this.mapsDownscale.TabIndex = 7;
            this.mapsDownscale.ValueChanged += new System.EventHandler(this.mapsDownscale_ValueChanged);
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(172, 57);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(90, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Maps downscale:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // surroundSize
            // 
            this.surroundSize.Location = new System.Drawing.Point(87, 55);
            this.surroundSize.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.surroundSize.Name = "surroundSize";
            this.surroundSize.Size = new System.Drawing.Size(41, 20);
            this.surroundSize.TabIndex = 5;
            this.surroundSize.ValueChanged += new System.EventHandler(this.surroundSize_ValueChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 57);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(74, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "Surround size:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // maxScale
            // 
            this.maxScale.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.maxScale.Location = new System.Drawing.Point(267, 28);
            this.maxScale.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.maxScale.Minimum = new decimal(new int[] {
            255,
            0,
            0,
            -2147483648});
            this.maxScale.Name = "maxScale";
            this.maxScale.Size = new System.Drawing.Size(41, 20);
            this.maxScale.TabIndex = 3;
            this.maxScale.ValueChanged += new System.EventHandler(this.maxScale_ValueChanged);
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(203, 30);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(58, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Max scale:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // minScale
            // 
            this.minScale.Location = new System.Drawing.Point(87, 28);
            this.minScale.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.minScale.Name = "minScale";
            this.minScale.Size = new System.Drawing.Size(41, 20);
            this.minScale.TabIndex = 1;
            this.minScale.ValueChanged += new System.EventHandler(this.minScale_ValueChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(26, 30);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Min scale:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.label14);
            this.groupBox2.Controls.Add(this.centralBias);
            this.groupBox2.Controls.Add(this.label18);
            this.groupBox2.Controls.Add(this.quadraticTerm);
            this.groupBox2.Controls.Add(this.label15);
            this.groupBox2.Controls.Add(this.noise);
            this.groupBox2.Controls.Add(this.label16);
            this.groupBox2.Controls.Add(this.diffusion);
            this.groupBox2.Controls.Add(this.label17);
            this.groupBox2.Controls.Add(this.predatorsDeath);
            this.groupBox2.Controls.Add(this.label12);
            this.groupBox2.Controls.Add(this.predation);
            this.groupBox2.Controls.Add(this.label13);
            this.groupBox2.Controls.Add(this.preysDeath);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.preysBirth);
            this.groupBox2.Controls.Add(this.label11);
            this.groupBox2.Controls.Add(this.numberOfIterations);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.timeStep);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.maxValue);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.initalValue);
            this.groupBox2.Controls.Add(this.minValue);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Location = new System.Drawing.Point(3, 116);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(314, 241);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Preys / predators system:";
            // 
            // label14
            // 
            this.label14.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(179, 54);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(59, 13);
            this.label14.TabIndex = 38;
            this.label14.Text = "Max value:";
            this.label14.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // centralBias
            // 
            this.centralBias.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.centralBias.DecimalPlaces = 3;
            this.centralBias.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.centralBias.Location = new System.Drawing.Point(244, 206);
            this.centralBias.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.centralBias.Name = "centralBias";
            this.centralBias.Size = new System.Drawing.Size(64, 20);
            this.centralBias.TabIndex = 37;
            this.centralBias.ValueChanged += new System.EventHandler(this.centralBias_ValueChanged);
            // 
            // label18
            // 
            this.label18.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(167, 208);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(71, 13);
            this.label18.TabIndex = 36;
            this.label18.Text = "Centeral bias:";
            this.label18.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // quadraticTerm
            // 
            this.quadraticTerm.DecimalPlaces = 4;
            this.quadraticTerm.Increment = new decimal(new int[] {
            1,
            0,
            0,
            262144});
            this.quadraticTerm.Location = new System.Drawing.Point(87, 206);
            this.quadraticTerm.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.quadraticTerm.Name = "quadraticTerm";
            this.quadraticTerm.Size = new System.Drawing.Size(64, 20);
            this.quadraticTerm.TabIndex = 33;
            this.quadraticTerm.ValueChanged += new System.EventHandler(this.quadraticTerm_ValueChanged);
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(2, 208);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(79, 13);
            this.label15.TabIndex = 32;
            this.label15.Text = "Quadratic term:";
            this.label15.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // noise
            // 
            this.noise.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.noise.DecimalPlaces = 3;
            this.noise.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.noise.Location = new System.Drawing.Point(244, 180);
            this.noise.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.noise.Name = "noise";
            this.noise.Size = new System.Drawing.Size(64, 20);
            this.noise.TabIndex = 31;
            this.noise.ValueChanged += new System.EventHandler(this.noise_ValueChanged);
            // 
            // label16
            // 
            this.label16.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(201, 182);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(37, 13);
            this.label16.TabIndex = 30;
            this.label16.Text = "Noise:";
            this.label16.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // diffusion
            // 
            this.diffusion.DecimalPlaces = 3;
            this.diffusion.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.diffusion.Location = new System.Drawing.Point(87, 180);
            this.diffusion.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.diffusion.Name = "diffusion";
            this.diffusion.Size = new System.Drawing.Size(64, 20);
            this.diffusion.TabIndex = 29;
            this.diffusion.ValueChanged += new System.EventHandler(this.diffusion_ValueChanged);
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(25, 182);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(51, 13);
            this.label17.TabIndex = 28;
            this.label17.Text = "Diffusion:";
            this.label17.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // predatorsDeath
            // 
            this.predatorsDeath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.predatorsDeath.DecimalPlaces = 3;
            this.predatorsDeath.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.predatorsDeath.Location = new System.Drawing.Point(244, 143);
            this.predatorsDeath.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.predatorsDeath.Name = "predatorsDeath";
            this.predatorsDeath.Size = new System.Drawing.Size(64, 20);
            this.predatorsDeath.TabIndex = 27;
            this.predatorsDeath.ValueChanged += new System.EventHandler(this.predatorsDeath_ValueChanged);
            // 
            // label12
            // 
            this.label12.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(153, 145);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(85, 13);
            this.label12.TabIndex = 26;
            this.label12.Text = "Predators death:";
            this.label12.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // predation
            // 
            this.predation.DecimalPlaces = 3;
            this.predation.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.predation.Location = new System.Drawing.Point(87, 143);
            this.predation.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.predation.Name = "predation";
            this.predation.Size = new System.Drawing.Size(64, 20);
            this.predation.TabIndex = 25;
            this.predation.ValueChanged += new System.EventHandler(this.predation_ValueChanged);
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(26, 145);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(55, 13);
            this.label13.TabIndex = 24;
            this.label13.Text = "Predation:";
            this.label13.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // preysDeath
            // 
            this.preysDeath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.preysDeath.DecimalPlaces = 3;
            this.preysDeath.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.preysDeath.Location = new System.Drawing.Point(244, 117);
            this.preysDeath.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.preysDeath.Name = "preysDeath";
            this.preysDeath.Size = new System.Drawing.Size(64, 20);
            this.preysDeath.TabIndex = 23;
            this.preysDeath.ValueChanged += new System.EventHandler(this.preysDeath_ValueChanged);
            // 
            // label10
            // 
            this.label10.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(172, 119);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(66, 13);
            this.label10.TabIndex = 22;
            this.label10.Text = "Preys death:";
            this.label10.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // preysBirth
            // 
            this.preysBirth.DecimalPlaces = 3;
            this.preysBirth.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.preysBirth.Location = new System.Drawing.Point(87, 117);
            this.preysBirth.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.preysBirth.Name = "preysBirth";
            this.preysBirth.Size = new System.Drawing.Size(64, 20);
            this.preysBirth.TabIndex = 21;
            this.preysBirth.ValueChanged += new System.EventHandler(this.preysBirth_ValueChanged);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(22, 119);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(59, 13);
            this.label11.TabIndex = 20;
            this.label11.Text = "Preys birth:";
            this.label11.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // numberOfIterations
            // 
            this.numberOfIterations.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.numberOfIterations.Location = new System.Drawing.Point(244, 78);
            this.numberOfIterations.Name = "numberOfIterations";
            this.numberOfIterations.Size = new System.Drawing.Size(64, 20);
            this.numberOfIterations.TabIndex = 19;
            this.numberOfIterations.ValueChanged += new System.EventHandler(this.numberOfIterations_ValueChanged);
            // 
            // label7
            // 
            this.label7.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(164, 80);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(74, 13);
            this.label7.TabIndex = 18;
            this.label7.Text = "# of iterations:";
            this.label7.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // timeStep
            // 
            this.timeStep.DecimalPlaces = 3;
            this.timeStep.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.timeStep.Location = new System.Drawing.Point(87, 78);
            this.timeStep.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.timeStep.Name = "timeStep";
            this.timeStep.Size = new System.Drawing.Size(64, 20);
            this.timeStep.TabIndex = 17;
            this.timeStep.ValueChanged += new System.EventHandler(this.timeStep_ValueChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(25, 80);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(56, 13);
            this.label9.TabIndex = 16;
            this.label9.Text = "Time step:";
            this.label9.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // maxValue
            // 
            this.maxValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.maxValue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.maxValue.Location = new System.Drawing.Point(244, 52);
            this.maxValue.Maximum = new decimal(new int[] {
            0,
            1,
            0,
            0});
            this.maxValue.Name = "maxValue";
            this.maxValue.Size = new System.Drawing.Size(64, 20);
            this.maxValue.TabIndex = 15;
            this.maxValue.ValueChanged += new System.EventHandler(this.maxValue_ValueChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(18, 27);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(63, 13);
            this.label8.TabIndex = 8;
            this.label8.Text = "Initial value:";
            this.label8.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // initalValue
            // 
            this.initalValue.DecimalPlaces = 3;
            this.initalValue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.initalValue.Location = new System.Drawing.Point(87, 25);
            this.initalValue.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.initalValue.Name = "initalValue";
            this.initalValue.Size = new System.Drawing.Size(64, 20);
            this.initalValue.TabIndex = 9;
            this.initalValue.ValueChanged += new System.EventHandler(this.initalValue_ValueChanged);
            // 
            // minValue
            // 
            this.minValue.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.minValue.Location = new System.Drawing.Point(87, 52);
            this.minValue.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.minValue.Name = "minValue";
            this.minValue.Size = new System.Drawing.Size(64, 20);
            this.minValue.TabIndex = 13;
            this.minValue.ValueChanged += new System.EventHandler(this.minValue_ValueChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(25, 54);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(56, 13);
            this.label6.TabIndex = 12;
            this.label6.Text = "Min value:";
            this.label6.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // groupBox3
            // 
            this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox3.Controls.Add(this.foveaSize);
            this.groupBox3.Controls.Add(this.Label20);
            this.groupBox3.Location = new System.Drawing.Point(3, 363);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(314, 56);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Heat map:";
            // 
            // foveaSize
            // 
            this.foveaSize.DecimalPlaces = 3;
            this.foveaSize.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.foveaSize.Location = new System.Drawing.Point(87, 24);
            this.foveaSize.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.foveaSize.Name = "foveaSize";
            this.foveaSize.Size = new System.Drawing.Size(64, 20);
            this.foveaSize.TabIndex = 3;
            this.foveaSize.ValueChanged += new System.EventHandler(this.foveaSize_ValueChanged);
            // 
            // Label20
            // 
            this.Label20.AutoSize = true;
            this.Label20.Location = new System.Drawing.Point(20, 26);
            this.Label20.Name = "Label20";
            this.Label20.Size = new System.Drawing.Size(61, 13);
            this.Label20.TabIndex = 2;
            this.Label20.Text = "Fovea size:";
            this.Label20.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // groupBox4
            // 
            this.groupBox4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox4.Controls.Add(this.hysteresisThreshold);
            this.groupBox4.Controls.Add(this.label5);
            this.groupBox4.Controls.Add(this.fixationHysteresis);
            this.groupBox4.Controls.Add(this.fixationMax);
            this.groupBox4.Location = new System.Drawing.Point(3, 425);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(314, 73);
            this.groupBox4.TabIndex = 4;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Fixation method:";
            // 
            // hysteresisThreshold
            // 
            this.hysteresisThreshold.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.hysteresisThreshold.Location = new System.Drawing.Point(234, 42);
            this.hysteresisThreshold.Name = "hysteresisThreshold";
            this.hysteresisThreshold.Size = new System.Drawing.Size(58, 20);
            this.hysteresisThreshold.TabIndex = 20;
            this.hysteresisThreshold.ValueChanged += new System.EventHandler(this.hysteresisThreshold_ValueChanged);
            // 
            // label5
            // 
            this.label5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(154, 44);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(74, 13);
            this.label5.TabIndex = 2;
            this.label5.Text = "Threshold (%):";
            // 
            // fixationHysteresis
            // 
            this.fixationHysteresis.AutoSize = true;
            this.fixationHysteresis.Location = new System.Drawing.Point(6, 42);
            this.fixationHysteresis.Name = "fixationHysteresis";
            this.fixationHysteresis.Size = new System.Drawing.Size(73, 17);
            this.fixationHysteresis.TabIndex = 1;
            this.fixationHysteresis.TabStop = true;
            this.fixationHysteresis.Text = "Hysteresis";
            this.fixationHysteresis.UseVisualStyleBackColor = true;
            this.fixationHysteresis.CheckedChanged += new System.EventHandler(this.fixationHysteresis_CheckedChanged);
            // 
            // fixationMax
            // 
            this.fixationMax.AutoSize = true;
            this.fixationMax.Location = new System.Drawing.Point(6, 19);
            this.fixationMax.Name = "fixationMax";
            this.fixationMax.Size = new System.Drawing.Size(45, 17);
            this.fixationMax.TabIndex = 0;
            this.fixationMax.TabStop = true;
            this.fixationMax.Text = "Max";
            this.fixationMax.UseVisualStyleBackColor = true;
            this.fixationMax.CheckedChanged += new System.EventHandler(this.fixationMax_CheckedChanged);
            // 
            // SystemParametersPanel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "SystemParametersPanel";
            this.Size = new System.Drawing.Size(321, 502);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mapsDownscale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.surroundSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxScale)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minScale)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.centralBias)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.quadraticTerm)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.noise)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.diffusion)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.predatorsDeath)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.predation)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.preysDeath)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.preysBirth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numberOfIterations)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.timeStep)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.initalValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minValue)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.foveaSize)).EndInit();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.hysteresisThreshold)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region Private members.
        /// <summary>
        /// The model this panel edits. While it is null, the control handlers write nothing and
        /// Serialize returns an empty string.
        /// </summary>
        private VisualSystem m_visualSystem = null;
        /// <summary>
        /// Receives only the fovea size and may stay null.
        /// </summary>
        private HeatMap m_heatMap = null;
        /// <summary>
        /// Disposed together with the panel when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.NumericUpDown maxScale;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown minScale;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown mapsDownscale;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown surroundSize;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.NumericUpDown maxValue;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown initalValue;
        private System.Windows.Forms.NumericUpDown minValue;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown numberOfIterations;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.NumericUpDown timeStep;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.NumericUpDown preysDeath;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.NumericUpDown preysBirth;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.NumericUpDown predatorsDeath;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.NumericUpDown predation;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.NumericUpDown quadraticTerm;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.NumericUpDown noise;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.NumericUpDown diffusion;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.NumericUpDown centralBias;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.NumericUpDown foveaSize;
        private System.Windows.Forms.Label Label20;
        private System.Windows.Forms.CheckBox scarcityBoost;
        private System.Windows.Forms.CheckBox retinalFilter;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.RadioButton fixationHysteresis;
        private System.Windows.Forms.RadioButton fixationMax;
        private System.Windows.Forms.NumericUpDown hysteresisThreshold;
        private System.Windows.Forms.Label label14;
        #endregion
    }
}
