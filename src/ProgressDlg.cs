/*
 * Modeless status window whose label and progress bar are public, so the caller drives them
 * directly. It has no control box and no taskbar entry, so the caller's Close is the usual way it
 * ends.
 */
using System;
using System.Windows.Forms;

namespace ReviLink2k11n
{
    /// <summary>
    /// Finestra di stato non modale: chi la usa imposta il testo di lblStatus e lo stile di progCtrl,
    /// poi la mostra con Show e la chiude a lavoro finito.
    /// </summary>
    public class ProgressDlg : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        public System.Windows.Forms.Label lblStatus;
        /// <summary>
        /// Minimum, Maximum and Style are left at the ProgressBar defaults (0, 100 and Blocks)
        /// until the caller changes them.
        /// </summary>
        public System.Windows.Forms.ProgressBar progCtrl;

        public ProgressDlg()
        {
            InitializeComponent();
        }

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
            this.lblStatus = new System.Windows.Forms.Label();
            this.progCtrl = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(12, 9);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(300, 23);
            this.lblStatus.TabIndex = 0;
            this.lblStatus.Text = "Attendere...";
            // 
            // progCtrl
            // 
            this.progCtrl.Location = new System.Drawing.Point(12, 35);
            this.progCtrl.Name = "progCtrl";
            this.progCtrl.Size = new System.Drawing.Size(300, 16);
            this.progCtrl.TabIndex = 1;
            // 
            // ProgressDlg
            // 
            this.ClientSize = new System.Drawing.Size(324, 63);
            this.ControlBox = false;
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.progCtrl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ProgressDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Revilink";
            this.ResumeLayout(false);
        }
    }
}
