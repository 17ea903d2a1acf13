/*
 * Drives a session through idle, set, delete, enter and close lines and checks the cache's
 * entries, their recalculation flags and the total printed on idle. Expected totals are compared
 * as whole printed lines, so they are built in the same currency format.
 */
using System.Linq;
using Xunit;

namespace ReviLink2k11n.Tests
{
    /// <summary>The cache of linked elements follows the document, and idle sends them to the server.</summary>
    public class CacheTests
    {
        static string Totale(double importo)
        {
            // Builds the exact line idle prints: the amount in the current culture's currency
            // format, followed by the newline that ends the output.
            return "Importo totale: " + string.Format("{0:c}", importo) + "\n";
        }

        [Fact]
        public void La_cache_segue_apertura_modifiche_e_chiusura()
        {
            using (Sessione s = new Sessione())
            {
                Assert.Equal(new[] { "W-1", "W-2" }, s.Cache.Elementi.Keys.OrderBy(k => k));
                s.Esegui("idle");
                Assert.False(s.Cache.Elementi["W-1"]._bRicalcolateNeeded);

                // A changed element is only marked for recalculation.
                CSCache.CSElemCache w2 = s.Cache.Elementi["W-2"];
                // 53.8195 square feet is 5 m², half of W-1's 10 m², so at 12.5 a square metre its
                // amount falls from 125 to 62.5.
                s.Esegui("set W-1 Area 53.8195");
                Assert.True(s.Cache.Elementi["W-1"]._bRicalcolateNeeded);
                // Same object: an element change only flags the entry and does not rebuild the
                // cache.
                Assert.Same(w2, s.Cache.Elementi["W-2"]);

                // A changed type that cached elements use rebuilds the cache.
                s.Esegui("set WT-30 Descrizione [1!A!1!§0|16|-2|2| | | |3| ");
                // A new object: the type change rebuilt the whole cache, and W-2's entry now
                // carries the type's new article.
                Assert.NotSame(w2, s.Cache.Elementi["W-2"]);
                Assert.Equal(16, s.Cache.Elementi["W-2"]._InfosT._ArtList.Single().nIdArticolo);

                s.Esegui("close");
                Assert.Null(s.Cache);
            }
        }

        [Fact]
        public void Un_gruppo_entra_nella_cache_con_gli_articoli_del_suo_tipo()
        {
            using (Sessione s = new Sessione(Sessione.Modello +
                "GroupType; GT-1; Gruppo muri; Descrizione:Text:String=" + Sessione.Articolo + "\n" +
                "Group; G-1; Gruppo 1; Type=GT-1; Members=W-1,W-2\n"))
            {
                // The group has no article of its own; its entry takes the single article of its
                // type GT-1, whose Descrizione holds Sessione.Articolo.
                Assert.Equal(15, s.Cache.Elementi["G-1"]._InfosT._ArtList.Single().nIdArticolo);
            }
        }

        [Fact]
        public void Idle_mostra_la_somma_degli_importi_del_server()
        {
            using (Sessione s = new Sessione())
            {
                // 12.5 a square metre of Area: 10 m² and 20 m².
                Assert.Equal(Totale(375), s.Esegui("idle"));
                // 12.5 times 10 m² gives W-1's 125; W-2's 20 m² gives 250, for the 375 above.
                Assert.Equal(125, s.Cache.Elementi["W-1"]._dImportoTotale, 3);
                // Only the changed element is sent again.
                s.Esegui("set W-1 Area 53.8195");
                // W-1 is resent and now gives 62.5, W-2 keeps 250, so the total is 312.5.
                Assert.Equal(Totale(312.5), s.Esegui("idle"));
            }
        }

        [Fact]
        public void Un_elemento_eliminato_esce_dalla_cache_e_dal_totale()
        {
            using (Sessione s = new Sessione())
            {
                s.Esegui("idle");
                s.Esegui("delete W-2");
                Assert.False(s.Cache.Elementi.ContainsKey("W-2"));
                // W-2's 250 leaves the total, leaving only W-1's 125.
                Assert.Equal(Totale(125), s.Esegui("idle"));
            }
        }

        [Fact]
        public void Invio_nel_totale_ricostruisce_la_cache_e_rimanda_tutto()
        {
            using (Sessione s = new Sessione())
            {
                s.Esegui("idle");
                CSCache.CSElemCache w1 = s.Cache.Elementi["W-1"];
                s.Esegui("enter");
                Assert.NotSame(w1, s.Cache.Elementi["W-1"]);
                Assert.All(s.Cache.Elementi.Values, e => Assert.True(e._bRicalcolateNeeded));
                // The next idle resends every flagged entry and clears all flags, giving the same
                // 375 as before.
                Assert.Equal(Totale(375), s.Esegui("idle"));
                Assert.All(s.Cache.Elementi.Values, e => Assert.False(e._bRicalcolateNeeded));
            }
        }
    }
}
