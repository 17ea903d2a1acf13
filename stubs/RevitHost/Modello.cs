// Part of the program that plays the host's part (not the host): reads a model from a plain text file.
// One element a line, fields split by ';':  Class; UNIQUE-ID; Name; key=value; ...
//   Class      a class of the API stand-in (Wall, WallType, Level, Phase, ...) or Category
//   Type=UID   the element's type (a family instance's symbol); Level, PhaseCreated, PhaseDemolished, Category, Parent, Family, Host,
//              Room: references by unique id; Members=UID,UID for a group
//   Width=0.984, Elevation=..., StructuralType=Beam, Boundary=4 (sides of a room): properties
//   FamilyName=...                       the family name of a system type
//   Name:ParameterType:StorageType=value a parameter (value runs to the next ';')
//   Material=Name:area:volume            a material of the element, with its area and volume
// Lengths, areas and volumes are in the host's internal units: feet, square and cubic feet.
// Blank lines and lines that start with '#' are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;

namespace RevitHost
{
    public static class Modello
    {
        public static Document Carica(string percorso)
        {
            Document doc = Leggi(File.ReadAllText(percorso, Encoding.UTF8));
            doc.PathName = Path.GetFullPath(percorso);
            doc.Title = Path.GetFileNameWithoutExtension(percorso);
            return doc;
        }

        public static Document Leggi(string testo)
        {
            Document doc = new Document();
            Dictionary<string, Category> categorie = new Dictionary<string, Category>();
            List<KeyValuePair<object, string[]>> righe = new List<KeyValuePair<object, string[]>>();
            int prossimoId = 1000;
            foreach (string riga in testo.Split('\n').Select(r => r.TrimEnd('\r')))
            {
                if (riga.Trim().Length == 0 || riga.TrimStart().StartsWith("#"))
                    continue;
                string[] campi = riga.Split(';').Select(c => c.TrimStart()).ToArray();
                object oggetto;
                if (campi[0] == "Category")
                {
                    oggetto = categorie[campi[1]] = new Category { Id = new ElementId(prossimoId++), Name = campi[2] };
                }
                else
                {
                    Type tipo = typeof(Element).Assembly.GetTypes().FirstOrDefault(t => t.Name == campi[0] && typeof(Element).IsAssignableFrom(t));
                    if (tipo == null)
                        throw new FormatException("classe sconosciuta: " + campi[0]);
                    Element e = (Element)Activator.CreateInstance(tipo);
                    e.Id = new ElementId(prossimoId++);
                    e.UniqueId = campi[1];
                    e.Name = campi[2];
                    e.Document = doc;
                    doc.Elementi.Add(e);
                    oggetto = e;
                }
                righe.Add(new KeyValuePair<object, string[]>(oggetto, campi.Skip(3).ToArray()));
            }
            // References are resolved once every element exists.
            foreach (KeyValuePair<object, string[]> riga in righe)
            {
                foreach (string campo in riga.Value.Where(c => c.Length > 0))
                {
                    int uguale = campo.IndexOf('=');
                    string chiave = campo.Substring(0, uguale).Trim(), valore = campo.Substring(uguale + 1);
                    Element e = riga.Key as Element;
                    if (chiave.Contains(":"))
                    {
                        string[] def = chiave.Split(':');
                        StorageType storage = (StorageType)Enum.Parse(typeof(StorageType), def[2]);
                        e.Parameters.Insert(new Parameter(e, new Definition(def[0], (ParameterType)Enum.Parse(typeof(ParameterType), def[1])),
                            storage, Valore(doc, storage, valore)));
                    }
                    else if (chiave == "Type")
                        e.TipoId = Trova(doc, valore).Id;
                    else if (chiave == "FamilyName")
                        e.NomeFamiglia = valore;
                    else if (chiave == "Material")
                    {
                        string[] m = valore.Split(':');
                        Material mat = doc.Elementi.OfType<Material>().FirstOrDefault(x => x.Name == m[0]);
                        if (mat == null)
                        {
                            mat = new Material { Id = new ElementId(prossimoId++), UniqueId = "MAT-" + m[0], Name = m[0], Document = doc };
                            doc.Elementi.Add(mat);
                        }
                        e.Quantita[mat] = new[] { Numero(m[1]), Numero(m[2]) };
                    }
                    else
                    {
                        System.Reflection.PropertyInfo prop = riga.Key.GetType().GetProperty(chiave);
                        Type t = prop.PropertyType;
                        object v;
                        if (t == typeof(Category))
                            v = categorie[valore];
                        else if (typeof(Element).IsAssignableFrom(t))
                            v = Trova(doc, valore);
                        else if (t == typeof(ElementSet))
                        {
                            ElementSet set = new ElementSet();
                            foreach (string uid in valore.Split(','))
                                set.Insert(Trova(doc, uid.Trim()));
                            v = set;
                        }
                        else if (t == typeof(BoundarySegmentArrayArray))
                        {
                            BoundarySegmentArrayArray lati = new BoundarySegmentArrayArray();
                            for (int i = int.Parse(valore); i > 0; i--)
                                lati.Insert(new object());
                            v = lati;
                        }
                        else if (t.IsEnum)
                            v = Enum.Parse(t, valore);
                        else
                            v = Convert.ChangeType(valore, t, CultureInfo.InvariantCulture);
                        prop.SetValue(riga.Key, v);
                    }
                }
            }
            return doc;
        }

        /// <summary>A parameter's value from its text, by its storage type.</summary>
        public static object Valore(Document doc, StorageType storage, string testo)
        {
            switch (storage)
            {
                case StorageType.Double: return Numero(testo);
                case StorageType.Integer: return int.Parse(testo, CultureInfo.InvariantCulture);
                case StorageType.ElementId: return Trova(doc, testo).Id;
                default: return testo;
            }
        }

        private static double Numero(string testo)
        {
            return double.Parse(testo, CultureInfo.InvariantCulture);
        }

        private static Element Trova(Document doc, string uid)
        {
            Element e = doc.get_Element(uid);
            if (e == null)
                throw new FormatException("elemento non trovato: " + uid);
            return e;
        }
    }
}
