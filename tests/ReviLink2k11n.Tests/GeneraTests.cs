using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace ReviLink2k11n.Tests
{
    /// <summary>
    /// The commands that hand the linked elements to the server. The server stand-in lacks the key that
    /// these need, so each ends with the message for result 3; the exchange file is read as they wrote it.
    /// </summary>
    public class GeneraTests
    {
        const string Chiave = "Questa operazione richiede seriale d'abilitazione e protezione hardware";

        /// <summary>
        /// The type has an article, two specifications, a safety and a maintenance record. W-1 has its own
        /// article and does not inherit articles nor maintenance; it inherits the rest. W-2 inherits all.
        /// </summary>
        const string Modello =
            "Category; CAT-MURI; Muri\n" +
            "Level; LIV-0; Piano terra; Elevation=3.2808; ProjectElevation=3.2808\n" +
            "Phase; FASE-1; Nuova costruzione\n" +
            "WallType; WT-30; Muro 30 cm; FamilyName=Muro di base; Descrizione:Text:String=" + Sessione.Articolo +
                "[1!C!1!§0|CAP-1§1|CAP-2[1!S!1!§0|SIC-1[1!M!1!§0|MAN-1; Commenti:Text:String=\n" +
            "Wall; W-1; Muro nord; Type=WT-30; Category=CAT-MURI; Level=LIV-0; PhaseCreated=FASE-1; Area:Area:Double=107.639; " +
                "Commenti:Text:String=[1!A!0!§1|7|-2|3|\"Area\"| | | | [1!C!1!§0|CAP-1[1!M!0!\n" +
            "Wall; W-2; Muro sud; Type=WT-30; Category=CAT-MURI; Level=LIV-0; PhaseCreated=FASE-1; Area:Area:Double=215.278\n";

        const string Scollegato =
            "WallType; WT-30; Muro 30 cm; Descrizione:Text:String=; Commenti:Text:String=\n" +
            "Wall; W-1; Muro nord; Type=WT-30\n";

        static string[] Righe(string file)
        {
            return File.ReadAllLines(file, Encoding.Default);
        }

        /// <summary>The lines of the element's record, from its unique id.</summary>
        static string[] Record(string file, string uid, int n)
        {
            string[] righe = Righe(file);
            return righe.Skip(System.Array.IndexOf(righe, uid)).Take(n).ToArray();
        }

        [Fact]
        public void Computo_scrive_elementi_con_articoli_e_formule_risolte()
        {
            using (Sessione s = new Sessione(Modello))
            {
                Assert.Equal("BtnGeneraCmpCnt: Failed " + Chiave + "\n", s.Esegui("click BtnGeneraCmpCnt"));
                string file = CSCmdGeneraCmpCnt._strFileName;
                Assert.Equal(new[] { "1", "LIV-0", "Piano terra", "3.2808", "3.2808", "0", "1", "FASE-1", "Nuova costruzione", "0", "1" },
                    Righe(file).Take(11));
                string cat = s.Doc.get_Element("W-1").Category.Id.IntegerValue.ToString();
                string[] w1 = Record(file, "W-1", 14);
                Assert.Equal(new[] { "W-1", "Muro nord", "Muro di base", "1", cat, "Muri", "0", "LIV-0", "FASE-1", "", "", "WT-30", "Muro 30 cm", "" },
                    w1.Take(9).Concat(new[] { "", "" }).Concat(w1.Skip(11)).ToArray());
                // Own articles with the element's values put in; no type articles, since W-1 does not inherit them.
                Assert.StartsWith("[1!A!0!§1|7|-2|3|9", w1[10]);
                Assert.Equal("", w1[13]);
                // W-2 inherits the type's articles.
                Assert.StartsWith("[1!A!1!§0|15|-2|12.5|19", Record(file, "W-2", 14)[13]);
                Assert.Equal("0", Righe(file).Last());
            }
        }

        [Fact]
        public void Capitolato_e_manutenzione_scrivono_ogni_riferimento_una_volta()
        {
            using (Sessione s = new Sessione(Modello))
            {
                Assert.Equal("BtnGeneraCap: Failed " + Chiave + "\n", s.Esegui("click BtnGeneraCap"));
                Assert.Equal(new[] { "1", "0", "CAP-1", "1", "1", "CAP-2", "0" }, Righe(CSCmdGeneraCap._strFileName));
                Assert.Equal("BtnGeneraMan: Failed " + Chiave + "\n", s.Esegui("click BtnGeneraMan"));
                Assert.Equal(new[] { "1", "0", "MAN-1", "0" }, Righe(CSCmdGeneraMan._strFileName));
            }
        }

        [Fact]
        public void Sicurezza_scrive_la_sicurezza_del_tipo_a_chi_la_eredita()
        {
            using (Sessione s = new Sessione(Modello))
            {
                Assert.Equal("BtnGeneraSic: Failed " + Chiave + "\n", s.Esegui("click BtnGeneraSic"));
                string file = CSCmdGeneraSic._strFileName;
                // W-1 does not inherit articles, but inherits safety.
                string[] w1 = Record(file, "W-1", 14);
                Assert.Equal(new[] { "LIV-0", "FASE-1", "", "", "WT-30", "Muro 30 cm", "[1!S!1!§0|SIC-1" }, w1.Skip(7));
                Assert.Equal("[1!S!1!§0|SIC-1", Record(file, "W-2", 14)[13]);
            }
        }

        [Fact]
        public void Un_elemento_che_non_si_legge_non_lascia_un_record_a_meta()
        {
            using (Sessione s = new Sessione(Modello))
            {
                // Reading W-1's name fails once its first lines are written.
                s.Doc.get_Element("W-1").Name = null;
                s.Esegui("click BtnGeneraCmpCnt", "click BtnGeneraSic");
                foreach (string file in new[] { CSCmdGeneraCmpCnt._strFileName, CSCmdGeneraSic._strFileName })
                {
                    string[] righe = Righe(file);
                    Assert.Equal(new[] { "1", "W-2", "Muro sud" }, righe.Skip(10).Take(3));
                    Assert.DoesNotContain("W-1", righe);
                }
            }
        }

        [Fact]
        public void Senza_server_i_comandi_falliscono_e_non_leggono_il_file()
        {
            using (Sessione s = new Sessione(Modello))
            {
                CSGlobals.RL._ReviServer = null;
                string[] righe = s.Esegui("click BtnGeneraSic", "click BtnImportQS").Split('\n');
                Assert.StartsWith("BtnGeneraSic: Failed ", righe[0]);
                Assert.StartsWith("BtnImportQS: Failed ", righe[1]);
            }
        }

        [Fact]
        public void Senza_elementi_collegati_nessuno_chiama_il_server()
        {
            using (Sessione s = new Sessione(Scollegato))
            {
                // Sicurezza fails with no message when the cache is empty, as its code says.
                Assert.Equal("BtnGeneraCmpCnt: Succeeded \nBtnGeneraCap: Succeeded \nBtnGeneraSic: Failed \nBtnGeneraMan: Succeeded \n",
                    s.Esegui("click BtnGeneraCmpCnt", "click BtnGeneraCap", "click BtnGeneraSic", "click BtnGeneraMan"));
                // Export is not even offered.
                Assert.Equal("BtnExportQS: disabilitato\n", s.Esegui("click BtnExportQS"));
            }
        }

        [Fact]
        public void Esporta_scrive_ogni_elemento_con_i_dati_del_tipo()
        {
            using (Sessione s = new Sessione(Modello))
            {
                Assert.Equal("BtnExportQS: Failed " + Chiave + "\n", s.Esegui("click BtnExportQS"));
                string file = CSCmdExportQS._strFileName;
                string[] righe = Righe(file);
                foreach (string uid in new[] { "W-1", "W-2" })
                {
                    int i = System.Array.IndexOf(righe, uid);
                    Assert.Equal(((int)CSGlobals.TipoElemento.TEHOW).ToString(), righe[i - 1]);
                    // Parameters, then the element's four link lines, the type and its four link lines.
                    int fine = System.Array.IndexOf(righe, "Area", i) + 2;
                    Assert.Equal(new[] { "0" }, righe.Skip(fine).Take(1));
                    Assert.Equal(new[] { "WT-30", ((int)CSGlobals.TipoElemento.TEETHOAWT).ToString(), "Muro 30 cm", "Muro di base", Sessione.Articolo, "[1!C!1!§0|CAP-1§1|CAP-2", "[1!S!1!§0|SIC-1", "[1!M!1!§0|MAN-1" },
                        righe.Skip(fine + 5).Take(8));
                }
            }
        }

        [Fact]
        public void Importa_finisce_con_il_messaggio_della_chiave()
        {
            using (Sessione s = new Sessione(Modello))
            {
                Assert.Equal("BtnImportQS: Failed " + Chiave + "\n", s.Esegui("click BtnImportQS"));
            }
        }
    }
}
