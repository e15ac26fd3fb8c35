namespace LiveForm
{
    partial class LiveFormToolStripMenu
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LiveFormToolStripMenu));
            this.tSSBNewControl = new System.Windows.Forms.ToolStripSplitButton();
            this.tSBDelete = new System.Windows.Forms.ToolStripButton();
            this.tSBCopySize = new System.Windows.Forms.ToolStripButton();
            this.tSSBGrid = new System.Windows.Forms.ToolStripSplitButton();
            this.tSMItAutoAlign = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tSMtsizeInPixels = new System.Windows.Forms.ToolStripMenuItem();
            this.tSTBGridSize = new System.Windows.Forms.ToolStripTextBox();
            this.SuspendLayout();
            // 
            // tSSBNewControl
            // 
            this.tSSBNewControl.Image = ((System.Drawing.Image)(resources.GetObject("tSSBNewControl.Image")));
            this.tSSBNewControl.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tSSBNewControl.Name = "tSSBNewControl";
            this.tSSBNewControl.Size = new System.Drawing.Size(61, 22);
            this.tSSBNewControl.Text = "new";
            // 
            // tSBDelete
            // 
            this.tSBDelete.Image = ((System.Drawing.Image)(resources.GetObject("tSBDelete.Image")));
            this.tSBDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tSBDelete.Name = "tSBDelete";
            this.tSBDelete.Size = new System.Drawing.Size(59, 22);
            this.tSBDelete.Text = "delete";
            // 
            // tSBCopySize
            // 
            this.tSBCopySize.Image = ((System.Drawing.Image)(resources.GetObject("tSBCopySize.Image")));
            this.tSBCopySize.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tSBCopySize.Name = "tSBCopySize";
            this.tSBCopySize.Size = new System.Drawing.Size(75, 22);
            this.tSBCopySize.Text = "copy size";
            // 
            // tSSBGrid
            // 
            this.tSSBGrid.BackColor = System.Drawing.SystemColors.Control;
            this.tSSBGrid.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.tSSBGrid.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tSMItAutoAlign,
            this.toolStripSeparator1,
            this.tSMtsizeInPixels,
            this.tSTBGridSize});
            this.tSSBGrid.Image = ((System.Drawing.Image)(resources.GetObject("tSSBGrid.Image")));
            this.tSSBGrid.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tSSBGrid.Name = "tSSBGrid";
            this.tSSBGrid.Size = new System.Drawing.Size(60, 22);
            this.tSSBGrid.Text = "grid";
            // 
            // tSMItAutoAlign
            // 
            this.tSMItAutoAlign.Image = ((System.Drawing.Image)(resources.GetObject("tSMItAutoAlign.Image")));
            this.tSMItAutoAlign.Name = "tSMItAutoAlign";
            this.tSMItAutoAlign.Size = new System.Drawing.Size(141, 22);
            this.tSMItAutoAlign.Text = "auto align";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(138, 6);
            // 
            // tSMtsizeInPixels
            // 
            this.tSMtsizeInPixels.Image = ((System.Drawing.Image)(resources.GetObject("tSMtsizeInPixels.Image")));
            this.tSMtsizeInPixels.Name = "tSMtsizeInPixels";
            this.tSMtsizeInPixels.Size = new System.Drawing.Size(141, 22);
            this.tSMtsizeInPixels.Text = "size in pixels:";
            // 
            // tSTBGridSize
            // 
            this.tSTBGridSize.Name = "tSTBGridSize";
            this.tSTBGridSize.Size = new System.Drawing.Size(50, 23);
            this.tSTBGridSize.Text = "15";
            // 
            // LiveFormToolStripMenu
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tSSBNewControl,
            this.tSBDelete,
            this.tSBCopySize,
            this.tSSBGrid});
            this.Size = new System.Drawing.Size(319, 25);
            this.TabIndex = 1;
            this.VisibleChanged += new System.EventHandler(this.LiveFormToolStripMenuVisibleChanged);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ToolStripSplitButton tSSBNewControl;
        private System.Windows.Forms.ToolStripButton tSBDelete;
        private System.Windows.Forms.ToolStripButton tSBCopySize;
        private System.Windows.Forms.ToolStripSplitButton tSSBGrid;
        private System.Windows.Forms.ToolStripMenuItem tSMItAutoAlign;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem tSMtsizeInPixels;
        private System.Windows.Forms.ToolStripTextBox tSTBGridSize;
    }
}
