/*
 * Starts a session and checks the ribbon that startup builds: one panel named Mosaico with nine
 * items in a fixed order, a pulldown whose four buttons carry command and availability class names
 * and a large image, and a total text box. It then shuts the add-ins down and checks that opening,
 * idling and a parameter change no longer reach them.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Xunit;

namespace ReviLink2k11n.Tests
{
    public class AvvioTests
    {
        [Fact]
        public void OnStartup_costruisce_il_pannello_e_OnShutdown_stacca_i_gestori()
        {
            using (Sessione s = new Sessione())
            {
                RibbonPanel panel = s.Host.UIApp.GetRibbonPanels().Single();
                Assert.Equal("Mosaico", panel.Name);
                IList<RibbonItem> voci = panel.GetItems();
                Assert.Equal(new[] { "BtnAssegna", "BtnGenera", "BtnCopia", "BtnRicalcola", "BtnRiepilogo", "BtnConfigurazione", "BtnImportQS", "BtnExportQS", "Importo totale" },
                    voci.Select(v => v.Name));
                PulldownButton genera = (PulldownButton)voci[1];
                Assert.Equal(new[] { "BtnGeneraCmpCnt", "BtnGeneraCap", "BtnGeneraSic", "BtnGeneraMan" }, genera.GetItems().Select(b => b.Name));
                PushButton cmpCnt = genera.GetItems()[0];
                Assert.Equal("ReviLink2k11n.CSCmdGeneraCmpCnt", cmpCnt.ClassName);
                Assert.Equal("ReviLink2k11n.CSCmdGenera", cmpCnt.AvailabilityClassName);
                Assert.NotNull(cmpCnt.LargeImage);
                TextBox totale = (TextBox)voci.Last();
                Assert.Equal("Importo totale:", totale.PromptText);

                // Termina calls OnShutdown on each loaded application and empties the list, so the
                // calls below reach only handlers left attached.
                s.Host.Termina();
                // Detached: no cache for an opened document, no total on idle, no rebuild on a change.
                s.Host.Apri(System.IO.Path.Combine(Sessione.Cartella, "esempio.txt"));
                Assert.Null(CSGlobals.RL._Cache.GetCachedDoc(s.Doc));
                s.Esegui("idle");
                Assert.Null(totale.Value);
                // This change rebuilds the cache while attached, so null here shows no change
                // handler remains.
                s.Esegui("set WT-30 Descrizione [1!A!1!§0|16|-2|1| | | |3| ");
                Assert.Null(CSGlobals.RL._Cache.GetCachedDoc(s.Doc));
            }
        }
    }
}
