/*
 * Checks the rules under the linking commands directly, without running the host's commands.
 * CSMosElemInfo link text is traced through a round trip and through malformed records. CSGlobals
 * parsing, formula substitution, classification and unit conversion are checked against small
 * models that RevitHost.Modello.Leggi builds from text. CSElemCache inheritance is toggled flag by
 * flag, and ReviLinkArticoliList remapping is traced. Tests that set the configured parameter
 * names call CSCache.InvalidatePNames right after, and the culture change is undone in a finally
 * block.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using Xunit;
using Tipo = ReviLink2k11n.CSGlobals.TipoElemento;

namespace ReviLink2k11n.Tests
{
    /// <summary>The rules that the jobs rest on.</summary>
    public class RegoleTests
    {
        /// <summary>
        /// A Wall subclass with its own class name, used to show that classification goes by the
        /// exact class name.
        /// </summary>
        class MuroDerivato : Wall { }

        static CSMosElemInfo.CSMosArtInfo Art(int id)
        {
            // One article with the given id, -2 and "1" in the next two fields, and the rest
            // empty.
            return new CSMosElemInfo.CSMosArtInfo(0, id, -2, "1", "", "", "", "", "");
        }

        [Fact]
        public void Testo_di_collegamento_scritto_e_riletto()
        {
            CSMosElemInfo info = new CSMosElemInfo();
            info._ArtList.Add(new CSMosElemInfo.CSMosArtInfo(1, 15, -2, "12.5", "\"Area\"", "", "", "", ""));
            info._CapList.Add(new CSMosElemInfo.CSMosCapInfo(0, "CAP-1"));
            info._bEreditaSic = false;
            string testo = info.ToString();
            // Each section is "[1!", a kind letter and its inherit flag, then entries after "§"
            // with "|" between fields, and empty fields written as a space. Safety is written with
            // no entries because its flag is false. Maintenance, still inheriting and empty, is
            // left out.
            Assert.Equal("[1!A!1!§1|15|-2|12.5|\"Area\"| | | | [1!C!1!§0|CAP-1[1!S!0!", testo);
            Assert.Equal("[1!S!0!", info.SicsToString());
            Assert.Equal("", info.MansToString());

            CSMosElemInfo letto = new CSMosElemInfo();
            letto._bEreditaMan = false;
            // Loading with true clears first, so _bEreditaMan, set false above, is true again
            // because the text has no M section.
            Assert.True(letto.LoadFromString(testo, true));
            Assert.Equal(testo, letto.ToString());
            Assert.False(letto._bEreditaSic);
            Assert.True(letto._bEreditaMan);

            // A quantity formula stays only where price and measures are empty.
            letto.LoadFromString("[1!A!1!§0|16|-2| | | | |3| §0|17|-2|5| | | |3| ", true);
            // The second entry has 5 in its fourth field, so its formula "3" is emptied; the first
            // keeps it.
            Assert.Equal(new[] { "3", "" }, letto._ArtList.Select(a => a.strFrmQta));
            // Without clearing, records are added to the lists.
            letto.LoadFromString("[1!A!0!§0|18|-2| | | | | | ", false);
            // Loading with false appends: two articles plus one make 3, and the "0" after A turns
            // _bEreditaArt off.
            Assert.Equal(3, letto._ArtList.Count);
            Assert.False(letto._bEreditaArt);
        }

        [Fact]
        public void Record_malformati_corti_e_di_versione_nuova_scartati()
        {
            CSMosElemInfo info = new CSMosElemInfo();
            // Only the third of the five article entries is kept; the others have a leading 3, an
            // id of 0, too few fields or one field too many. The version-2 C section is skipped
            // whole, SIC-1 is dropped for its extra field, and the X section is ignored.
            Assert.True(info.LoadFromString(
                "[1!A!1!§3|15|-2| | | | | | §0|0|-2| | | | | | §0|15|-2| | | | | | §0|17|-2| | | §0|19|-2| | | | | | | " +
                "[2!C!0!§0|CAP-9[1!S!1!§0|SIC-1|x§1|SIC-2[1!X!0!§0|Y", true));
            Assert.Equal(new[] { 15 }, info._ArtList.Select(a => a.nIdArticolo));
            Assert.Empty(info._CapList);
            // The skipped C section leaves the default flag untouched.
            Assert.True(info._bEreditaCap);
            Assert.Equal(new[] { "SIC-2" }, info._SicList.Select(c => c.strGuidSic));
            Assert.Empty(info._ManList);
        }

        [Fact]
        public void Numeri_e_formule()
        {
            Assert.Equal(1.5, CSGlobals.ParseStringToDouble("1.5"));
            // The comma is not a decimal mark here, so "1,5" reads as 15; unparsable text and null
            // both give 0.
            Assert.Equal(15, CSGlobals.ParseStringToDouble("1,5"));
            Assert.Equal(0, CSGlobals.ParseStringToDouble("abc"));
            Assert.Equal(0, CSGlobals.ParseStringToDouble(null));
            Assert.Equal(-2, CSGlobals.ParseStringToInt("-2"));
            // Integers are not truncated: "2.5" gives 0, and so does a value beyond int range.
            Assert.Equal(0, CSGlobals.ParseStringToInt("2.5"));
            Assert.Equal(0, CSGlobals.ParseStringToInt("3000000000"));

            CultureInfo prima = Thread.CurrentThread.CurrentCulture;
            // Formula substitution depends on the thread culture, which the finally block restores
            // for later tests.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
            try
            {
                string formula = "\"H\"*2+\"L\"+\"N\"+\"h\"";
                CSGlobals.ProcessArtsFormule(ref formula, new List<RevitPropInfo2>
                {
                    new RevitPropInfo2("H", 3.5), new RevitPropInfo2("L", "1,5"), new RevitPropInfo2("N", null)
                });
                // The double 3.5 and the string "1,5" both come out with \d as decimal mark. "N",
                // whose value is null, becomes empty. Lowercase "h" is not in the list and stays
                // quoted, so names match case-sensitively.
                Assert.Equal("3\\d5*2+1\\d5++\"h\"", formula);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = prima;
            }
        }

        [Fact]
        public void Classificazione_e_collegabilita()
        {
            Document doc = RevitHost.Modello.Leggi(
                "Wall; W; w\nWallType; WT; wt; Descrizione:Text:String=\nFamilyInstance; FI; fi\nLevel; L; l\nPhase; P; p\n" +
                "Room; R; r\nGroup; G; g\nElement; E; e; Descrizione:Text:String=\nFamilySymbol; FS; fs\nMullionType; MT; mt\nFamily; F; f\n");
            Dictionary<string, Tipo> attesi = new Dictionary<string, Tipo>
            {
                { "W", Tipo.TEHOW }, { "WT", Tipo.TEETHOAWT }, { "FI", Tipo.TEIFI }, { "L", Tipo.TEL }, { "P", Tipo.TEP },
                { "R", Tipo.TEER }, { "G", Tipo.TEGRP }, { "E", Tipo.TEElement }, { "FS", Tipo.TEETIOFS }, { "MT", Tipo.TEETIOFSMT }, { "F", Tipo.TEFBF }
            };
            foreach (KeyValuePair<string, Tipo> atteso in attesi)
                Assert.Equal(atteso.Value, CSGlobals.GetTipoElemento(doc.get_Element(atteso.Key)));
            // The exact class name counts, not its base.
            Assert.Equal(Tipo.TEUnknow, CSGlobals.GetTipoElemento(new MuroDerivato()));

            // Walls and unknown classes can be linked; levels, phases and families cannot.
            Assert.True(CSGlobals.IsTipoElementoAssociable(Tipo.TEHOW));
            Assert.True(CSGlobals.IsTipoElementoAssociable(Tipo.TEUnknow));
            Assert.False(CSGlobals.IsTipoElementoAssociable(Tipo.TEL));
            Assert.False(CSGlobals.IsTipoElementoAssociable(Tipo.TEP));
            Assert.False(CSGlobals.IsTipoElementoAssociable(Tipo.TEFBF));

            // Only a host object's type carries the link parameters that the commands set.
            CSGlobals.SetConfigParam("Descrizione", "Commenti", "Costo");
            CSCache.InvalidatePNames();
            Parameter par;
            Assert.True(CSGlobals.GetMosaicoParameters(doc.get_Element("WT"), out par, false));
            Assert.Equal("Descrizione", par.Definition.Name);
            // With the flag true the same type gives false; its row defines only Descrizione.
            Assert.False(CSGlobals.GetMosaicoParameters(doc.get_Element("WT"), out par, true));
            // E has a Descrizione parameter too, yet a plain Element is refused.
            Assert.False(CSGlobals.GetMosaicoParameters(doc.get_Element("E"), out par, false));
        }

        [Fact]
        public void Eredita_dei_dati_del_tipo()
        {
            // Built with no document or element, so only the type data _InfosT and element data
            // _InfosE are used.
            CSCache.CSElemCache c = new CSCache.CSElemCache(null, null);
            c._InfosT._ArtList.Add(Art(1));
            c._InfosT._CapList.Add(new CSMosElemInfo.CSMosCapInfo(0, "C"));
            c._InfosT._SicList.Add(new CSMosElemInfo.CSMosSicInfo(0, "S"));
            Assert.True(c.HasArticoli);
            // The element stops inheriting and has no articles of its own, so the type's article
            // no longer counts.
            c._InfosE._bEreditaArt = false;
            Assert.False(c.HasArticoli);
            c._InfosE._ArtList.Add(Art(2));
            Assert.True(c.HasArticoli);
            // Each kind follows its own flag.
            c._InfosE._bEreditaCap = false;
            Assert.False(c.HasCapitolati);
            Assert.True(c.HasSicurezza);
            Assert.False(c.HasManutenzione);
            // With no element data, the type's chapters count again.
            c._InfosE = null;
            Assert.True(c.HasCapitolati);
        }

        [Fact]
        public void Conversioni_delle_quantita()
        {
            CSGlobals.SetConfigParam("Descrizione", "Commenti", "Costo");
            CSCache.InvalidatePNames();
            Document doc = RevitHost.Modello.Leggi(
                "WallType; WT; wt; Area:Area:Double=10; Lung:Length:Integer=10; Vol:Volume:Double=100; Num:Integer:Double=2.9; " +
                "Neg:Integer:Double=-2.9; N:Number:Double=1.25; Costo:Currency:Double=0; Testo:Text:String=ciao; Descrizione:Text:String=" + Sessione.Articolo + "\n" +
                "Wall; W; w; Type=WT; Width=0.5; Material=Mat:10:100; Material=Zero:0:5\n");
            List<RevitPropInfo2> valori = new List<RevitPropInfo2>();
            bool costo = false;
            Assert.Equal(Sessione.Articolo, CSCache.CSElemCache.GetMosaicoAttribData(doc.get_Element("WT").Parameters, ref valori, ref costo));
            Assert.True(costo);
            // Values are converted from feet: Area 10 gives 0.9290304, and Lung 10 gives 3.048
            // though stored as Integer. Num 2.9 and Neg -2.9 become the ints 2 and -2, cut toward
            // zero. Costo is left out of the list but sets the flag, the text parameter is left
            // out, and Descrizione comes back as the result.
            Assert.Equal(new object[] { 0.9290304, 3.048, 2.831685, 2, -2, 1.25 }, valori.Select(v => v.objPValue).ToArray(), new Circa());
            Assert.Equal(new[] { "Area", "Lung", "Vol", "Num", "Neg", "N" }, valori.Select(v => v.strPName));

            valori.Clear();
            CSGlobals.GetMaterialsAreaVolumeAttribData(doc.get_Element("W"), ref valori);
            // Mat's 10 ft² and 100 ft³ give 0.9290304 and 2.8316846592. Zero has no Area entry,
            // its area being 0, and its 5 ft³ give 0.14158423296.
            Assert.Equal(new[] { "Mat.Area", "Mat.Volume", "Zero.Volume" }, valori.Select(v => v.strPName));
            Assert.Equal(new object[] { 0.9290304, 2.8316846592, 0.14158423296 }, valori.Select(v => v.objPValue).ToArray(), new Circa());

            CSCache.CSElemCache muro = new CSCache.CSElemCache(doc, doc.get_Element("W"));
            Assert.Equal("WT", muro._UniqueIdTipo);
            // Width 0.5 ft becomes a Spessore of 0.1524 m (0.5 × 0.3048).
            Assert.Equal(0.1524, (double)muro.ParametriMosaico.Single(p => p.strPName == "Spessore").objPValue, 9);
        }

        /// <summary>
        /// Loose equality for the expected arrays: the types must match, so int 2 differs from
        /// double 2.0, and doubles may differ by under 1e-9.
        /// </summary>
        class Circa : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b)
            {
                return a.GetType() == b.GetType() && System.Math.Abs(System.Convert.ToDouble(a) - System.Convert.ToDouble(b)) < 1e-9;
            }
            /// <summary>
            /// A constant hash leaves every decision to Equals.
            /// </summary>
            public int GetHashCode(object o) { return 0; }
        }

        [Fact]
        public void Rimappatura_degli_articoli()
        {
            ReviLinkArticoliList lista = new ReviLinkArticoliList();
            // The entry with a leading 2 and the four-field entry ending in x are dropped, as the
            // ToString below shows.
            lista.LoadArtsFromString("§1|0|15|\"A\"*2|0.00§1|1|16||§2|0|17||§1|0|18|x");
            Assert.Equal("§1|0|15|\"A\"*2|0.00§1|1|16||", lista.ToString());

            ReviLinkChangedArts mappa = new ReviLinkChangedArts();
            Assert.True(mappa.IsEmpty());
            // An empty map changes nothing, and the call returns false.
            Assert.False(lista.ChangeArtsFrom(ref mappa));
            mappa.AddArtInfo(1, 16, 40);
            // A second positive mapping for the same pair is ignored, so 40 stays.
            mappa.AddArtInfo(1, 16, 41);
            mappa.AddArtInfo(0, 15, 0);
            // A positive mapping added after a non-positive one is the one used.
            mappa.AddArtInfo(0, 15, 42);
            Assert.Equal(40, mappa.GetNewIdArt(1, 16));
            Assert.Equal(-1, mappa.GetNewIdArt(0, 99));
            Assert.True(lista.ChangeArtsFrom(ref mappa));
            // Entries are keyed by their second field and id: (0,15) becomes 42, and (1,16)
            // becomes 40 with its second field set to 0.
            Assert.Equal("§1|0|42|\"A\"*2|0.00§1|0|40||", lista.ToString());
        }
    }
}
