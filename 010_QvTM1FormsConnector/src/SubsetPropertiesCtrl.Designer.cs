namespace QvTM1FormsConnector
{
    partial class SubsetPropertiesCtrl
    {
        private System.ComponentModel.IContainer components = null;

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
            this.RadioButtonMembers = new System.Windows.Forms.RadioButton();
            this.RadioButtonSubsets = new System.Windows.Forms.RadioButton();
            this.RadioButtonLibrary = new System.Windows.Forms.RadioButton();
            this.RadioButtonMDX = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.TabControlSubsetProperties = new TablessControl();
            this.TabPageMembers = new System.Windows.Forms.TabPage();
            this.TextBoxMembers = new System.Windows.Forms.TextBox();
            this.TabPageSubsets = new System.Windows.Forms.TabPage();
            this.TextBoxSubsets = new System.Windows.Forms.TextBox();
            this.ComboBoxSubsets = new System.Windows.Forms.ComboBox();
            this.TabPageLibrary = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.ComboBoxLibraryType = new System.Windows.Forms.ComboBox();
            this.TabPageMDX = new System.Windows.Forms.TabPage();
            this.SplitContainerMDX = new System.Windows.Forms.SplitContainer();
            this.TextBoxMDX = new System.Windows.Forms.TextBox();
            this.TextBoxMDXTest = new System.Windows.Forms.TextBox();
            this.groupBox2.SuspendLayout();
            this.TabControlSubsetProperties.SuspendLayout();
            this.TabPageMembers.SuspendLayout();
            this.TabPageSubsets.SuspendLayout();
            this.TabPageLibrary.SuspendLayout();
            this.TabPageMDX.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SplitContainerMDX)).BeginInit();
            this.SplitContainerMDX.Panel1.SuspendLayout();
            this.SplitContainerMDX.Panel2.SuspendLayout();
            this.SplitContainerMDX.SuspendLayout();
            this.SuspendLayout();
            // 
            // RadioButtonMembers
            // 
            this.RadioButtonMembers.AutoSize = true;
            this.RadioButtonMembers.Checked = true;
            this.RadioButtonMembers.Location = new System.Drawing.Point(26, 26);
            this.RadioButtonMembers.Name = "RadioButtonMembers";
            this.RadioButtonMembers.Size = new System.Drawing.Size(87, 21);
            this.RadioButtonMembers.TabIndex = 2;
            this.RadioButtonMembers.TabStop = true;
            this.RadioButtonMembers.Text = "Members";
            this.RadioButtonMembers.UseVisualStyleBackColor = true;
            this.RadioButtonMembers.CheckedChanged += new System.EventHandler(this.RadioButtonMembers_CheckedChanged);
            // 
            // RadioButtonSubsets
            // 
            this.RadioButtonSubsets.AutoSize = true;
            this.RadioButtonSubsets.Location = new System.Drawing.Point(171, 26);
            this.RadioButtonSubsets.Name = "RadioButtonSubsets";
            this.RadioButtonSubsets.Size = new System.Drawing.Size(80, 21);
            this.RadioButtonSubsets.TabIndex = 3;
            this.RadioButtonSubsets.TabStop = true;
            this.RadioButtonSubsets.Text = "Subsets";
            this.RadioButtonSubsets.UseVisualStyleBackColor = true;
            this.RadioButtonSubsets.CheckedChanged += new System.EventHandler(this.RadioButtonSubsets_CheckedChanged);
            // 
            // RadioButtonLibrary
            // 
            this.RadioButtonLibrary.AutoSize = true;
            this.RadioButtonLibrary.Location = new System.Drawing.Point(316, 26);
            this.RadioButtonLibrary.Name = "RadioButtonLibrary";
            this.RadioButtonLibrary.Size = new System.Drawing.Size(73, 21);
            this.RadioButtonLibrary.TabIndex = 4;
            this.RadioButtonLibrary.TabStop = true;
            this.RadioButtonLibrary.Text = "Library";
            this.RadioButtonLibrary.UseVisualStyleBackColor = true;
            this.RadioButtonLibrary.CheckedChanged += new System.EventHandler(this.RadioButtonLibrary_CheckedChanged);
            // 
            // RadioButtonMDX
            // 
            this.RadioButtonMDX.AutoSize = true;
            this.RadioButtonMDX.Location = new System.Drawing.Point(461, 26);
            this.RadioButtonMDX.Name = "RadioButtonMDX";
            this.RadioButtonMDX.Size = new System.Drawing.Size(99, 21);
            this.RadioButtonMDX.TabIndex = 5;
            this.RadioButtonMDX.TabStop = true;
            this.RadioButtonMDX.Text = "MDX Script";
            this.RadioButtonMDX.UseVisualStyleBackColor = true;
            this.RadioButtonMDX.CheckedChanged += new System.EventHandler(this.RadioButtonMDX_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.RadioButtonMembers);
            this.groupBox2.Controls.Add(this.RadioButtonMDX);
            this.groupBox2.Controls.Add(this.RadioButtonSubsets);
            this.groupBox2.Controls.Add(this.RadioButtonLibrary);
            this.groupBox2.Location = new System.Drawing.Point(8, 15);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(805, 57);
            this.groupBox2.TabIndex = 6;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Selection Method";
            // 
            // TabControlSubsetProperties
            // 
            this.TabControlSubsetProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TabControlSubsetProperties.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
            this.TabControlSubsetProperties.Controls.Add(this.TabPageMembers);
            this.TabControlSubsetProperties.Controls.Add(this.TabPageSubsets);
            this.TabControlSubsetProperties.Controls.Add(this.TabPageLibrary);
            this.TabControlSubsetProperties.Controls.Add(this.TabPageMDX);
            this.TabControlSubsetProperties.Location = new System.Drawing.Point(8, 89);
            this.TabControlSubsetProperties.Name = "TabControlSubsetProperties";
            this.TabControlSubsetProperties.SelectedIndex = 0;
            this.TabControlSubsetProperties.Size = new System.Drawing.Size(805, 338);
            this.TabControlSubsetProperties.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
            this.TabControlSubsetProperties.TabIndex = 1;
            this.TabControlSubsetProperties.SelectedIndexChanged += new System.EventHandler(this.TabControlSubsetProperties_SelectedIndexChanged);
            // 
            // TabPageMembers
            // 
            this.TabPageMembers.Controls.Add(this.TextBoxMembers);
            this.TabPageMembers.Location = new System.Drawing.Point(4, 28);
            this.TabPageMembers.Name = "TabPageMembers";
            this.TabPageMembers.Padding = new System.Windows.Forms.Padding(3);
            this.TabPageMembers.Size = new System.Drawing.Size(797, 306);
            this.TabPageMembers.TabIndex = 0;
            this.TabPageMembers.Text = "Members";
            this.TabPageMembers.UseVisualStyleBackColor = true;
            // 
            // TextBoxMembers
            // 
            this.TextBoxMembers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TextBoxMembers.BackColor = System.Drawing.SystemColors.Info;
            this.TextBoxMembers.Location = new System.Drawing.Point(4, 7);
            this.TextBoxMembers.Multiline = true;
            this.TextBoxMembers.Name = "TextBoxMembers";
            this.TextBoxMembers.ReadOnly = true;
            this.TextBoxMembers.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.TextBoxMembers.Size = new System.Drawing.Size(788, 296);
            this.TextBoxMembers.TabIndex = 0;
            // 
            // TabPageSubsets
            // 
            this.TabPageSubsets.Controls.Add(this.TextBoxSubsets);
            this.TabPageSubsets.Controls.Add(this.ComboBoxSubsets);
            this.TabPageSubsets.Location = new System.Drawing.Point(4, 28);
            this.TabPageSubsets.Name = "TabPageSubsets";
            this.TabPageSubsets.Padding = new System.Windows.Forms.Padding(3);
            this.TabPageSubsets.Size = new System.Drawing.Size(797, 306);
            this.TabPageSubsets.TabIndex = 1;
            this.TabPageSubsets.Text = "Subsets";
            this.TabPageSubsets.UseVisualStyleBackColor = true;
            // 
            // TextBoxSubsets
            // 
            this.TextBoxSubsets.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.TextBoxSubsets.BackColor = System.Drawing.SystemColors.Info;
            this.TextBoxSubsets.Location = new System.Drawing.Point(7, 38);
            this.TextBoxSubsets.Multiline = true;
            this.TextBoxSubsets.Name = "TextBoxSubsets";
            this.TextBoxSubsets.ReadOnly = true;
            this.TextBoxSubsets.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.TextBoxSubsets.Size = new System.Drawing.Size(784, 262);
            this.TextBoxSubsets.TabIndex = 1;
            // 
            // ComboBoxSubsets
            // 
            this.ComboBoxSubsets.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ComboBoxSubsets.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxSubsets.FormattingEnabled = true;
            this.ComboBoxSubsets.Location = new System.Drawing.Point(7, 7);
            this.ComboBoxSubsets.Name = "ComboBoxSubsets";
            this.ComboBoxSubsets.Size = new System.Drawing.Size(784, 24);
            this.ComboBoxSubsets.TabIndex = 0;
            // 
            // TabPageLibrary
            // 
            this.TabPageLibrary.Controls.Add(this.groupBox1);
            this.TabPageLibrary.Controls.Add(this.ComboBoxLibraryType);
            this.TabPageLibrary.Location = new System.Drawing.Point(4, 28);
            this.TabPageLibrary.Name = "TabPageLibrary";
            this.TabPageLibrary.Size = new System.Drawing.Size(797, 306);
            this.TabPageLibrary.TabIndex = 2;
            this.TabPageLibrary.Text = "Library";
            this.TabPageLibrary.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Location = new System.Drawing.Point(7, 38);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(787, 268);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Parameters";
            // 
            // ComboBoxLibraryType
            // 
            this.ComboBoxLibraryType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ComboBoxLibraryType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ComboBoxLibraryType.FormattingEnabled = true;
            this.ComboBoxLibraryType.Location = new System.Drawing.Point(7, 7);
            this.ComboBoxLibraryType.Name = "ComboBoxLibraryType";
            this.ComboBoxLibraryType.Size = new System.Drawing.Size(787, 24);
            this.ComboBoxLibraryType.TabIndex = 0;
            // 
            // TabPageMDX
            // 
            this.TabPageMDX.Controls.Add(this.SplitContainerMDX);
            this.TabPageMDX.Location = new System.Drawing.Point(4, 28);
            this.TabPageMDX.Name = "TabPageMDX";
            this.TabPageMDX.Size = new System.Drawing.Size(797, 306);
            this.TabPageMDX.TabIndex = 3;
            this.TabPageMDX.Text = "MDX";
            this.TabPageMDX.UseVisualStyleBackColor = true;
            // 
            // SplitContainerMDX
            // 
            this.SplitContainerMDX.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SplitContainerMDX.Location = new System.Drawing.Point(0, 0);
            this.SplitContainerMDX.Name = "SplitContainerMDX";
            this.SplitContainerMDX.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // SplitContainerMDX.Panel1
            // 
            this.SplitContainerMDX.Panel1.Controls.Add(this.TextBoxMDX);
            // 
            // SplitContainerMDX.Panel2
            // 
            this.SplitContainerMDX.Panel2.Controls.Add(this.TextBoxMDXTest);
            this.SplitContainerMDX.Panel2Collapsed = true;
            this.SplitContainerMDX.Size = new System.Drawing.Size(797, 306);
            this.SplitContainerMDX.SplitterDistance = 196;
            this.SplitContainerMDX.TabIndex = 1;
            // 
            // TextBoxMDX
            // 
            this.TextBoxMDX.BackColor = System.Drawing.SystemColors.Info;
            this.TextBoxMDX.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TextBoxMDX.Location = new System.Drawing.Point(0, 0);
            this.TextBoxMDX.Multiline = true;
            this.TextBoxMDX.Name = "TextBoxMDX";
            this.TextBoxMDX.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.TextBoxMDX.Size = new System.Drawing.Size(797, 306);
            this.TextBoxMDX.TabIndex = 0;
            this.TextBoxMDX.TextChanged += new System.EventHandler(this.TextBoxMDX_TextChanged);
            // 
            // TextBoxMDXTest
            // 
            this.TextBoxMDXTest.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TextBoxMDXTest.Location = new System.Drawing.Point(0, 0);
            this.TextBoxMDXTest.Multiline = true;
            this.TextBoxMDXTest.Name = "TextBoxMDXTest";
            this.TextBoxMDXTest.ReadOnly = true;
            this.TextBoxMDXTest.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.TextBoxMDXTest.Size = new System.Drawing.Size(150, 46);
            this.TextBoxMDXTest.TabIndex = 0;
            // 
            // SubsetPropertiesCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.TabControlSubsetProperties);
            this.Name = "SubsetPropertiesCtrl";
            this.Size = new System.Drawing.Size(822, 430);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.TabControlSubsetProperties.ResumeLayout(false);
            this.TabPageMembers.ResumeLayout(false);
            this.TabPageMembers.PerformLayout();
            this.TabPageSubsets.ResumeLayout(false);
            this.TabPageSubsets.PerformLayout();
            this.TabPageLibrary.ResumeLayout(false);
            this.TabPageMDX.ResumeLayout(false);
            this.SplitContainerMDX.Panel1.ResumeLayout(false);
            this.SplitContainerMDX.Panel1.PerformLayout();
            this.SplitContainerMDX.Panel2.ResumeLayout(false);
            this.SplitContainerMDX.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SplitContainerMDX)).EndInit();
            this.SplitContainerMDX.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TabPage TabPageMembers;
        private System.Windows.Forms.TextBox TextBoxMembers;
        private System.Windows.Forms.TabPage TabPageSubsets;
        private System.Windows.Forms.TabPage TabPageLibrary;
        private System.Windows.Forms.TabPage TabPageMDX;
        private System.Windows.Forms.TextBox TextBoxSubsets;
        private System.Windows.Forms.ComboBox ComboBoxSubsets;
        public System.Windows.Forms.ComboBox ComboBoxLibraryType;
        public System.Windows.Forms.TextBox TextBoxMDX;
        private System.Windows.Forms.RadioButton RadioButtonMembers;
        private System.Windows.Forms.RadioButton RadioButtonSubsets;
        private System.Windows.Forms.RadioButton RadioButtonLibrary;
        private System.Windows.Forms.RadioButton RadioButtonMDX;
        private TablessControl TabControlSubsetProperties;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.SplitContainer SplitContainerMDX;
        private System.Windows.Forms.TextBox TextBoxMDXTest;
        private System.Windows.Forms.GroupBox groupBox1;
    }
}
