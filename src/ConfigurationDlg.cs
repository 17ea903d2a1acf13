/*
 * Dialog for editing three parameter names, which it loads through CSGlobals.GetConfigParam when
 * the form opens and writes back through CSGlobals.SetConfigParam. OK closes the form only when
 * SetConfigParam returns true, while Annulla already carries DialogResult.Cancel. AcceptButton and
 * CancelButton tie Enter to OK and Esc to Annulla.
 */
using System;
using System.Windows.Forms;

namespace ReviLink2k11n
{
    /// <summary>
    /// Opzioni di configurazione: i nomi dei parametri di famiglia, di elemento e di costo. OK li salva
    /// nel registro e chiude con DialogResult.OK; Annulla chiude senza salvare.
    /// </summary>
    public class ConfigurationDlg : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblFamiglia;
        private System.Windows.Forms.Label lblElemento;
        private System.Windows.Forms.Label lblCosto;
        private System.Windows.Forms.TextBox txtFamiglia;
        private System.Windows.Forms.TextBox txtElemento;
        private System.Windows.Forms.TextBox txtCosto;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnAnnulla;

        public ConfigurationDlg()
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

        private void ConfigurationDlg_Load(object sender, EventArgs e)
        {
            // Whatever GetConfigParam leaves in these three strings goes straight into the boxes,
            // so a value it does not set shows as blank.
            string strFamiglia = "", strElemento = "", strCosto = "";
            CSGlobals.GetConfigParam(ref strFamiglia, ref strElemento, ref strCosto);
            txtFamiglia.Text = strFamiglia;
            txtElemento.Text = strElemento;
            txtCosto.Text = strCosto;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // When SetConfigParam returns false, the dialog stays open with the typed texts and no
            // DialogResult, so the user can retry or press Annulla.
            if (CSGlobals.SetConfigParam(txtFamiglia.Text, txtElemento.Text, txtCosto.Text))
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void InitializeComponent()
        {
            this.lblFamiglia = new System.Windows.Forms.Label();
            this.lblElemento = new System.Windows.Forms.Label();
            this.lblCosto = new System.Windows.Forms.Label();
            this.txtFamiglia = new System.Windows.Forms.TextBox();
            this.txtElemento = new System.Windows.Forms.TextBox();
            this.txtCosto = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnAnnulla = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblFamiglia
            // 
            this.lblFamiglia.Location = new System.Drawing.Point(12, 15);
            this.lblFamiglia.Name = "lblFamiglia";
            this.lblFamiglia.Size = new System.Drawing.Size(160, 20);
            this.lblFamiglia.TabIndex = 0;
            this.lblFamiglia.Text = "Parametro di famiglia:";
            // 
            // txtFamiglia
            // 
            this.txtFamiglia.Location = new System.Drawing.Point(178, 12);
            this.txtFamiglia.Name = "txtFamiglia";
            this.txtFamiglia.Size = new System.Drawing.Size(180, 20);
            this.txtFamiglia.TabIndex = 1;
            // 
            // lblElemento
            // 
            this.lblElemento.Location = new System.Drawing.Point(12, 41);
            this.lblElemento.Name = "lblElemento";
            this.lblElemento.Size = new System.Drawing.Size(160, 20);
            this.lblElemento.TabIndex = 2;
            this.lblElemento.Text = "Parametro di elemento:";
            // 
            // txtElemento
            // 
            this.txtElemento.Location = new System.Drawing.Point(178, 38);
            this.txtElemento.Name = "txtElemento";
            this.txtElemento.Size = new System.Drawing.Size(180, 20);
            this.txtElemento.TabIndex = 3;
            // 
            // lblCosto
            // 
            this.lblCosto.Location = new System.Drawing.Point(12, 67);
            this.lblCosto.Name = "lblCosto";
            this.lblCosto.Size = new System.Drawing.Size(160, 20);
            this.lblCosto.TabIndex = 4;
            this.lblCosto.Text = "Parametro di costo:";
            // 
            // txtCosto
            // 
            this.txtCosto.Location = new System.Drawing.Point(178, 64);
            this.txtCosto.Name = "txtCosto";
            this.txtCosto.Size = new System.Drawing.Size(180, 20);
            this.txtCosto.TabIndex = 5;
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(202, 100);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 6;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnAnnulla
            // 
            this.btnAnnulla.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnAnnulla.Location = new System.Drawing.Point(283, 100);
            this.btnAnnulla.Name = "btnAnnulla";
            this.btnAnnulla.Size = new System.Drawing.Size(75, 23);
            this.btnAnnulla.TabIndex = 7;
            this.btnAnnulla.Text = "Annulla";
            this.btnAnnulla.UseVisualStyleBackColor = true;
            // 
            // ConfigurationDlg
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnAnnulla;
            this.ClientSize = new System.Drawing.Size(370, 135);
            this.Controls.Add(this.lblFamiglia);
            this.Controls.Add(this.txtFamiglia);
            this.Controls.Add(this.lblElemento);
            this.Controls.Add(this.txtElemento);
            this.Controls.Add(this.lblCosto);
            this.Controls.Add(this.txtCosto);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnAnnulla);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigurationDlg";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Configurazione Revilink";
            this.Load += new System.EventHandler(this.ConfigurationDlg_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
