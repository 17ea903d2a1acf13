/*
 * Runs the ribbon commands through the host's click line and checks their effect on the model, the
 * cache and the selection. Commands that open forms are driven by a lambda handed to
 * Sessione.AllApertura before the click; that lambda reads and operates the form's controls by
 * field name. Values it records are asserted only after the click returns. Two of the tests set
 * the server's choice and clear REVISERVER_SCELTA when done. The configuration test resets the
 * stored parameter names in a finally block, so other tests keep the defaults.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace ReviLink2k11n.Tests
{
    /// <summary>Assegna dati, Ricalcolo, and the commands that open forms.</summary>
    public class ComandiTests
    {
        /// <summary>
        /// In this model the article is in the type's Collegamento, while the default configuration
        /// reads Descrizione, which is empty, so no element starts out linked.
        /// </summary>
        const string Scollegato =
            "Category; CAT-MURI; Muri\n" +
            "WallType; WT-30; Muro 30 cm; Descrizione:Text:String=; Commenti:Text:String=; Collegamento:Text:String=" + Sessione.Articolo + "\n" +
            "Wall; W-1; Muro nord; Type=WT-30; Category=CAT-MURI; Area:Area:Double=107.639\n" +
            "Wall; W-2; Muro sud; Type=WT-30; Category=CAT-MURI\n";

        /// <summary>
        /// The active selection's unique ids joined by spaces, read while a dialog is open and
        /// after it closes.
        /// </summary>
        static string Selezione(Sessione s)
        {
            return string.Join(" ", s.Host.UIApplication.ActiveUIDocument.Selection.Elements.Cast<Element>().Select(e => e.UniqueId));
        }

        [Fact]
        public void Assegna_dati_mette_il_testo_scelto_nel_parametro_del_tipo()
        {
            using (Sessione s = new Sessione(Scollegato))
            {
                // With nothing selected the availability check refuses the command, so it never
                // runs.
                Assert.Equal("BtnAssegna: disabilitato\n", s.Esegui("click BtnAssegna"));
                Sessione.Scegli(Sessione.Articolo);
                // Esegui runs several lines in turn and returns their printed output concatenated.
                Assert.Equal("selezionati: 1\nBtnAssegna: Succeeded \n", s.Esegui("select WT-30", "click BtnAssegna"));
                // The chosen text is written to the type's Descrizione, and both walls of that
                // type enter the cache.
                Assert.Equal(Sessione.Articolo, s.Parametro("WT-30", "Descrizione"));
                Assert.Equal(new[] { "W-1", "W-2" }, s.Cache.Elementi.Keys.OrderBy(k => k));
                Assert.Equal(15, s.Cache.Elementi["W-1"]._InfosT._ArtList.Single().nIdArticolo);

                // A linked wall: the server gives the text to its type.
                Sessione.Scegli("[1!A!1!§0|16|-2|1| | | |3| ");
                // Selecting the wall rather than its type still writes to the type's parameter, so
                // W-2 picks up the new article too.
                s.Esegui("select W-1", "click BtnAssegna");
                Assert.Equal("[1!A!1!§0|16|-2|1| | | |3| ", s.Parametro("WT-30", "Descrizione"));
                Assert.Equal(16, s.Cache.Elementi["W-2"]._InfosT._ArtList.Single().nIdArticolo);
                Environment.SetEnvironmentVariable("REVISERVER_SCELTA", null);
            }
        }

        [Fact]
        public void Ricalcolo_rigenera_e_unisce()
        {
            using (Sessione s = new Sessione())
            {
                Assert.Equal("BtnRicalcola: Succeeded \n", s.Esegui("click BtnRicalcola"));
                Assert.Equal(1, s.Doc.RegenerateCount);
                Assert.Equal(1, s.Doc.AutoJoinCount);
            }
        }

        [Fact]
        public void Copia_elenca_la_selezione_e_copia_un_valore_numerico()
        {
            // Adds an Angle parameter to W-1 only, to check how a kind with no case of its own is
            // shown.
            using (Sessione s = new Sessione(Sessione.Modello.Replace("Muro nord;", "Muro nord; Inclinazione:Angle:Double=0.5;")))
            {
                string[] nodi = null;
                IDataObject copiato = null;
                s.AllApertura<SelectPropertyDlg>(dlg =>
                {
                    TreeView albero = Sessione.Campo<TreeView>(dlg, "treeParametri");
                    nodi = Discendenti(albero.Nodes).Select(n => n.FullPath).ToArray();
                    albero.SelectedNode = Discendenti(albero.Nodes).Single(n => n.Text.StartsWith("Area :"));
                    Sessione.Campo<Button>(dlg, "btnCopia").PerformClick();
                    copiato = Clipboard.GetDataObject();
                    Sessione.Campo<Button>(dlg, "btnChiudi").PerformClick();
                });
                Assert.Equal("selezionati: 1\nBtnCopia: Succeeded \n", s.Esegui("select W-1", "click BtnCopia"));
                string elemento = @"Nuova costruzione\Piano terra\Muri\Famiglia di sistema: Muro di base\Tipo: Muro 30 cm\Elemento: Muro nord";
                Assert.Contains("Elementi selezionati: 1", nodi);
                Assert.Contains(elemento, nodi);
                // 0.984 feet times 0.3048 is 0.2999232 m, so the width is shown in metres.
                Assert.Contains(elemento + @"\Larghezza: " + (0.984 * 0.3048), nodi);
                // A kind with no case of its own is shown with its value text.
                Assert.Contains(elemento + @"\Inclinazione : " + 0.5, nodi);
                // The material's area in square metres: 107.639 square feet times 0.09290304 is
                // about 10.
                Assert.Contains(elemento + @"\Materiale Laterizio\Area:" + (107.639 * 0.09290304), nodi);
                string area = (107.639 * 0.09290304).ToString();
                Assert.Equal(area, copiato.GetData(DataFormats.Text));
                // Besides the text, the value is copied under a custom format holding the double's
                // eight bytes, read back here with BitConverter.
                byte[] proprio = (byte[])copiato.GetData("QuataNiaNumber");
                Assert.Equal(107.639 * 0.09290304, BitConverter.ToDouble(proprio, 0));
            }
        }

        /// <summary>
        /// Yields every node depth first, each parent before its children, so nested parameters are
        /// searched too.
        /// </summary>
        static System.Collections.Generic.IEnumerable<TreeNode> Discendenti(TreeNodeCollection nodi)
        {
            foreach (TreeNode n in nodi)
            {
                yield return n;
                foreach (TreeNode d in Discendenti(n.Nodes))
                    yield return d;
            }
        }

        [Fact]
        public void Copia_senza_selezione_fallisce_con_il_suo_messaggio()
        {
            using (Sessione s = new Sessione())
            {
                Assert.Equal("BtnCopia: disabilitato\n", s.Esegui("click BtnCopia"));
                string messaggio = "";
                // Calls the command directly, past the availability check that disables it, to
                // reach its own failure message.
                Result res = new CSCmdCopia().Execute(new ExternalCommandData(s.Host.UIApplication), ref messaggio, new ElementSet());
                Assert.Equal(Result.Failed, res);
                Assert.Equal("Prima di procedere con il comando è necessario selezionare un'entità", messaggio);
            }
        }

        [Fact]
        public void Riepilogo_elenca_seleziona_ripristina_ed_elimina()
        {
            using (Sessione s = new Sessione())
            {
                s.Esegui("select WT-30");
                string[] righe = null;
                int conFiltro = -1;
                string selezionati = null;
                s.AllApertura<MosAssocedElemsDlg>(dlg =>
                {
                    DataGridView griglia = Sessione.Campo<DataGridView>(dlg, "dataGridElementi");
                    righe = griglia.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToArray();
                    CheckedListBox filtri = Sessione.Campo<CheckedListBox>(dlg, "ListBoxFiltri");
                    // Unchecking the second filter, the one for articles, empties the grid, since
                    // every link here is an article.
                    filtri.SetItemChecked(1, false);
                    conFiltro = griglia.Rows.Count;
                    filtri.SetItemChecked(1, true);
                    griglia.ClearSelection();
                    // Selecting a grid row selects that element in the document while the dialog
                    // is open: row 1 is W-2.
                    griglia.Rows[1].Selected = true;
                    selezionati = Selezione(s);
                    Sessione.Campo<Button>(dlg, "bntAnnulla").PerformClick();
                });
                Assert.Equal("BtnRiepilogo: Succeeded \n", s.Esegui("click BtnRiepilogo"));
                Assert.Equal(new[] { "W-1", "W-2" }, righe);
                // Only articles are linked: without their filter no row is left.
                Assert.Equal(0, conFiltro);
                Assert.Equal("W-2", selezionati);
                // Cancelling restores the selection made before the dialog, and nothing is
                // regenerated.
                Assert.Equal("WT-30", Selezione(s));
                Assert.Equal(0, s.Doc.RegenerateCount);

                s.AllApertura<MosAssocedElemsDlg>(dlg =>
                {
                    // Two message boxes follow the delete button: the question is answered Yes,
                    // then the confirmation is closed with OK.
                    s.AllApertura<Form>(domanda =>
                    {
                        s.AllApertura<Form>(conferma => conferma.DialogResult = DialogResult.OK, "MessageBoxForm");
                        domanda.DialogResult = DialogResult.Yes;
                    }, "MessageBoxForm");
                    Sessione.Campo<Button>(dlg, "btnEliminaTutti").PerformClick();
                    Sessione.Campo<Button>(dlg, "bntAnnulla").PerformClick();
                });
                s.Esegui("click BtnRiepilogo");
                // Deleting all links clears the type's Descrizione, empties the cache and
                // regenerates the document once.
                Assert.Equal("", s.Parametro("WT-30", "Descrizione"));
                Assert.Empty(s.Cache.Elementi);
                Assert.Equal(1, s.Doc.RegenerateCount);
            }
        }

        [Fact]
        public void Configurazione_salva_con_OK_e_non_con_Annulla()
        {
            using (Sessione s = new Sessione(Scollegato))
            {
                // The configuration outlives the session, so the finally block puts back the
                // default names and drops the cached parameter names.
                try
                {
                    Assert.Empty(s.Cache.Elementi);
                    string letto = null;
                    s.AllApertura<ConfigurationDlg>(dlg =>
                    {
                        letto = Sessione.Campo<System.Windows.Forms.TextBox>(dlg, "txtFamiglia").Text;
                        Sessione.Campo<System.Windows.Forms.TextBox>(dlg, "txtFamiglia").Text = "Collegamento";
                        Sessione.Campo<Button>(dlg, "btnOk").PerformClick();
                    });
                    Assert.Equal("BtnConfigurazione: Succeeded \n", s.Esegui("click BtnConfigurazione"));
                    Assert.Equal("Descrizione", letto);
                    // The cache reads the new name: the type's "Collegamento" links both walls.
                    Assert.Equal(new[] { "W-1", "W-2" }, s.Cache.Elementi.Keys.OrderBy(k => k));
                    Sessione.Scegli("[1!A!1!§0|16|-2|1| | | |3| ");
                    s.Esegui("select WT-30", "click BtnAssegna");
                    Assert.Equal("[1!A!1!§0|16|-2|1| | | |3| ", s.Parametro("WT-30", "Collegamento"));
                    Environment.SetEnvironmentVariable("REVISERVER_SCELTA", null);

                    s.AllApertura<ConfigurationDlg>(dlg =>
                    {
                        Sessione.Campo<System.Windows.Forms.TextBox>(dlg, "txtFamiglia").Text = "Altro";
                        Sessione.Campo<Button>(dlg, "btnAnnulla").PerformClick();
                    });
                    s.Esegui("click BtnConfigurazione");
                    string fam = "", elem = "", costo = "";
                    CSGlobals.GetConfigParam(ref fam, ref elem, ref costo);
                    // Annulla leaves the stored name as saved with OK.
                    Assert.Equal("Collegamento", fam);

                    // With no project open the options are still offered.
                    s.AllApertura<ConfigurationDlg>(dlg => Sessione.Campo<Button>(dlg, "btnAnnulla").PerformClick());
                    Assert.Equal("BtnConfigurazione: Succeeded \n", s.Esegui("close", "click BtnConfigurazione"));
                }
                finally
                {
                    CSGlobals.SetConfigParam("Descrizione", "Commenti", "Costo");
                    CSCache.InvalidatePNames();
                }
            }
        }
    }
}
