// Stand-in for the host's API (Autodesk.Revit.DB): not the host. Only what src/ uses, written from its use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Id of an element: compared by value; -1 is the invalid id.</summary>
    public class ElementId
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);
        public ElementId(int id) { IntegerValue = id; }
        public int IntegerValue { get; private set; }

        public override bool Equals(object obj)
        {
            ElementId altro = obj as ElementId;
            return !ReferenceEquals(altro, null) && altro.IntegerValue == IntegerValue;
        }
        public override int GetHashCode() { return IntegerValue; }
        public override string ToString() { return IntegerValue.ToString(); }
        public static bool operator ==(ElementId a, ElementId b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }
        public static bool operator !=(ElementId a, ElementId b) { return !(a == b); }
    }

    /// <summary>A list of API objects, as the host's sets and arrays are.</summary>
    public class APISet<T> : IEnumerable
    {
        internal readonly List<T> Lista = new List<T>();
        public int Size { get { return Lista.Count; } }
        public bool IsEmpty { get { return Lista.Count == 0; } }
        public bool Insert(T item) { if (Lista.Contains(item)) return false; Lista.Add(item); return true; }
        public IEnumerator GetEnumerator() { return Lista.GetEnumerator(); }
    }

    public class APIIterator : IEnumerator
    {
        private readonly IEnumerator _en;
        internal APIIterator(IEnumerable items) { _en = items.GetEnumerator(); }
        public bool MoveNext() { return _en.MoveNext(); }
        public object Current { get { return _en.Current; } }
        public void Reset() { _en.Reset(); }
    }

    public class ElementSet : APISet<Element> { }
    public class ParameterSet : APISet<Parameter> { public ParameterSetIterator ForwardIterator() { return new ParameterSetIterator(Lista); } }
    public class ParameterSetIterator : APIIterator { internal ParameterSetIterator(IEnumerable i) : base(i) { } }
    public class FamilySymbolSet : APISet<FamilySymbol> { public FamilySymbolSetIterator ForwardIterator() { return new FamilySymbolSetIterator(Lista); } }
    public class FamilySymbolSetIterator : APIIterator { internal FamilySymbolSetIterator(IEnumerable i) : base(i) { } }
    public class MaterialSet : APISet<Material> { }
    public class PhaseArray : APISet<Phase> { }
    public class CategorySet : APISet<Category> { }
    public class BoundarySegmentArrayArray : APISet<object> { }

    public enum BuiltInParameter { ELEM_FAMILY_PARAM = -1002002 }
    public enum StorageType { None, Integer, Double, String, ElementId }
    public enum ParameterType { Invalid, Text, Integer, Number, Length, Area, Volume, URL, Material, YesNo, Currency, Angle }

    public class Definition
    {
        internal Definition(string name, ParameterType tipo) { Name = name; ParameterType = tipo; }
        public string Name { get; private set; }
        public ParameterType ParameterType { get; private set; }
    }

    public class Parameter
    {
        internal Element Owner;
        internal object Value;
        internal Parameter(Element owner, Definition def, StorageType storage, object value)
        {
            Owner = owner; Definition = def; StorageType = storage; Value = value;
        }
        public Definition Definition { get; private set; }
        public StorageType StorageType { get; private set; }
        public string AsString() { return StorageType == StorageType.String ? (string)Value : null; }
        public double AsDouble() { return StorageType == StorageType.Double ? (double)Value : 0.0; }
        public int AsInteger() { return StorageType == StorageType.Integer ? (int)Value : 0; }
        public ElementId AsElementId() { return StorageType == StorageType.ElementId ? (ElementId)Value : ElementId.InvalidElementId; }
        /// <summary>
        /// This gives the stored value through Convert.ToString, with no units. Revit's
        /// AsValueString gives the value formatted as its user interface shows it, with display
        /// units.
        /// </summary>
        public string AsValueString() { return Value == null ? null : Convert.ToString(Value); }

        /// <summary>Changes a text value and records its element as modified in the document.</summary>
        public bool Set(string value)
        {
            if (Owner != null && Owner.Document != null)
                Owner.Document.Modificabile();
            if (StorageType != StorageType.String)
                return false;
            Value = value;
            if (Owner != null && Owner.Document != null)
                Owner.Document.Modificati.Add(Owner.Id);
            return true;
        }
    }

    public class Category
    {
        public ElementId Id { get; internal set; }
        public string Name { get; internal set; }
        public Category Parent { get; internal set; }
    }

    public class Element
    {
        internal string NomeFamiglia;
        internal ElementId TipoId = ElementId.InvalidElementId;
        internal readonly Dictionary<Material, double[]> Quantita = new Dictionary<Material, double[]>();

        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; }
        public string UniqueId { get; internal set; }
        public string Name { get; set; }
        public Category Category { get; internal set; }
        public Level Level { get; internal set; }
        public Phase PhaseCreated { get; internal set; }
        public Phase PhaseDemolished { get; internal set; }
        public ParameterSet Parameters { get; } = new ParameterSet();

        public ElementId GetTypeId() { return TipoId; }

        /// <summary>Only the family name is served: a text parameter, or null where the element has none.</summary>
        public Parameter get_Parameter(BuiltInParameter param)
        {
            FamilySymbol simbolo = this as FamilySymbol;
            string nome = (simbolo != null && simbolo.Family != null) ? simbolo.Family.Name : NomeFamiglia;
            // Any built-in parameter other than the family one gives null in this stub, even when
            // the element has it. Revit returns the element's parameter in that case.
            if (param != BuiltInParameter.ELEM_FAMILY_PARAM || nome == null)
                return null;
            return new Parameter(this, new Definition("Famiglia", ParameterType.Text), StorageType.String, nome);
        }

        public MaterialSet Materials
        {
            get { MaterialSet set = new MaterialSet(); foreach (Material m in Quantita.Keys) set.Insert(m); return set; }
        }
        /// <summary>In square feet.</summary>
        public double GetMaterialArea(Material material) { double[] q; return Quantita.TryGetValue(material, out q) ? q[0] : 0.0; }
        /// <summary>In cubic feet.</summary>
        public double GetMaterialVolume(Material material) { double[] q; return Quantita.TryGetValue(material, out q) ? q[1] : 0.0; }
    }

    public class Level : Element
    {
        public double Elevation { get; set; }
        public double ProjectElevation { get; set; }
    }
    public class Phase : Element { }
    public class Material : Element { }
    public class HostObjAttributes : Element { }
    public class WallType : HostObjAttributes { }
    public class Wall : Element { public double Width { get; set; } }
    public class Family : Element
    {
        public FamilySymbolSet Symbols
        {
            get
            {
                FamilySymbolSet set = new FamilySymbolSet();
                foreach (FamilySymbol s in Document.Elementi.OfType<FamilySymbol>().Where(s => s.Family == this)) set.Insert(s);
                return set;
            }
        }
    }
    public class FamilySymbol : Element { public Family Family { get; internal set; } }
    public class MullionType : FamilySymbol { }
    public class FamilyInstance : Element
    {
        public FamilySymbol Symbol { get { return Document.get_Element(TipoId) as FamilySymbol; } }
        public Element Host { get; internal set; }
        public Architecture.Room Room { get; internal set; }
        public Structure.StructuralType StructuralType { get; set; }
    }
    public class Group : Element { public ElementSet Members { get; internal set; } }
    public class GroupType : Element { }

    public class VolumeCalculationOptions { public bool VolumeComputationEnable { get; set; } }
    public class VolumeCalculationSetting { public VolumeCalculationOptions VolumeCalculationOptions { get; set; } = new VolumeCalculationOptions(); }
    public class Settings { public VolumeCalculationSetting VolumeCalculationSetting { get; } = new VolumeCalculationSetting(); }

    /// <summary>A model: its elements by id and unique id.</summary>
    public class Document
    {
        internal readonly List<Element> Elementi = new List<Element>();
        /// <summary>Ids changed by Parameter.Set since the host last raised DocumentChanged.</summary>
        internal readonly List<ElementId> Modificati = new List<ElementId>();

        public string PathName { get; internal set; }
        public string Title { get; internal set; }
        public Settings Settings { get; } = new Settings();
        public int RegenerateCount { get; private set; }
        public int AutoJoinCount { get; private set; }
        /// <summary>True only while the host runs a command in an automatic transaction.</summary>
        public bool IsModifiable { get; internal set; }

        public Element get_Element(ElementId id) { return Elementi.FirstOrDefault(e => e.Id == id); }
        public Element get_Element(string uniqueId) { return Elementi.FirstOrDefault(e => e.UniqueId == uniqueId); }
        public PhaseArray Phases
        {
            get { PhaseArray fasi = new PhaseArray(); foreach (Phase f in Elementi.OfType<Phase>()) fasi.Insert(f); return fasi; }
        }
        /// <summary>
        /// Regenerate and AutoJoinElements only check the transaction and count the calls. Nothing
        /// in the model is recomputed or joined, unlike Revit, which updates the elements.
        /// </summary>
        public void Regenerate() { Modificabile(); RegenerateCount++; }
        public void AutoJoinElements() { Modificabile(); AutoJoinCount++; }
        /// <summary>The model changes only inside a transaction, as in the host.</summary>
        internal void Modificabile()
        {
            if (!IsModifiable)
                throw new InvalidOperationException("Modifica del documento fuori da una transazione");
        }
    }

    public abstract class ElementFilter { internal abstract bool Passa(Element e); }
    public class ExclusionFilter : ElementFilter
    {
        private readonly List<ElementId> _esclusi;
        public ExclusionFilter(ICollection<ElementId> idsToExclude) { _esclusi = new List<ElementId>(idsToExclude); }
        internal override bool Passa(Element e) { return !_esclusi.Contains(e.Id); }
    }

    public class FilteredElementCollector
    {
        private IEnumerable<Element> _elementi;
        /// <summary>
        /// Here ToElements works even when no filter has been applied. Revit throws when a
        /// collector is read without any filter.
        /// </summary>
        public FilteredElementCollector(Document document) { _elementi = document.Elementi.ToList(); }
        public FilteredElementCollector WherePasses(ElementFilter filter) { _elementi = _elementi.Where(filter.Passa).ToList(); return this; }
        public FilteredElementCollector OfClass(Type type) { _elementi = _elementi.Where(type.IsInstanceOfType).ToList(); return this; }
        public IList<Element> ToElements() { return _elementi.ToList(); }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : Element { public BoundarySegmentArrayArray Boundary { get; internal set; } }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
    public enum StructuralMaterialType { Undefined, Steel, Concrete, Wood, Other, PrecastConcrete }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentOpenedEventArgs : EventArgs
    {
        internal DocumentOpenedEventArgs(Document doc) { Document = doc; }
        public Document Document { get; private set; }
    }
    public class DocumentClosingEventArgs : EventArgs
    {
        internal DocumentClosingEventArgs(Document doc, int id) { Document = doc; DocumentId = id; }
        public Document Document { get; private set; }
        public int DocumentId { get; private set; }
    }
    public class DocumentClosedEventArgs : EventArgs
    {
        internal DocumentClosedEventArgs(int id) { DocumentId = id; }
        public int DocumentId { get; private set; }
    }
    public class DocumentChangedEventArgs : EventArgs
    {
        private readonly Document _doc;
        private readonly ICollection<ElementId> _aggiunti, _modificati, _eliminati;
        internal DocumentChangedEventArgs(Document doc, ICollection<ElementId> aggiunti, ICollection<ElementId> modificati, ICollection<ElementId> eliminati)
        {
            _doc = doc; _aggiunti = aggiunti; _modificati = modificati; _eliminati = eliminati;
        }
        public Document GetDocument() { return _doc; }
        public ICollection<ElementId> GetAddedElementIds() { return _aggiunti; }
        public ICollection<ElementId> GetModifiedElementIds() { return _modificati; }
        public ICollection<ElementId> GetDeletedElementIds() { return _eliminati; }
    }
}
