using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using HelperLib;
using LiveForm.Properties;

namespace LiveForm
{
    partial class LiveFormPanel
    {
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // LiveForm
            // 
            this.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.Size = new System.Drawing.Size(396, 320);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
