/*
 * Shows a Revit dialog that lists drawing elements linked to Mosaico data, filtered by the kinds
 * of data attached: articoli, capitolati, sicurezza and manutenzione. Checking a filter rebuilds
 * the grid through ReloadElements, which reads the document cache or, when "no data" is checked,
 * scans the whole document. Each row carries a composed icon strip built by GetBitmapFor from four
 * icons loaded when the dialog is shown. Selecting rows mirrors the selection into Revit, and
 * Cancel puts back the selection captured at construction. The bSkipUpdate flag is shared by the
 * handlers so that bulk changes to the checklist or the rows do not trigger reloads or selection
 * pushes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.IO;

namespace ReviLink2k11n
{
    /// <summary>
    /// Modal form whose state lives in the grid rows, the four shared icon bitmaps and the Revit
    /// selection saved when it is built; the caller can read _ClearedRevitElements after it closes.
    /// </summary>
    public class MosAssocedElemsDlg : System.Windows.Forms.Form
    {
        /// <summary>
        /// Positions of the filter items in ListBoxFiltri and of the matching slots in the bool[5]
        /// filter array; they must follow the order of the strings added to the checklist.
        /// </summary>
        const int nIndexNoData = 0;
        const int nIndexArts = 1;
        const int nIndexCaps = 2;
        const int nIndexSics = 3;
        const int nIndexMans = 4;

        /// <summary>
        /// Designer container disposed in Dispose; null unless the designer adds components to it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Button bntAnnulla;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.CheckedListBox ListBoxFiltri;
        /// <summary>
        /// Grid columns by index: 0 hidden unique id read back on selection, 1 display name used
        /// for sorting, 2 to 5 hidden flags for the four data kinds, 6 the icon strip that
        /// RemoveAllRows disposes.
        /// </summary>
        private System.Windows.Forms.DataGridView dataGridElementi;
        private System.Windows.Forms.DataGridViewTextBoxColumn colIdElem;
        private System.Windows.Forms.DataGridViewTextBoxColumn colNomeElem;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colHasArts;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colHasCap;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colHasSic;
        private System.Windows.Forms.DataGridViewCheckBoxColumn colHasMan;
        private System.Windows.Forms.DataGridViewImageColumn colImages;
        private System.Windows.Forms.Button btnEliminaTutti;

        /// <summary>
        /// Frees designer components when disposing; the row bitmaps and shared icons are freed
        /// separately in FormClosed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a split panel with the filter checklist on the left and the
        /// read-only, full-row-select grid on the right, over a button row whose Ok and Cancel
        /// buttons close the form with a DialogResult.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.bntAnnulla = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnEliminaTutti = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.ListBoxFiltri = new System.Windows.Forms.CheckedListBox();
            this.dataGridElementi = new System.Windows.Forms.DataGridView();
            this.colIdElem = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colNomeElem = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colHasArts = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colHasCap = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colHasSic = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colHasMan = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.colImages = new System.Windows.Forms.DataGridViewImageColumn();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridElementi)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.splitContainer1, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(716, 447);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel2.AutoSize = true;
            this.tableLayoutPanel2.ColumnCount = 5;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.bntAnnulla, 4, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnOk, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnEliminaTutti, 0, 0);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(429, 415);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel2.Size = new System.Drawing.Size(284, 29);
            this.tableLayoutPanel2.TabIndex = 3;
            // 
            // bntAnnulla
            // 
            this.bntAnnulla.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bntAnnulla.Location = new System.Drawing.Point(206, 3);
            this.bntAnnulla.Name = "bntAnnulla";
            this.bntAnnulla.Size = new System.Drawing.Size(75, 23);
            this.bntAnnulla.TabIndex = 0;
            this.bntAnnulla.Text = "Chiudi";
            this.bntAnnulla.UseVisualStyleBackColor = true;
            this.bntAnnulla.Click += new System.EventHandler(this.bntAnnulla_Click);
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(115, 3);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "Seleziona";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // btnEliminaTutti
            // 
            this.btnEliminaTutti.Location = new System.Drawing.Point(3, 3);
            this.btnEliminaTutti.Name = "btnEliminaTutti";
            this.btnEliminaTutti.Size = new System.Drawing.Size(96, 23);
            this.btnEliminaTutti.TabIndex = 2;
            this.btnEliminaTutti.Text = "Elimina Tutti...";
            this.btnEliminaTutti.UseVisualStyleBackColor = true;
            this.btnEliminaTutti.Click += new System.EventHandler(this.btnEliminaTutti_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(3, 3);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.ListBoxFiltri);
            this.splitContainer1.Panel2.Controls.Add(this.dataGridElementi);
            this.splitContainer1.Size = new System.Drawing.Size(710, 406);
            this.splitContainer1.SplitterDistance = 147;
            this.splitContainer1.TabIndex = 4;
            // 
            // ListBoxFiltri
            // 
            this.ListBoxFiltri.CheckOnClick = true;
            this.ListBoxFiltri.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ListBoxFiltri.FormattingEnabled = true;
            this.ListBoxFiltri.IntegralHeight = false;
            this.ListBoxFiltri.Items.AddRange(new object[] {
            "Elementi senza dati",
            "Elementi con articoli",
            "Elementi con capitolati",
            "Elementi con sicurezza",
            "Elementi con manutenzione"});
            this.ListBoxFiltri.Location = new System.Drawing.Point(0, 0);
            this.ListBoxFiltri.Name = "ListBoxFiltri";
            this.ListBoxFiltri.Size = new System.Drawing.Size(147, 406);
            this.ListBoxFiltri.TabIndex = 1;
            this.ListBoxFiltri.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.ListBoxFiltri_ItemCheck);
            // 
            // dataGridElementi
            // 
            this.dataGridElementi.AllowUserToAddRows = false;
            this.dataGridElementi.AllowUserToDeleteRows = false;
            this.dataGridElementi.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridElementi.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridElementi.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colIdElem,
            this.colNomeElem,
            this.colHasArts,
            this.colHasCap,
            this.colHasSic,
            this.colHasMan,
            this.colImages});
            this.dataGridElementi.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridElementi.Location = new System.Drawing.Point(0, 0);
            this.dataGridElementi.Name = "dataGridElementi";
            this.dataGridElementi.ReadOnly = true;
            this.dataGridElementi.RowHeadersWidth = 20;
            this.dataGridElementi.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridElementi.Size = new System.Drawing.Size(559, 406);
            this.dataGridElementi.TabIndex = 3;
            this.dataGridElementi.SelectionChanged += new System.EventHandler(this.dataGridElementi_SelectionChanged);
            // 
            // colIdElem
            // 
            this.colIdElem.FillWeight = 1F;
            this.colIdElem.HeaderText = "Id";
            this.colIdElem.MinimumWidth = 2;
            this.colIdElem.Name = "colIdElem";
            this.colIdElem.ReadOnly = true;
            this.colIdElem.Visible = false;
            // 
            // colNomeElem
            // 
            this.colNomeElem.FillWeight = 45.33229F;
            this.colNomeElem.HeaderText = "Elemento";
            this.colNomeElem.Name = "colNomeElem";
            this.colNomeElem.ReadOnly = true;
            // 
            // colHasArts
            // 
            this.colHasArts.HeaderText = "Articoli";
            this.colHasArts.Name = "colHasArts";
            this.colHasArts.ReadOnly = true;
            this.colHasArts.ToolTipText = "Ha articoli associati?";
            this.colHasArts.Visible = false;
            // 
            // colHasCap
            // 
            this.colHasCap.FillWeight = 32.65504F;
            this.colHasCap.HeaderText = "Capitolati";
            this.colHasCap.Name = "colHasCap";
            this.colHasCap.ReadOnly = true;
            this.colHasCap.ToolTipText = "Ha capitolati associati?";
            this.colHasCap.Visible = false;
            // 
            // colHasSic
            // 
            this.colHasSic.FillWeight = 32.65504F;
            this.colHasSic.HeaderText = "Sicurezza";
            this.colHasSic.Name = "colHasSic";
            this.colHasSic.ReadOnly = true;
            this.colHasSic.ToolTipText = "Ha sicurezza associata?";
            this.colHasSic.Visible = false;
            // 
            // colHasMan
            // 
            this.colHasMan.FillWeight = 32.65504F;
            this.colHasMan.HeaderText = "Manutenzione";
            this.colHasMan.Name = "colHasMan";
            this.colHasMan.ReadOnly = true;
            this.colHasMan.ToolTipText = "Ha manutenzione associata?";
            this.colHasMan.Visible = false;
            // 
            // colImages
            // 
            this.colImages.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.colImages.FillWeight = 21.81403F;
            this.colImages.HeaderText = "Dati Mosaico";
            this.colImages.MinimumWidth = 80;
            this.colImages.Name = "colImages";
            this.colImages.ReadOnly = true;
            this.colImages.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colImages.ToolTipText = "Dati Associati";
            this.colImages.Width = 80;
            // 
            // MosAssocedElemsDlg
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.bntAnnulla;
            this.ClientSize = new System.Drawing.Size(716, 447);
            this.Controls.Add(this.tableLayoutPanel1);
            this.MinimumSize = new System.Drawing.Size(543, 255);
            this.Name = "MosAssocedElemsDlg";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Elementi del disegno collegati a Mosaico";
            this.Shown += new System.EventHandler(this.MosAssocedElemsDlg_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MosAssocedElemsDlg_FormClosed);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridElementi)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Layout has to exist before the column order can be reset, and the current Revit
        /// selection is stored so Cancel can restore it after row clicks have replaced it.
        /// </summary>
        public MosAssocedElemsDlg()
        {
            InitializeComponent();

            // Read before any grid selection event can overwrite the Revit selection.
            _oldSelectedElementSet = CSGlobals.UIRevitDoc.Selection.Elements;

            // Reset default Columns sort
            dataGridElementi.Columns[0].DisplayIndex = 0;
            dataGridElementi.Columns[1].DisplayIndex = 1;
            dataGridElementi.Columns[2].DisplayIndex = 2;
            dataGridElementi.Columns[3].DisplayIndex = 3;
            dataGridElementi.Columns[4].DisplayIndex = 4;
            dataGridElementi.Columns[5].DisplayIndex = 5;
            dataGridElementi.Columns[6].DisplayIndex = 6;
        }


        /// <summary>
        /// Icons of the four data kinds, loaded in Shown and composed side by side by GetBitmapFor;
        /// any of them stays null if its file fails to load.
        /// </summary>
        private Bitmap bitmapArts = null;
        private Bitmap bitmapCaps = null;
        private Bitmap bitmapSics = null;
        private Bitmap bitmapMans = null;

        /// <summary>
        /// Selection active in Revit when the dialog was built, put back by the Cancel button.
        /// </summary>
        private Autodesk.Revit.UI.Selection.SelElementSet _oldSelectedElementSet;
        /// <summary>
        /// Set to true once the delete-all action has run, so code holding the form can react after
        /// it closes.
        /// </summary>
        public bool _ClearedRevitElements = false;

        /// <summary>
        /// While true, filter checks do not reload the grid and grid selection changes are not
        /// pushed to Revit.
        /// </summary>
        bool bSkipUpdate = false;


        /// <summary>
        /// Loads the icons before the first reload needs them, then checks the data-kind filters so
        /// the grid fills once.
        /// </summary>
        private void MosAssocedElemsDlg_Shown(object sender, EventArgs e)
        {
            try
            {
                // Only a failure on this first icon is reported to the user; failures on the other
                // three are ignored and leave that bitmap null.
                bitmapArts = new Bitmap(new Uri(Path.Combine(CSGlobals.RL.ImagesDir, "Arts.png")).LocalPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message.ToString());
            }
            try
            {
                bitmapCaps = new Bitmap(new Uri(Path.Combine(CSGlobals.RL.ImagesDir, "Caps.png")).LocalPath);
            }
            catch (Exception ) { }
            try
            {
                bitmapSics = new Bitmap(new Uri(Path.Combine(CSGlobals.RL.ImagesDir, "Sics.png")).LocalPath);
            }
            catch (Exception ) { }
            try
            {
                bitmapMans = new Bitmap(new Uri(Path.Combine(CSGlobals.RL.ImagesDir, "Mans.png")).LocalPath);
            }
            catch (Exception ) { }


            // The first three checks happen with updates suppressed; the last one runs with
            // updates on, so a single ItemCheck builds the filter with all four data kinds checked
            // and calls ReloadElements once.
            bSkipUpdate = true;
            ListBoxFiltri.SuspendLayout();
            // All FIltered Elements
            ListBoxFiltri.SetItemChecked(nIndexArts, true);
            ListBoxFiltri.SetItemChecked(nIndexCaps, true);
            ListBoxFiltri.SetItemChecked(nIndexSics, true);
            bSkipUpdate = false;
            // This check fires ItemCheck before the item shows as checked, which is why
            // ListBoxFiltri_ItemCheck reads e.NewValue for the changing item.
            ListBoxFiltri.SetItemChecked(nIndexMans, true);

            ListBoxFiltri.ResumeLayout();
        }


        /// <summary>
        /// Rebuilds the Revit selection from the selected rows, using the unique id stored in the
        /// hidden column 0; rows whose id no longer resolves to an element are skipped.
        /// </summary>
        private void dataGridElementi_SelectionChanged(object sender, EventArgs e)
        {
            if (CSGlobals.ActiveDocument != null && !bSkipUpdate)
            {
                Autodesk.Revit.UI.Selection.SelElementSet elemIds = Autodesk.Revit.UI.Selection.SelElementSet.Create();
                foreach (DataGridViewRow row in dataGridElementi.SelectedRows)
                {
                    string strUniqueId = "";
                    // Empty or null id cells leave strUniqueId empty, and the row adds nothing.
                    if (row.Cells[0].Value != null)
                    {
                        try
                        {
                            strUniqueId = row.Cells[0].Value.ToString();
                        }
                        catch (Exception ) { }
                    }

                    if (!string.IsNullOrEmpty(strUniqueId))
                    {
                        Element _El = CSGlobals.ActiveDocument.get_Element(strUniqueId);
                        if (_El != null)
                        {
                            elemIds.Add(_El);
                        }
                    }
                }
                // The previous Revit selection is replaced, not extended; selecting no rows sets
                // an empty selection.
                CSGlobals.UIRevitDoc.Selection.Elements = elemIds;
            }
        }

        /// <summary>
        /// Puts back the selection taken in the constructor, undoing selections made by clicking
        /// rows.
        /// </summary>
        private void bntAnnulla_Click(object sender, EventArgs e)
        {
            CSGlobals.UIRevitDoc.Selection.Elements = _oldSelectedElementSet;
        }

        /// <summary>
        /// Each row owns the bitmap made for it by GetBitmapFor, so it is disposed before the rows
        /// are dropped.
        /// </summary>
        private void RemoveAllRows()
        {
            foreach (DataGridViewRow row in dataGridElementi.Rows)
            {
                if (row.Cells[6].Value != null)
                {
                    try
                    {
                        // Cells holding something other than a Bitmap give null here, and the
                        // exception from Dispose is swallowed.
                        Bitmap bm = row.Cells[6].Value as Bitmap;
                        bm.Dispose();
                    }
                    catch (Exception ) { }
                }
            }
            // Clearing the rows can raise SelectionChanged; callers that should not touch the
            // Revit selection set bSkipUpdate first.
            dataGridElementi.Rows.Clear();
        }
        /// <summary>
        /// Releases row bitmaps while selection events are suppressed, so closing does not
        /// overwrite the Revit selection, then frees the four shared icons.
        /// </summary>
        private void MosAssocedElemsDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
            bSkipUpdate = true;
            RemoveAllRows();
            bSkipUpdate = false;

            // Each dispose has its own try so one failure does not stop the others.
            try
            {
                if (bitmapArts != null)
                    bitmapArts.Dispose();
            }
            catch (Exception ) { } try
            {
                if (bitmapCaps != null)
                    bitmapCaps.Dispose();
            }
            catch (Exception ) { }
            try
            {
                if (bitmapSics != null)
                    bitmapSics.Dispose();
            }
            catch (Exception ) { }
            try
            {
                if (bitmapMans != null)
                    bitmapMans.Dispose();
            }
            catch (Exception ) { }
        }

        /// <summary>
        /// Builds a 16-pixel-high strip with one icon for each true flag, drawn left to right in
        /// the order art, cap, sic, man; the caller owns the returned bitmap.
        /// </summary>
        private Bitmap GetBitmapFor(bool bHasArt, bool bHasCap, bool bHasSic, bool bHasMan)
        {
            // Each set flag adds 16 pixels; for example, art and sic true gives 2 × 16 = 32.
            int newWidth = 16 * ((bHasArt ? 1 : 0) + (bHasCap ? 1 : 0) + (bHasSic ? 1 : 0) + (bHasMan ? 1 : 0));
            // With no flags the width would be 0, which Bitmap rejects, so a 1×16 image is used
            // instead.
            Bitmap newImage = new Bitmap(newWidth == 0 ? 1 : newWidth, 16);
            try
            {
                using (Graphics gr = Graphics.FromImage(newImage))
                {
                    // A transparent background leaves only the icons visible in the grid cell.
                    gr.Clear(System.Drawing.Color.Transparent);
                    int nPos = 0;
                    if (bHasArt)
                    {
                        // Icons are drawn at their own size, and nPos moves by each icon's width;
                        // a null icon throws here and the strip is returned with only the icons
                        // drawn before it.
                        gr.DrawImage(bitmapArts, new System.Drawing.Rectangle(nPos, 0, bitmapArts.Width, bitmapArts.Height));
                        nPos += bitmapArts.Width;
                    }
                    if (bHasCap)
                    {
                        gr.DrawImage(bitmapCaps, new System.Drawing.Rectangle(nPos, 0, bitmapCaps.Width, bitmapCaps.Height));
                        nPos += bitmapCaps.Width;
                    }
                    if (bHasSic)
                    {
                        gr.DrawImage(bitmapSics, new System.Drawing.Rectangle(nPos, 0, bitmapSics.Width, bitmapSics.Height));
                        nPos += bitmapSics.Width;
                    }
                    if (bHasMan)
                    {
                        gr.DrawImage(bitmapMans, new System.Drawing.Rectangle(nPos, 0, bitmapMans.Width, bitmapMans.Height));
                        nPos += bitmapMans.Width;
                    }
                }
            }
            catch (Exception ) { }                
            return (newImage);
        }

        /// <summary>
        /// Aggiorna la visualizzazione dei dati con le impostazioni di filtro impostate
        /// </summary>
        private void ReloadElements(bool[] bCurFilter)
        {
            // Earlier rows are dropped and their bitmaps freed before new ones are added.
            RemoveAllRows();

            // Requested before the branch, so the cache exists for the active document even when
            // the full scan is used.
            CSCache.CSDocCache _CachedDoc = CSGlobals.RL._Cache.GetOrCreateCachedDoc(CSGlobals.ActiveDocument);
            // With "no data" checked, every element in the document is scanned; otherwise only
            // elements already in the cache are listed.
            if (bCurFilter[nIndexNoData])
            {   // Ricerca elementi che NON hanno dati associati
                ProgressDlg dlg = new ProgressDlg();
                try
                {
                    // With no active document the progress window is not shown and nothing is
                    // added, but the grid is still sorted and the window closed.
                    if (CSGlobals.ActiveDocument != null)
                    {
                        dlg.lblStatus.Text = "Elaborazione elementi del disegno...";
                        dlg.progCtrl.Style = ProgressBarStyle.Marquee;
                        dlg.Show();

                        // The exclusion filter removes the single listed id from the collector and
                        // keeps all other elements.
                        FilteredElementCollector elementCol = new FilteredElementCollector(CSGlobals.ActiveDocument);

                        List<ElementId> lstToRemove2 = new List<ElementId>();
                        lstToRemove2.Add(new ElementId(-999999999)); // Rimuove Room Tag
                        ExclusionFilter filter2 = new ExclusionFilter(lstToRemove2);
                        IList<Element> elSys2 = elementCol.WherePasses(filter2).ToElements();
                        System.Windows.Forms.Application.DoEvents(); // Se non ci fosse questa gestione messaggi, la finestra verrebbe dichiarata non responding
                        foreach (Element el in elSys2)
                        {
                            if (el != null)
                            {
                                // Type definitions are skipped so that only placed elements become
                                // rows.
                                if (!(el is HostObjAttributes) && !(el is FamilySymbol))
                                {
                                    CSGlobals.TipoElemento _EleType = CSGlobals.GetTipoElemento(el);
                                    if (CSGlobals.IsTipoElementoAssociable(_EleType))
                                    {
                                        // Elements typed TEElement and elements without a name are
                                        // left out even when associable.
                                        if (_EleType != CSGlobals.TipoElemento.TEElement &&
                                        !string.IsNullOrEmpty(el.Name))
                                        {
                                            bool bAddRow = false;

                                            // Fresh cache entry built from the element's own
                                            // parameters, used only to read its four data flags.
                                            CSCache.CSElemCache _CElem = new CSCache.CSElemCache(CSGlobals.ActiveDocument, el);
                                            if (!string.IsNullOrEmpty(_CElem._UniqueId))
                                            {
                                                // An element is listed when it has no data of any
                                                // kind, or when it has a data kind whose filter is
                                                // checked; the other filters still apply in this
                                                // branch.
                                                bAddRow |= bCurFilter[nIndexNoData] ? !_CElem.HasArticoli && !_CElem.HasCapitolati && !_CElem.HasSicurezza && !_CElem.HasManutenzione : false;
                                                bAddRow |= bCurFilter[nIndexArts] ? _CElem.HasArticoli : false;
                                                bAddRow |= bCurFilter[nIndexCaps] ? _CElem.HasCapitolati : false;
                                                bAddRow |= bCurFilter[nIndexSics] ? _CElem.HasSicurezza : false;
                                                bAddRow |= bCurFilter[nIndexMans] ? _CElem.HasManutenzione : false;
                                            }
                                            else
                                            {
                                                // Elements whose cache entry has no unique id are
                                                // always listed, shown with all flags false and a
                                                // blank icon strip.
                                                bAddRow = true;
                                                _CElem = null;

                                            }

                                            if (bAddRow)
                                            {
                                                // Seven values in grid column order: id, display
                                                // name, four flags, icon strip.
                                                object[] data = new object[7];
                                                data[0] = el.UniqueId;

                                                string strFamName = "";
                                                // When the element has a type, its family name is
                                                // prefixed to the element name, as in "family:
                                                // name".
                                                if (el.GetTypeId() != ElementId.InvalidElementId)
                                                {
                                                    Element _ElTipo = CSGlobals.ActiveDocument.get_Element(el.GetTypeId());
                                                    strFamName = CSGlobals.GetFamilyName(_ElTipo);
                                                }

                                                data[1] = string.IsNullOrEmpty(strFamName) ? el.Name : strFamName + ": " + el.Name;
                                                if (_CElem != null)
                                                {
                                                    data[2] = _CElem.HasArticoli;
                                                    data[3] = _CElem.HasCapitolati;
                                                    data[4] = _CElem.HasSicurezza;
                                                    data[5] = _CElem.HasManutenzione;
                                                    data[6] = GetBitmapFor(_CElem.HasArticoli, _CElem.HasCapitolati, _CElem.HasSicurezza, _CElem.HasManutenzione);
                                                }
                                                else
                                                {
                                                    data[2] = false;
                                                    data[3] = false;
                                                    data[4] = false;
                                                    data[5] = false;
                                                    data[6] = GetBitmapFor(false, false, false, false);
                                                }

                                                dataGridElementi.Rows.Add(data);
                                            }
                                        }
                                    }
                                }

                          
                            }
                        }
                    }

                    // Rows are sorted by display name once after all rows are added.
                    dataGridElementi.Sort(colNomeElem, System.ComponentModel.ListSortDirection.Ascending);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
                // The progress window is closed even after an error, because the exception is
                // caught above.
                dlg.Close();
                dlg.Dispose();
            }
            else
            {
                // A null cache leaves the grid empty.
                if (_CachedDoc != null)
                {
                    try
                    {
                        foreach (KeyValuePair<string, CSCache.CSElemCache> kvp in _CachedDoc.Elementi)
                        {
                            if (kvp.Value != null && !string.IsNullOrEmpty(kvp.Value._UniqueId))
                            {
                                // Cache entries whose element is no longer in the document are
                                // skipped.
                                Element _El = CSGlobals.ActiveDocument.get_Element(kvp.Value._UniqueId);
                                if (_El != null )
                                {
                                    bool bAddRow = false;
                                    // A row is listed when at least one data kind it has is among
                                    // the checked filters; for example, an entry with only
                                    // capitolati shows only while the capitolati filter is
                                    // checked.
                                    bAddRow |= kvp.Value.HasArticoli ? bCurFilter[nIndexArts] : false;
                                    bAddRow |= kvp.Value.HasCapitolati ? bCurFilter[nIndexCaps] : false;
                                    bAddRow |= kvp.Value.HasSicurezza ? bCurFilter[nIndexSics] : false;
                                    bAddRow |= kvp.Value.HasManutenzione ? bCurFilter[nIndexMans] : false;
                                    if (bAddRow)
                                    {
                                        object[] data = new object[7];
                                        data[0] = kvp.Value._UniqueId;
                                        string strFamName = "";
                                        if (_El.GetTypeId() != ElementId.InvalidElementId)
                                        {
                                            Element _ElTipo = CSGlobals.ActiveDocument.get_Element(_El.GetTypeId());
                                            strFamName = CSGlobals.GetFamilyName(_ElTipo);
                                        }
                                        
                                        data[1] = string.IsNullOrEmpty(strFamName) ? _El.Name : strFamName + ": " + _El.Name;
                                        data[2] = kvp.Value.HasArticoli;
                                        data[3] = kvp.Value.HasCapitolati;
                                        data[4] = kvp.Value.HasSicurezza;
                                        data[5] = kvp.Value.HasManutenzione;
                                        data[6] = GetBitmapFor(kvp.Value.HasArticoli, kvp.Value.HasCapitolati, kvp.Value.HasSicurezza, kvp.Value.HasManutenzione);

                                        dataGridElementi.Rows.Add(data);
                                    }
                                }
                            }
                        }
                        // Any exception during the cache pass is swallowed, leaving whatever rows
                        // were added so far.
                        dataGridElementi.Sort(colNomeElem, System.ComponentModel.ListSortDirection.Ascending);
                    }
                    catch (Exception)
                    { }
                }
            }   
        }


        /// <summary>
        /// ItemCheck fires before the checked state changes, so the filter array takes e.NewValue
        /// for the changing item and CheckedIndices for the rest.
        /// </summary>
        private void ListBoxFiltri_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (!bSkipUpdate)
            {
                bool[] bCurFilter = new bool[5];

                // Calcolo i filtri utilizzati
                for (int i = 0; i < 5; i++)
                {
                    // For example, unchecking item 2 while items 1 to 4 are checked gives {false,
                    // true, false, true, true}.
                    bCurFilter[i] = e.Index == i ? (e.NewValue == CheckState.Checked) : ListBoxFiltri.CheckedIndices.Contains(i);
                }

                ReloadElements(bCurFilter);
            }
        }
        // Rimuove qualsiasi dato mosaico associato agli elementi presenti sul disegno
        private void btnEliminaTutti_Click(object sender, EventArgs e)
        {
            // Per ridurre il tempo di elaborazione lavoriamo solo con gli elementi di elementi che stanno nella cache
            CSCache.CSDocCache _CachedDoc = CSGlobals.RL._Cache.GetOrCreateCachedDoc(CSGlobals.ActiveDocument);
            if (_CachedDoc != null)
            {
                if (MessageBox.Show("Eliminare tutti i dati di Mosaico associati agli elementi del disegno?",
                    "Elimina tutti i dati di Mosaico", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    if (MessageBox.Show("Tutti di dati associati agli elementi del disegno sarannno rimossi.\r\n\r\nContinuare?",
                        "Attenzione!", MessageBoxButtons.OKCancel) == DialogResult.OK)
                    {
                        // Rimuovo i dati presenti nei parametri di ogni singolo elemento
                        try
                        {
                            // Ids already processed; several cached elements sharing one type
                            // clear that type's parameter only once.
                            Dictionary<string, bool> _PrecUnivoques = new Dictionary<string, bool>();
                            foreach (KeyValuePair<string, CSCache.CSElemCache> kvp in _CachedDoc.Elementi)
                            {
                                if (kvp.Value != null)
                                {
                                    // Pass 0 clears the element's own parameter, pass 1 the
                                    // parameter on its type.
                                    for (int i = 0; i < 2; i++)
                                    {
                                        string _UniqueId;
                                        if (i == 0)
                                            _UniqueId = kvp.Value._UniqueId;
                                        else
                                            _UniqueId = kvp.Value._UniqueIdTipo;

                                        if (!string.IsNullOrEmpty(_UniqueId) && !_PrecUnivoques.ContainsKey(_UniqueId))
                                        {
                                            Element _El = CSGlobals.ActiveDocument.get_Element(_UniqueId);
                                            Parameter _Par;
                                            // The flag is true for the instance pass and false for
                                            // the type pass, choosing which Mosaico parameter
                                            // GetMosaicoParameters looks up.
                                            if (_El != null && CSGlobals.GetMosaicoParameters(_El, out _Par, i == 0 ? true : false))
                                            {
                                                _Par.Set("");
                                            }
                                            // An id is recorded even when no element or parameter
                                            // was found, so it is not looked up again.
                                            _PrecUnivoques.Add(_UniqueId, true);
                                        }
                                    }
                                }
                            }
                            
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString());
                        }

                        // Set even if clearing stopped on an exception, since the catch above only
                        // reports it.
                        _ClearedRevitElements = true;

                        // Cancellazione completa della Cache
                        CSGlobals.RL._Cache.RemoveCacheDoc(CSGlobals.ActiveDocument);
                        // Discarding and recreating the cache means the next reload reads no data
                        // for any element.
                        _CachedDoc = CSGlobals.RL._Cache.GetOrCreateCachedDoc(CSGlobals.ActiveDocument);

                        // Aggiorna il Form
                        bSkipUpdate = true;
                        // Unchecking the last item with updates suppressed makes the final check a
                        // real state change, so ItemCheck fires once with updates on and rebuilds
                        // the grid from the new cache.
                        ListBoxFiltri.SuspendLayout();
                        ListBoxFiltri.SetItemChecked(nIndexArts, true);
                        ListBoxFiltri.SetItemChecked(nIndexCaps, true);
                        ListBoxFiltri.SetItemChecked(nIndexSics, true);
                        ListBoxFiltri.SetItemChecked(nIndexMans, false);
                        bSkipUpdate = false;
                        ListBoxFiltri.SetItemChecked(nIndexMans, true);
                        ListBoxFiltri.ResumeLayout();
                    }
                }
            }
        }

   }
}
