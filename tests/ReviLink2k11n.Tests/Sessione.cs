using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace ReviLink2k11n.Tests
{
    /// <summary>
    /// The add-in as the program joins it: the host's program loads it through its manifest, opens a
    /// model and runs the commands of its input.
    /// </summary>
    sealed class Sessione : IDisposable
    {
        public static readonly string Cartella = Path.GetDirectoryName(typeof(Sessione).Assembly.Location);

        public const string Articolo = "[1!A!1!§0|15|-2|12.5|\"Area\"| | | | ";
        /// <summary>A wall type linked to one article, two walls of that type, 10 and 20 m² of Area.</summary>
        public const string Modello =
            "Category; CAT-MURI; Muri\n" +
            "Level; LIV-0; Piano terra; Elevation=3.2808; ProjectElevation=3.2808\n" +
            "Phase; FASE-1; Nuova costruzione\n" +
            "Phase; FASE-2; Demolizioni\n" +
            "WallType; WT-30; Muro 30 cm; FamilyName=Muro di base; Descrizione:Text:String=" + Articolo + "; Commenti:Text:String=\n" +
            "Wall; W-1; Muro nord; Type=WT-30; Category=CAT-MURI; Level=LIV-0; PhaseCreated=FASE-1; Width=0.984; Area:Area:Double=107.639; Material=Laterizio:107.639:31.78\n" +
            "Wall; W-2; Muro sud; Type=WT-30; Category=CAT-MURI; Level=LIV-0; PhaseCreated=FASE-1; PhaseDemolished=FASE-2; Width=0.984; Area:Area:Double=215.278\n";

        private readonly StringWriter _uscita = new StringWriter();

        public Sessione(string modello = Modello)
        {
            // The default names of the link parameters, whatever an earlier run saved.
            CSGlobals.SetConfigParam("Descrizione", "Commenti", "Costo");
            CSCache.InvalidatePNames();
            Host = new RevitHost.Host(_uscita);
            Host.Avvia(Cartella);
            string file = Path.Combine(Path.GetTempPath(), "revilink-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, modello);
            Host.Apri(file);
        }

        public RevitHost.Host Host { get; private set; }
        public Document Doc { get { return Host.Documento; } }
        public CSCache.CSDocCache Cache { get { return CSGlobals.RL._Cache.GetCachedDoc(Doc); } }

        /// <summary>Runs the lines and gives what the program printed for them.</summary>
        public string Esegui(params string[] righe)
        {
            int inizio = _uscita.GetStringBuilder().Length;
            foreach (string riga in righe)
                Host.Esegui(riga);
            if (_errore != null)
                throw new Exception("nel form", _errore);
            return _uscita.ToString().Substring(inizio).Replace("\r", "");
        }

        public string Parametro(string uid, string nome)
        {
            return Doc.get_Element(uid).Parameters.Cast<Parameter>().First(p => p.Definition.Name == nome).AsString();
        }

        /// <summary>The link text that the estimating program's window would give.</summary>
        public static void Scegli(string testo)
        {
            string file = Path.Combine(Path.GetTempPath(), "revilink-scelta.txt");
            File.WriteAllText(file, testo);
            Environment.SetEnvironmentVariable("REVISERVER_SCELTA", file);
        }

        private Exception _errore;

        /// <summary>
        /// When a modal form of type T (and of that class name, where given) opens, runs the action on it in its own message loop. A failure
        /// closes the form and is thrown again by the next Esegui.
        /// </summary>
        public void AllApertura<T>(Action<T> azione, string tipo = null) where T : Form
        {
            Timer timer = new Timer { Interval = 50 };
            T visto = null;
            timer.Tick += (s, e) =>
            {
                // Not while the form loads or shows itself (their DoEvents run this timer too): only once
                // it has been seen open on an earlier tick.
                if (new System.Diagnostics.StackTrace().GetFrames().Any(f => f.GetMethod().Name == "OnLoad" || f.GetMethod().Name == "OnShown"))
                    return;
                T form = visto;
                visto = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (tipo == null || f.GetType().Name == tipo));
                if (form == null || form != visto)
                    return;
                timer.Stop();
                timer.Dispose();
                try
                {
                    azione(form);
                }
                catch (Exception ex)
                {
                    _errore = ex;
                    form.Close();
                }
            };
            timer.Start();
        }

        /// <summary>A private control of a form, by its field name.</summary>
        public static C Campo<C>(Form form, string nome)
        {
            return (C)form.GetType().GetField(nome, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).GetValue(form);
        }

        public void Dispose()
        {
            Host.Termina();
        }
    }
}
