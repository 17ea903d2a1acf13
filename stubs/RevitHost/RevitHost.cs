// Plays the host's part for the add-in, and no more: it is NOT the host (a CAD program), only a short
// program over the API stand-in in stubs/Revit. Like the host, it reads the add-in manifests beside it,
// loads the assembly, creates the application class and calls OnStartup; it opens a model (a text file,
// see Modello.cs) and raises DocumentOpened and ViewActivated; then it reads commands from standard
// input, one a line (see README.md), and prints what came of each. OnShutdown is called when the input ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace RevitHost
{
    public class Host
    {
        private readonly TextWriter _uscita;
        private readonly List<IExternalApplication> _addIns = new List<IExternalApplication>();

        public Host(TextWriter uscita)
        {
            _uscita = uscita;
            ControlledApp = new ControlledApplication();
            UIApp = new UIControlledApplication(ControlledApp);
            App = new Application();
            UIApplication = new UIApplication(App);
        }

        public ControlledApplication ControlledApp { get; private set; }
        public UIControlledApplication UIApp { get; private set; }
        public Application App { get; private set; }
        public UIApplication UIApplication { get; private set; }
        public Document Documento { get; private set; }

        /// <summary>Loads every add-in that the manifests in the folder name, and starts it.</summary>
        public void Avvia(string cartella)
        {
            foreach (string manifesto in Directory.GetFiles(cartella, "*.addin"))
            {
                XmlDocument xml = new XmlDocument();
                xml.Load(manifesto);
                // Only AddIn entries of Type Application are loaded; Revit also registers manifest
                // entries of Type Command as external commands, which this program skips.
                foreach (XmlElement addIn in xml.SelectNodes("/RevitAddIns/AddIn[@Type='Application']"))
                {
                    string assembly = Path.Combine(Path.GetDirectoryName(manifesto), addIn["Assembly"].InnerText);
                    IExternalApplication app = (IExternalApplication)Assembly.LoadFrom(assembly).CreateInstance(addIn["FullClassName"].InnerText);
                    _uscita.WriteLine("{0}: OnStartup {1}", addIn["Name"].InnerText, app.OnStartup(UIApp));
                    _addIns.Add(app);
                }
            }
        }

        public void Termina()
        {
            foreach (IExternalApplication app in _addIns)
                _uscita.WriteLine("OnShutdown {0}", app.OnShutdown(UIApp));
            _addIns.Clear();
        }

        /// <summary>Opens the model as the active document.</summary>
        public Document Apri(string percorso)
        {
            Documento = Modello.Carica(percorso);
            App.Documents.Insert(Documento);
            UIApplication.ActiveUIDocument = new UIDocument(Documento);
            ControlledApp.OnOpened(new DocumentOpenedEventArgs(Documento));
            UIApp.OnViewActivated(Documento);
            return Documento;
        }

        public void Esegui(string riga)
        {
            string[] parti = riga.Trim().Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
            if (parti.Length == 0)
                return;
            try
            {
                switch (parti[0])
                {
                    case "select":
                        SelElementSet sel = SelElementSet.Create();
                        foreach (string uid in riga.Trim().Split(' ').Skip(1).Where(u => u.Length > 0))
                            sel.Add(Trova(uid));
                        UIApplication.ActiveUIDocument.Selection.Elements = sel;
                        _uscita.WriteLine("selezionati: {0}", sel.Size);
                        break;
                    case "click":
                        Premi(parti[1]);
                        break;
                    case "set":
                        Element elem = Trova(parti[1]);
                        Parameter par = elem.Parameters.Cast<Parameter>().First(p => p.Definition.Name == parti[2]);
                        par.Value = Modello.Valore(Documento, par.StorageType, parti.Length > 3 ? parti[3] : "");
                        Cambiato(new[] { elem.Id }, new ElementId[0]);
                        break;
                    case "delete":
                        Element eliminato = Trova(parti[1]);
                        // Only the named element is removed and reported deleted; Revit also
                        // deletes elements that depend on the deleted one, such as hosted
                        // instances, and reports them in the same event.
                        Documento.Elementi.Remove(eliminato);
                        Cambiato(new ElementId[0], new[] { eliminato.Id });
                        break;
                    case "idle":
                        // Idling is raised once for each idle line; Revit raises it repeatedly on
                        // its own whenever it is idle.
                        UIApp.OnIdling(UIApplication);
                        _uscita.WriteLine("Importo totale: {0}", BoxTotale().Value);
                        break;
                    case "enter":
                        BoxTotale().OnEnterPressed();
                        break;
                    case "show":
                        foreach (Parameter p in Trova(parti[1]).Parameters)
                            _uscita.WriteLine("{0} = {1}", p.Definition.Name, p.AsValueString());
                        break;
                    case "close":
                        ControlledApp.OnClosing(new DocumentClosingEventArgs(Documento, Documento.GetHashCode()));
                        App.Documents.Lista.Remove(Documento);
                        UIApplication.ActiveUIDocument = null;
                        ControlledApp.OnClosed(new DocumentClosedEventArgs(Documento.GetHashCode()));
                        break;
                    default:
                        _uscita.WriteLine("comando sconosciuto: {0}", parti[0]);
                        break;
                }
            }
            catch (Exception ex)
            {
                _uscita.WriteLine("errore: {0}", ex.Message);
            }
        }

        private Element Trova(string uid)
        {
            Element e = Documento.get_Element(uid);
            if (e == null)
                throw new ArgumentException("elemento non trovato: " + uid);
            return e;
        }

        private TextBox BoxTotale()
        {
            return UIApp.GetRibbonPanels().SelectMany(p => p.GetItems()).OfType<TextBox>().First(t => t.Name == "Importo totale");
        }

        /// <summary>Runs a ribbon button as the host does: availability first, then the command.</summary>
        private void Premi(string nome)
        {
            PushButton pb = UIApp.GetRibbonPanels().SelectMany(p => p.GetItems())
                .SelectMany(i => i is PulldownButton ? ((PulldownButton)i).GetItems().Cast<RibbonItem>() : new[] { i })
                .OfType<PushButton>().FirstOrDefault(b => b.Name == nome);
            if (pb == null)
            {
                _uscita.WriteLine("pulsante non trovato: {0}", nome);
                return;
            }
            Assembly assembly = Assembly.LoadFrom(pb.AssemblyName);
            CategorySet categorie = new CategorySet();
            if (UIApplication.ActiveUIDocument != null)
                foreach (Element e in UIApplication.ActiveUIDocument.Selection.Elements)
                    if (e.Category != null)
                        categorie.Insert(e.Category);
            // With no availability class the command runs in any state, even after close; Revit by
            // default greys out such commands when no document is open.
            if (!string.IsNullOrEmpty(pb.AvailabilityClassName))
            {
                IExternalCommandAvailability disp = (IExternalCommandAvailability)assembly.CreateInstance(pb.AvailabilityClassName);
                // Availability is asked only on a click; Revit asks again as the state of its UI
                // changes, to enable or grey out the button.
                if (!disp.IsCommandAvailable(UIApplication, categorie))
                {
                    _uscita.WriteLine("{0}: disabilitato", nome);
                    return;
                }
            }
            IExternalCommand cmd = (IExternalCommand)assembly.CreateInstance(pb.ClassName);
            string messaggio = "";
            // Like the host, a command in automatic transaction mode may change the model while it runs.
            TransactionAttribute transazione = (TransactionAttribute)Attribute.GetCustomAttribute(cmd.GetType(), typeof(TransactionAttribute));
            Documento.IsModifiable = transazione != null && transazione.Mode == TransactionMode.Automatic;
            Result res;
            try
            {
                res = cmd.Execute(new ExternalCommandData(UIApplication), ref messaggio, new ElementSet());
            }
            finally
            {
                Documento.IsModifiable = false;
            }
            _uscita.WriteLine("{0}: {1} {2}", nome, res, messaggio);
            // Like the host when a command's transaction ends.
            if (Documento.Modificati.Count > 0)
                Cambiato(Documento.Modificati.Distinct().ToList(), new ElementId[0]);
        }

        /// <summary>Raises DocumentChanged; the program adds no elements, so none is reported added.</summary>
        private void Cambiato(ICollection<ElementId> modificati, ICollection<ElementId> eliminati)
        {
            Documento.Modificati.Clear();
            ControlledApp.OnChanged(new DocumentChangedEventArgs(Documento, new ElementId[0], modificati, eliminati));
        }

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("uso: RevitHost.exe MODELLO < comandi");
                return 2;
            }
            Host host = new Host(Console.Out);
            host.Avvia(AppDomain.CurrentDomain.BaseDirectory);
            host.Apri(args[0]);
            string riga;
            while ((riga = Console.In.ReadLine()) != null)
                host.Esegui(riga);
            host.Termina();
            return 0;
        }
    }
}
