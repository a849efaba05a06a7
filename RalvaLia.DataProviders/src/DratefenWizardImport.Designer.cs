namespace RalvaLia.DataProviders
{
  partial class DratefenWizardImport
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.grpImport = new System.Windows.Forms.GroupBox();
      this.label2 = new System.Windows.Forms.Label();
      this.lwSymbols = new System.Windows.Forms.ListView();
      this.statusStrip1 = new System.Windows.Forms.StatusStrip();
      this.StatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
      this.label1 = new System.Windows.Forms.Label();
      this.lwFidoWatch = new System.Windows.Forms.ListView();
      this.grpImport.SuspendLayout();
      this.statusStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // grpImport
      // 
      this.grpImport.Controls.Add(this.label2);
      this.grpImport.Controls.Add(this.lwSymbols);
      this.grpImport.Controls.Add(this.statusStrip1);
      this.grpImport.Controls.Add(this.label1);
      this.grpImport.Controls.Add(this.lwFidoWatch);
      this.grpImport.Location = new System.Drawing.Point(11, 9);
      this.grpImport.Name = "grpImport";
      this.grpImport.Size = new System.Drawing.Size(538, 326);
      this.grpImport.TabIndex = 4;
      this.grpImport.TabStop = false;
      this.grpImport.Text = "Import Dratefen.com Watchlist";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(284, 33);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(49, 13);
      this.label2.TabIndex = 4;
      this.label2.Text = "Symbols:";
      // 
      // lwSymbols
      // 
      this.lwSymbols.Location = new System.Drawing.Point(287, 49);
      this.lwSymbols.MultiSelect = false;
      this.lwSymbols.Name = "lwSymbols";
      this.lwSymbols.Size = new System.Drawing.Size(236, 235);
      this.lwSymbols.TabIndex = 3;
      this.lwSymbols.UseCompatibleStateImageBehavior = false;
      this.lwSymbols.View = System.Windows.Forms.View.List;
      // 
      // statusStrip1
      // 
      this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusLabel});
      this.statusStrip1.Location = new System.Drawing.Point(3, 301);
      this.statusStrip1.Name = "statusStrip1";
      this.statusStrip1.Size = new System.Drawing.Size(532, 22);
      this.statusStrip1.TabIndex = 2;
      this.statusStrip1.Text = "statusStrip1";
      // 
      // StatusLabel
      // 
      this.StatusLabel.BorderStyle = System.Windows.Forms.Border3DStyle.Raised;
      this.StatusLabel.Name = "StatusLabel";
      this.StatusLabel.Size = new System.Drawing.Size(214, 17);
      this.StatusLabel.Text = "Downloading Watchlists from Dratefen...";
      this.StatusLabel.ToolTipText = "Downloading Watchlists from Dratefen...";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(16, 33);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(168, 13);
      this.label1.TabIndex = 1;
      this.label1.Text = "Double-click to select a Watchlist:";
      // 
      // lwFidoWatch
      // 
      this.lwFidoWatch.FullRowSelect = true;
      this.lwFidoWatch.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
      this.lwFidoWatch.Location = new System.Drawing.Point(19, 49);
      this.lwFidoWatch.MultiSelect = false;
      this.lwFidoWatch.Name = "lwFidoWatch";
      this.lwFidoWatch.Size = new System.Drawing.Size(236, 235);
      this.lwFidoWatch.TabIndex = 0;
      this.lwFidoWatch.UseCompatibleStateImageBehavior = false;
      this.lwFidoWatch.View = System.Windows.Forms.View.Details;
      this.lwFidoWatch.DoubleClick += new System.EventHandler(this.lwFidoWatch_DoubleClick);
      // 
      // DratefenWizardImport
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.grpImport);
      this.Name = "DratefenWizardImport";
      this.Size = new System.Drawing.Size(560, 350);
      this.Load += new System.EventHandler(this.DratefenWizardImport_Load);
      this.VisibleChanged += new System.EventHandler(this.DratefenWizardImport_VisibleChanged);
      this.grpImport.ResumeLayout(false);
      this.grpImport.PerformLayout();
      this.statusStrip1.ResumeLayout(false);
      this.statusStrip1.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.GroupBox grpImport;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.ListView lwFidoWatch;
    private System.Windows.Forms.StatusStrip statusStrip1;
    private System.Windows.Forms.ToolStripStatusLabel StatusLabel;
    private System.Windows.Forms.ListView lwSymbols;
    private System.Windows.Forms.Label label2;
  }
}
