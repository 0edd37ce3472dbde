/*
 * Edits an Options instance through a fixed dialog. The constructor builds the controls, then Init
 * copies each option value into them. The Ok handler copies the controls back into that same
 * instance and saves it before closing with an OK result, while Cancel closes without copying
 * anything back. The two debug check boxes share one read-only folder box: checking either asks
 * for a folder, and the folder is cleared only when both are unchecked. A map list with every item
 * checked is stored as the single entry "All".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

namespace Drararen.TestApp
{
    ///<summary>A form for storing the application options.</summary>
    public class OptionsForm : Form
    {
        /// <summary>
        /// The caller's object, changed in place by okButton_Click, so the caller sees the new
        /// values after OK without any copy being returned.
        /// </summary>
        private Options m_options;

        #region forms ctrls

        private System.ComponentModel.IContainer components;
        private Button okButton;
        private Button cancelButton;
        private Label label13;
        private NumericUpDown nbHeatFrames;
        private Label label12;
        private NumericUpDown minHeatMapBlend;
        private CheckBox saveDebugFrames;
        private GroupBox groupBox1;
        private Label label1;
        private CheckedListBox displayMapsList;
        private GroupBox groupBox2;
        private GroupBox groupBox3;
        private FolderBrowserDialog folderBrowserDialog;
        private TextBox debugFolder;
        private Label label2;
        private CheckBox applyColoMapBox;
        private CheckBox forgettingHeatmapBox;
        private CheckBox separateImage;
        private Label label3;
        private NumericUpDown nbStepsPerFrame;
        private CheckBox saveDebugLogs;
        private CheckBox onlyLastFrame;
        #endregion


        /// <summary>
        /// Creates a new <see cref="OptionsForm"/>.
        /// </summary>
        /// <param name="options">The options</param>
        public OptionsForm(Options options)
        {
            // InitializeComponent must run first because Init writes to the controls it creates,
            // and m_options must be set before Init reads it.
            InitializeComponent();
            m_options = options;
            Init();
        }
        
        private void saveDebugFrames_CheckedChanged(object sender, EventArgs e)
        {
            // Init sets Checked while the form is still hidden, which fires this handler; this
            // guard keeps the folder browser from opening during loading.
            if (this.Visible)
            {
                if (saveDebugFrames.Checked)
                {
                    folderBrowserDialog.Description = "Please choose a folder for saving debug frames";
                    if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                    {
                        debugFolder.Text = folderBrowserDialog.SelectedPath;
                        onlyLastFrame.Enabled = true;
                    }
                    else
                    {
                        // Unchecking here runs this handler again through the else branch, which
                        // also clears the folder unless debug logs are still being saved.
                        saveDebugFrames.Checked = false;
                        onlyLastFrame.Enabled = false;
                        onlyLastFrame.Checked = false;
                    }
                }
                else
                {
                    // The folder box is shared with debug logs, so it is cleared only when neither
                    // kind of output is saved.
                    if (!saveDebugLogs.Checked)
                        debugFolder.Text = "";
                    onlyLastFrame.Enabled = false;
                    onlyLastFrame.Checked = false;
                }
            }

        }

        private void okButton_Click(object sender, EventArgs e)
        {
            m_options.ForgettingHeatMap = forgettingHeatmapBox.Checked;
            m_options.SaveDebugFrames = saveDebugFrames.Checked;
            m_options.SaveDebugLogs = saveDebugLogs.Checked;
            m_options.SeparateImages = separateImage.Checked;
            m_options.OnlyLastFrame = onlyLastFrame.Checked;
            m_options.DebugFolder = debugFolder.Text;
            // The control holds a decimal with one decimal place, so 0.5m becomes 0.5f.
            m_options.MinHeatMapBlend = Convert.ToSingle(minHeatMapBlend.Value);
            m_options.NbHeatFrames = Convert.ToInt32(nbHeatFrames.Value);
            m_options.ApplyColorMap = applyColoMapBox.Checked;
            m_options.NbStepsPerFrame = Convert.ToInt32(nbStepsPerFrame.Value);
            // With all 32 items checked the list is stored as {"All"}; with three checked, just
            // those three names. With none checked the array is empty, and Options.IsDisplayed
            // then returns false for every map.
            if (displayMapsList.CheckedItems.Count == displayMapsList.Items.Count)
            {
                m_options.DisplayedMaps = new string[] { "All" };
            }
            else
            {
                m_options.DisplayedMaps = displayMapsList.CheckedItems.Cast<string>().Select(mapName => mapName).ToArray();
            }
            // Save runs before DialogResult is set, so if writing the file throws, the dialog
            // stays open.
            m_options.Save();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void Init()
        {
            forgettingHeatmapBox.Checked = m_options.ForgettingHeatMap;
            saveDebugFrames.Checked = m_options.SaveDebugFrames;
            saveDebugLogs.Checked = m_options.SaveDebugLogs;
            separateImage.Checked = m_options.SeparateImages;
            onlyLastFrame.Checked = m_options.OnlyLastFrame;
            debugFolder.Text = m_options.DebugFolder;
            // NumericUpDown throws ArgumentOutOfRangeException for a value outside its Minimum and
            // Maximum, which are 0 to 1 here and 0 to 1000 for the two counts.
            minHeatMapBlend.Value = Convert.ToDecimal(m_options.MinHeatMapBlend);
            nbHeatFrames.Value = Convert.ToDecimal(m_options.NbHeatFrames);
            applyColoMapBox.Checked = m_options.ApplyColorMap;
            nbStepsPerFrame.Value = Convert.ToDecimal(m_options.NbStepsPerFrame);
            // This reads the same "All" encoding that okButton_Click writes; stored names that
            // match no list item are ignored.
            if (m_options.DisplayedMaps.Length == 1 && m_options.DisplayedMaps[0] == "All")
            {
                for (int i = 0; i < displayMapsList.Items.Count; i++)
                {
                    displayMapsList.SetItemChecked(i, true);
                }
            }
            else
            {
                for (int i = 0; i < displayMapsList.Items.Count; i++)
                {
                    if (m_options.DisplayedMaps.Contains(displayMapsList.Items[i]))
                        displayMapsList.SetItemChecked(i, true);
                }
            }

        }

        /// <summary>
        /// Follows the same pattern as saveDebugFrames_CheckedChanged, but leaves onlyLastFrame
        /// untouched.
        /// </summary>
        private void saveDebugLogs_CheckedChanged(object sender, EventArgs e)
        {
            if (this.Visible)
            {
                if (saveDebugLogs.Checked)
                {
                    folderBrowserDialog.Description = "Please choose a folder for saving debug logs";
                    if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                    {
                        debugFolder.Text = folderBrowserDialog.SelectedPath;
                    }
                    else
                    {
                        // Unchecking here runs this handler again, and the else branch clears the
                        // folder if frames are not being saved either.
                        saveDebugLogs.Checked = false;
                    }
                }
                else
                {
                    if (!saveDebugFrames.Checked)
                        debugFolder.Text = "";
                }
            }
        }

        #region Windows Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.label13 = new System.Windows.Forms.Label();
            this.nbHeatFrames = new System.Windows.Forms.NumericUpDown();
            this.label12 = new System.Windows.Forms.Label();
            this.minHeatMapBlend = new System.Windows.Forms.NumericUpDown();
            this.saveDebugFrames = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.forgettingHeatmapBox = new System.Windows.Forms.CheckBox();
            this.applyColoMapBox = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.displayMapsList = new System.Windows.Forms.CheckedListBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.saveDebugLogs = new System.Windows.Forms.CheckBox();
            this.separateImage = new System.Windows.Forms.CheckBox();
            this.debugFolder = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.nbStepsPerFrame = new System.Windows.Forms.NumericUpDown();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.onlyLastFrame = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.nbHeatFrames)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minHeatMapBlend)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nbStepsPerFrame)).BeginInit();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(233, 401);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "Ok";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(314, 401);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(6, 25);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(98, 13);
            this.label13.TabIndex = 28;
            this.label13.Text = "# of heating frames";
            // 
            // nbHeatFrames
            // 
            this.nbHeatFrames.Location = new System.Drawing.Point(109, 22);
            this.nbHeatFrames.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nbHeatFrames.Name = "nbHeatFrames";
            this.nbHeatFrames.Size = new System.Drawing.Size(62, 20);
            this.nbHeatFrames.TabIndex = 27;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(6, 22);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(97, 13);
            this.label12.TabIndex = 26;
            this.label12.Text = "Min heatmap blend";
            // 
            // minHeatMapBlend
            // 
            this.minHeatMapBlend.DecimalPlaces = 1;
            this.minHeatMapBlend.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.minHeatMapBlend.Location = new System.Drawing.Point(109, 19);
            this.minHeatMapBlend.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.minHeatMapBlend.Name = "minHeatMapBlend";
            this.minHeatMapBlend.Size = new System.Drawing.Size(70, 20);
            this.minHeatMapBlend.TabIndex = 25;
            this.minHeatMapBlend.Value = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            // 
            // saveDebugFrames
            // 
            this.saveDebugFrames.AutoSize = true;
            this.saveDebugFrames.Location = new System.Drawing.Point(133, 42);
            this.saveDebugFrames.Name = "saveDebugFrames";
            this.saveDebugFrames.Size = new System.Drawing.Size(118, 17);
            this.saveDebugFrames.TabIndex = 24;
            this.saveDebugFrames.Text = "Save debug frames";
            this.saveDebugFrames.UseVisualStyleBackColor = true;
            this.saveDebugFrames.CheckedChanged += new System.EventHandler(this.saveDebugFrames_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.forgettingHeatmapBox);
            this.groupBox1.Controls.Add(this.applyColoMapBox);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.displayMapsList);
            this.groupBox1.Controls.Add(this.label12);
            this.groupBox1.Controls.Add(this.minHeatMapBlend);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(378, 211);
            this.groupBox1.TabIndex = 29;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Display";
            // 
            // forgettingHeatmapBox
            // 
            this.forgettingHeatmapBox.AutoSize = true;
            this.forgettingHeatmapBox.Location = new System.Drawing.Point(251, 43);
            this.forgettingHeatmapBox.Name = "forgettingHeatmapBox";
            this.forgettingHeatmapBox.Size = new System.Drawing.Size(117, 17);
            this.forgettingHeatmapBox.TabIndex = 30;
            this.forgettingHeatmapBox.Text = "Forgetting heatmap";
            this.forgettingHeatmapBox.UseVisualStyleBackColor = true;
            // 
            // applyColoMapBox
            // 
            this.applyColoMapBox.AutoSize = true;
            this.applyColoMapBox.Location = new System.Drawing.Point(251, 22);
            this.applyColoMapBox.Name = "applyColoMapBox";
            this.applyColoMapBox.Size = new System.Drawing.Size(101, 17);
            this.applyColoMapBox.TabIndex = 29;
            this.applyColoMapBox.Text = "Apply color map";
            this.applyColoMapBox.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 50);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 13);
            this.label1.TabIndex = 28;
            this.label1.Text = "Display maps : ";
            // 
            // displayMapsList
            // 
            this.displayMapsList.CheckOnClick = true;
            this.displayMapsList.FormattingEnabled = true;
            this.displayMapsList.Items.AddRange(new object[] {
            "Source",
            "IntensityOn",
            "IntensityOff",
            "ColorR",
            "ColorG",
            "ColorB",
            "ColorY",
            "Orientation0",
            "Orientation45",
            "Orientation90",
            "Orientation135",
            "MotionOn",
            "MotionOff",
            "Intensity",
            "Color",
            "Orientation",
            "Motion",
            "Intensity_Prey",
            "Color_Prey",
            "Orientation_Prey",
            "Motion_Prey",
            "Interest_Predator",
            "Max point",
            "Reconstructed",
            "Blur map",
            "HeatMap",
            "Blended HeatMap",
            "Heatmap Extremums",
            "Direct Saliency Map",
            "Dynamic discovery",
            "Segmentation",
            "Feedback map"});
            this.displayMapsList.Location = new System.Drawing.Point(9, 66);
            this.displayMapsList.MultiColumn = true;
            this.displayMapsList.Name = "displayMapsList";
            this.displayMapsList.Size = new System.Drawing.Size(363, 139);
            this.displayMapsList.TabIndex = 27;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.onlyLastFrame);
            this.groupBox2.Controls.Add(this.saveDebugLogs);
            this.groupBox2.Controls.Add(this.separateImage);
            this.groupBox2.Controls.Add(this.debugFolder);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.saveDebugFrames);
            this.groupBox2.Location = new System.Drawing.Point(12, 229);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(378, 101);
            this.groupBox2.TabIndex = 30;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Debug";
            // 
            // saveDebugLogs
            // 
            this.saveDebugLogs.AutoSize = true;
            this.saveDebugLogs.Location = new System.Drawing.Point(9, 42);
            this.saveDebugLogs.Name = "saveDebugLogs";
            this.saveDebugLogs.Size = new System.Drawing.Size(106, 17);
            this.saveDebugLogs.TabIndex = 28;
            this.saveDebugLogs.Text = "Save debug logs";
            this.saveDebugLogs.UseVisualStyleBackColor = true;
            this.saveDebugLogs.CheckedChanged += new System.EventHandler(this.saveDebugLogs_CheckedChanged);
            // 
            // separateImage
            // 
            this.separateImage.AutoSize = true;
            this.separateImage.Location = new System.Drawing.Point(267, 42);
            this.separateImage.Name = "separateImage";
            this.separateImage.Size = new System.Drawing.Size(105, 17);
            this.separateImage.TabIndex = 27;
            this.separateImage.Text = "Separate images";
            this.separateImage.UseVisualStyleBackColor = true;
            // 
            // debugFolder
            // 
            this.debugFolder.Location = new System.Drawing.Point(83, 16);
            this.debugFolder.Name = "debugFolder";
            this.debugFolder.ReadOnly = true;
            this.debugFolder.Size = new System.Drawing.Size(289, 20);
            this.debugFolder.TabIndex = 26;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 19);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(71, 13);
            this.label2.TabIndex = 25;
            this.label2.Text = "Debug folder:";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.nbStepsPerFrame);
            this.groupBox3.Controls.Add(this.label13);
            this.groupBox3.Controls.Add(this.nbHeatFrames);
            this.groupBox3.Location = new System.Drawing.Point(12, 336);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(378, 54);
            this.groupBox3.TabIndex = 31;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Misc";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(177, 25);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(130, 13);
            this.label3.TabIndex = 30;
            this.label3.Text = "# of steps per video frame";
            // 
            // nbStepsPerFrame
            // 
            this.nbStepsPerFrame.Location = new System.Drawing.Point(313, 23);
            this.nbStepsPerFrame.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nbStepsPerFrame.Name = "nbStepsPerFrame";
            this.nbStepsPerFrame.Size = new System.Drawing.Size(55, 20);
            this.nbStepsPerFrame.TabIndex = 29;
            // 
            // onlyLastFrame
            // 
            this.onlyLastFrame.AutoSize = true;
            this.onlyLastFrame.Location = new System.Drawing.Point(133, 69);
            this.onlyLastFrame.Name = "onlyLastFrame";
            this.onlyLastFrame.Size = new System.Drawing.Size(95, 17);
            this.onlyLastFrame.TabIndex = 29;
            this.onlyLastFrame.Text = "Only last frame";
            this.onlyLastFrame.UseVisualStyleBackColor = true;
            // 
            // OptionsForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(401, 436);
            this.ControlBox = false;
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "OptionsForm";
            this.Text = "OptionsForm";
            ((System.ComponentModel.ISupportInitialize)(this.nbHeatFrames)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minHeatMapBlend)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nbStepsPerFrame)).EndInit();
            this.ResumeLayout(false);

        } 
        #endregion
    }
}
