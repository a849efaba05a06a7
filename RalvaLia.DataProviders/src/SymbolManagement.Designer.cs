namespace RalvaLia.DataProviders
{
    partial class SymbolManagement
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.pnlRelocate = new System.Windows.Forms.Panel();
            this.btnFindFolder = new System.Windows.Forms.Button();
            this.txbxDataLocation = new System.Windows.Forms.TextBox();
            this.cbRelocateData = new System.Windows.Forms.CheckBox();
            this.SymQuarActions = new System.Windows.Forms.GroupBox();
            this.pnlChangeSymbol = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.SymQuarNewSym = new System.Windows.Forms.TextBox();
            this.SymQuarOldSym = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.SymQuarChangeSym = new System.Windows.Forms.Button();
            this.pnlErrorCount = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.SymQuarErrorNum = new System.Windows.Forms.NumericUpDown();
            this.pnlRestoreSymbols = new System.Windows.Forms.Panel();
            this.SymQuarRestoreSym = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.pnlDeleteSymbols = new System.Windows.Forms.Panel();
            this.SymQuarDeleteSym = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SymQuar = new System.Windows.Forms.GroupBox();
            this.SymQuarListView = new System.Windows.Forms.ListView();
            this.SymQuarSymList = new System.Windows.Forms.ColumnHeader();
            this.SymlQuarLabel = new System.Windows.Forms.Label();
            this.QuarantineEnabledCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.pnlRelocate.SuspendLayout();
            this.SymQuarActions.SuspendLayout();
            this.pnlChangeSymbol.SuspendLayout();
            this.pnlErrorCount.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SymQuarErrorNum)).BeginInit();
            this.pnlRestoreSymbols.SuspendLayout();
            this.pnlDeleteSymbols.SuspendLayout();
            this.SymQuar.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlRelocate
            // 
            this.pnlRelocate.Controls.Add(this.btnFindFolder);
            this.pnlRelocate.Controls.Add(this.txbxDataLocation);
            this.pnlRelocate.Controls.Add(this.cbRelocateData);
            this.pnlRelocate.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlRelocate.Location = new System.Drawing.Point(0, 314);
            this.pnlRelocate.Name = "pnlRelocate";
            this.pnlRelocate.Size = new System.Drawing.Size(606, 47);
            this.pnlRelocate.TabIndex = 3;
            this.pnlRelocate.Enter += new System.EventHandler(this.panel1_Enter);
            // 
            // btnFindFolder
            // 
            this.btnFindFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnFindFolder.AutoEllipsis = true;
            this.btnFindFolder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnFindFolder.Location = new System.Drawing.Point(571, 9);
            this.btnFindFolder.Name = "btnFindFolder";
            this.btnFindFolder.Size = new System.Drawing.Size(20, 20);
            this.btnFindFolder.TabIndex = 2;
            this.btnFindFolder.Text = ".......";
            this.btnFindFolder.UseVisualStyleBackColor = false;
            this.btnFindFolder.Visible = false;
            this.btnFindFolder.Click += new System.EventHandler(this.btnFindFolder_Click);
            // 
            // txbxDataLocation
            // 
            this.txbxDataLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.txbxDataLocation.Enabled = false;
            this.txbxDataLocation.Location = new System.Drawing.Point(110, 10);
            this.txbxDataLocation.Name = "txbxDataLocation";
            this.txbxDataLocation.Size = new System.Drawing.Size(459, 20);
            this.txbxDataLocation.TabIndex = 1;
            this.txbxDataLocation.WordWrap = false;
            this.txbxDataLocation.TextChanged += new System.EventHandler(this.txbxDataLocation_TextChanged);
            this.txbxDataLocation.Leave += new System.EventHandler(this.txbxDataLocation_Leave);
            this.txbxDataLocation.Enter += new System.EventHandler(this.txbxDataLocation_Enter);
            // 
            // cbRelocateData
            // 
            this.cbRelocateData.AutoSize = true;
            this.cbRelocateData.Location = new System.Drawing.Point(9, 12);
            this.cbRelocateData.Name = "cbRelocateData";
            this.cbRelocateData.Size = new System.Drawing.Size(95, 17);
            this.cbRelocateData.TabIndex = 0;
            this.cbRelocateData.Text = "Relocate Data";
            this.cbRelocateData.UseVisualStyleBackColor = true;
            this.cbRelocateData.CheckedChanged += new System.EventHandler(this.cbRelocateData_CheckedChanged);
            // 
            // SymQuarActions
            // 
            this.SymQuarActions.Controls.Add(this.pnlChangeSymbol);
            this.SymQuarActions.Controls.Add(this.pnlErrorCount);
            this.SymQuarActions.Controls.Add(this.pnlRestoreSymbols);
            this.SymQuarActions.Controls.Add(this.pnlDeleteSymbols);
            this.SymQuarActions.Dock = System.Windows.Forms.DockStyle.Right;
            this.SymQuarActions.Location = new System.Drawing.Point(358, 35);
            this.SymQuarActions.Name = "SymQuarActions";
            this.SymQuarActions.Size = new System.Drawing.Size(245, 276);
            this.SymQuarActions.TabIndex = 1;
            this.SymQuarActions.TabStop = false;
            this.SymQuarActions.Text = "Actions";
            // 
            // pnlChangeSymbol
            // 
            this.pnlChangeSymbol.Controls.Add(this.label6);
            this.pnlChangeSymbol.Controls.Add(this.label4);
            this.pnlChangeSymbol.Controls.Add(this.SymQuarNewSym);
            this.pnlChangeSymbol.Controls.Add(this.SymQuarOldSym);
            this.pnlChangeSymbol.Controls.Add(this.label5);
            this.pnlChangeSymbol.Controls.Add(this.SymQuarChangeSym);
            this.pnlChangeSymbol.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlChangeSymbol.Location = new System.Drawing.Point(3, 174);
            this.pnlChangeSymbol.Name = "pnlChangeSymbol";
            this.pnlChangeSymbol.Size = new System.Drawing.Size(239, 99);
            this.pnlChangeSymbol.TabIndex = 12;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(132, 50);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(20, 13);
            this.label6.TabIndex = 15;
            this.label6.Text = "To";
            // 
            // label4
            // 
            this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.label4.Location = new System.Drawing.Point(3, 3);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(221, 44);
            this.label4.TabIndex = 6;
            this.label4.Text = "Change a symbol to a valid new symbol.  Change will impact all DataSets that contain the old symbol.";
            // 
            // SymQuarNewSym
            // 
            this.SymQuarNewSym.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.SymQuarNewSym.Enabled = false;
            this.SymQuarNewSym.Location = new System.Drawing.Point(152, 48);
            this.SymQuarNewSym.Name = "SymQuarNewSym";
            this.SymQuarNewSym.Size = new System.Drawing.Size(81, 20);
            this.SymQuarNewSym.TabIndex = 14;
            // 
            // SymQuarOldSym
            // 
            this.SymQuarOldSym.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.SymQuarOldSym.Location = new System.Drawing.Point(49, 48);
            this.SymQuarOldSym.Name = "SymQuarOldSym";
            this.SymQuarOldSym.Size = new System.Drawing.Size(81, 20);
            this.SymQuarOldSym.TabIndex = 13;
            this.SymQuarOldSym.TextChanged += new System.EventHandler(this.SymQuarOldSym_TextChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(5, 50);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(44, 13);
            this.label5.TabIndex = 12;
            this.label5.Text = "Change";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // SymQuarChangeSym
            // 
            this.SymQuarChangeSym.Enabled = false;
            this.SymQuarChangeSym.Location = new System.Drawing.Point(6, 72);
            this.SymQuarChangeSym.Name = "SymQuarChangeSym";
            this.SymQuarChangeSym.Size = new System.Drawing.Size(230, 23);
            this.SymQuarChangeSym.TabIndex = 11;
            this.SymQuarChangeSym.Text = "Change Symbol";
            this.SymQuarChangeSym.UseVisualStyleBackColor = true;
            this.SymQuarChangeSym.Click += new System.EventHandler(this.SymQuarChangeSym_Click);
            // 
            // pnlErrorCount
            // 
            this.pnlErrorCount.Controls.Add(this.label3);
            this.pnlErrorCount.Controls.Add(this.SymQuarErrorNum);
            this.pnlErrorCount.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlErrorCount.Location = new System.Drawing.Point(3, 141);
            this.pnlErrorCount.Name = "pnlErrorCount";
            this.pnlErrorCount.Size = new System.Drawing.Size(239, 33);
            this.pnlErrorCount.TabIndex = 13;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(44, 10);
            this.label3.Margin = new System.Windows.Forms.Padding(0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(132, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Error(s) Before Quarantine.";
            // 
            // SymQuarErrorNum
            // 
            this.SymQuarErrorNum.Location = new System.Drawing.Point(9, 6);
            this.SymQuarErrorNum.Name = "SymQuarErrorNum";
            this.SymQuarErrorNum.Size = new System.Drawing.Size(32, 20);
            this.SymQuarErrorNum.TabIndex = 4;
            this.SymQuarErrorNum.ValueChanged += new System.EventHandler(this.SymQuarErrorNum_ValueChanged);
            // 
            // pnlRestoreSymbols
            // 
            this.pnlRestoreSymbols.Controls.Add(this.SymQuarRestoreSym);
            this.pnlRestoreSymbols.Controls.Add(this.label2);
            this.pnlRestoreSymbols.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlRestoreSymbols.Location = new System.Drawing.Point(3, 78);
            this.pnlRestoreSymbols.Name = "pnlRestoreSymbols";
            this.pnlRestoreSymbols.Size = new System.Drawing.Size(239, 63);
            this.pnlRestoreSymbols.TabIndex = 14;
            // 
            // SymQuarRestoreSym
            // 
            this.SymQuarRestoreSym.Enabled = false;
            this.SymQuarRestoreSym.Location = new System.Drawing.Point(6, 3);
            this.SymQuarRestoreSym.Name = "SymQuarRestoreSym";
            this.SymQuarRestoreSym.Size = new System.Drawing.Size(230, 23);
            this.SymQuarRestoreSym.TabIndex = 2;
            this.SymQuarRestoreSym.Text = "Restore Symbol(s)";
            this.SymQuarRestoreSym.UseVisualStyleBackColor = true;
            this.SymQuarRestoreSym.Click += new System.EventHandler(this.SymQuarRestoreSym_Click);
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.Location = new System.Drawing.Point(3, 29);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(221, 30);
            this.label2.TabIndex = 3;
            this.label2.Text = "Restore the selected symbol(s) so they will participate in Dratefen Data Updates again.";
            // 
            // pnlDeleteSymbols
            // 
            this.pnlDeleteSymbols.Controls.Add(this.SymQuarDeleteSym);
            this.pnlDeleteSymbols.Controls.Add(this.label1);
            this.pnlDeleteSymbols.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlDeleteSymbols.Location = new System.Drawing.Point(3, 16);
            this.pnlDeleteSymbols.Name = "pnlDeleteSymbols";
            this.pnlDeleteSymbols.Size = new System.Drawing.Size(239, 62);
            this.pnlDeleteSymbols.TabIndex = 15;
            // 
            // SymQuarDeleteSym
            // 
            this.SymQuarDeleteSym.Enabled = false;
            this.SymQuarDeleteSym.Location = new System.Drawing.Point(6, 3);
            this.SymQuarDeleteSym.Name = "SymQuarDeleteSym";
            this.SymQuarDeleteSym.Size = new System.Drawing.Size(230, 23);
            this.SymQuarDeleteSym.TabIndex = 0;
            this.SymQuarDeleteSym.Text = "Delete Symbol(s)";
            this.SymQuarDeleteSym.UseVisualStyleBackColor = true;
            this.SymQuarDeleteSym.Click += new System.EventHandler(this.SymQuarDeleteSym_Click);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Location = new System.Drawing.Point(3, 29);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(224, 29);
            this.label1.TabIndex = 1;
            this.label1.Text = "Deletes the data for these symbols, and remove them from any DataSets.";
            // 
            // SymQuar
            // 
            this.SymQuar.Controls.Add(this.SymQuarListView);
            this.SymQuar.Controls.Add(this.SymlQuarLabel);
            this.SymQuar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SymQuar.Location = new System.Drawing.Point(3, 35);
            this.SymQuar.Name = "SymQuar";
            this.SymQuar.Size = new System.Drawing.Size(355, 276);
            this.SymQuar.TabIndex = 0;
            this.SymQuar.TabStop = false;
            this.SymQuar.Text = "Symbol Quarantine";
            // 
            // SymQuarListView
            // 
            this.SymQuarListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.SymQuarSymList});
            this.SymQuarListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SymQuarListView.Location = new System.Drawing.Point(3, 68);
            this.SymQuarListView.Name = "SymQuarListView";
            this.SymQuarListView.Size = new System.Drawing.Size(349, 205);
            this.SymQuarListView.TabIndex = 1;
            this.SymQuarListView.UseCompatibleStateImageBehavior = false;
            this.SymQuarListView.View = System.Windows.Forms.View.Details;
            this.SymQuarListView.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.SymQuarListView_ItemSelectionChanged);
            // 
            // SymQuarSymList
            // 
            this.SymQuarSymList.Text = "Symbol";
            this.SymQuarSymList.Width = 342;
            // 
            // SymlQuarLabel
            // 
            this.SymlQuarLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.SymlQuarLabel.Location = new System.Drawing.Point(3, 16);
            this.SymlQuarLabel.Name = "SymlQuarLabel";
            this.SymlQuarLabel.Size = new System.Drawing.Size(349, 52);
            this.SymlQuarLabel.TabIndex = 0;
            this.SymlQuarLabel.Text = "The following symbols have experienced data update errors and will not be updated during your Dratefen data updates.";
            // 
            // QuarantineEnabledCheckBox
            // 
            this.QuarantineEnabledCheckBox.AutoSize = true;
            this.QuarantineEnabledCheckBox.Location = new System.Drawing.Point(6, -1);
            this.QuarantineEnabledCheckBox.Name = "QuarantineEnabledCheckBox";
            this.QuarantineEnabledCheckBox.Size = new System.Drawing.Size(165, 17);
            this.QuarantineEnabledCheckBox.TabIndex = 2;
            this.QuarantineEnabledCheckBox.Text = "Turn on Symbol Management";
            this.QuarantineEnabledCheckBox.UseVisualStyleBackColor = true;
            this.QuarantineEnabledCheckBox.CheckedChanged += new System.EventHandler(this.QuarantineEnabledCheckBox_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.AutoSize = true;
            this.groupBox1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBox1.Controls.Add(this.SymQuar);
            this.groupBox1.Controls.Add(this.SymQuarActions);
            this.groupBox1.Controls.Add(this.panel1);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.groupBox1.Size = new System.Drawing.Size(606, 314);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.QuarantineEnabledCheckBox);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(3, 13);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(600, 22);
            this.panel1.TabIndex = 3;
            // 
            // folderBrowserDialog1
            // 
            this.folderBrowserDialog1.Description = "Select New Data Location";
            // 
            // SymbolManagement
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.pnlRelocate);
            this.Name = "SymbolManagement";
            this.Size = new System.Drawing.Size(606, 361);
            this.Tag = "Dratefen Data";
            this.VisibleChanged += new System.EventHandler(this.SymbolManagement_VisibleChanged);
            this.pnlRelocate.ResumeLayout(false);
            this.pnlRelocate.PerformLayout();
            this.SymQuarActions.ResumeLayout(false);
            this.pnlChangeSymbol.ResumeLayout(false);
            this.pnlChangeSymbol.PerformLayout();
            this.pnlErrorCount.ResumeLayout(false);
            this.pnlErrorCount.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SymQuarErrorNum)).EndInit();
            this.pnlRestoreSymbols.ResumeLayout(false);
            this.pnlDeleteSymbols.ResumeLayout(false);
            this.SymQuar.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Panel pnlRelocate;
        private System.Windows.Forms.GroupBox SymQuarActions;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown SymQuarErrorNum;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button SymQuarRestoreSym;
        private System.Windows.Forms.GroupBox SymQuar;
        private System.Windows.Forms.ListView SymQuarListView;
        private System.Windows.Forms.ColumnHeader SymQuarSymList;
        private System.Windows.Forms.Label SymlQuarLabel;
        private System.Windows.Forms.CheckBox QuarantineEnabledCheckBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txbxDataLocation;
        private System.Windows.Forms.CheckBox cbRelocateData;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Button btnFindFolder;
        private System.Windows.Forms.Panel pnlChangeSymbol;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox SymQuarNewSym;
        private System.Windows.Forms.TextBox SymQuarOldSym;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button SymQuarChangeSym;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button SymQuarDeleteSym;
        private System.Windows.Forms.Panel pnlDeleteSymbols;
        private System.Windows.Forms.Panel pnlRestoreSymbols;
        private System.Windows.Forms.Panel pnlErrorCount;
        private System.Windows.Forms.Panel panel1;
    }
}
