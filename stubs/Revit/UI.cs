// Stand-in for the host's API (application, UI, attributes, ribbon images): not the host.
// Only what src/ uses, written from its use.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }
    public enum RegenerationOption { Automatic, Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; private set; }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class DocumentSet : APISet<Document> { }

    public class ControlledApplication
    {
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        internal void OnOpened(DocumentOpenedEventArgs e) { if (DocumentOpened != null) DocumentOpened(this, e); }
        internal void OnClosing(DocumentClosingEventArgs e) { if (DocumentClosing != null) DocumentClosing(this, e); }
        internal void OnClosed(DocumentClosedEventArgs e) { if (DocumentClosed != null) DocumentClosed(this, e); }
        internal void OnChanged(DocumentChangedEventArgs e) { if (DocumentChanged != null) DocumentChanged(this, e); }
    }

    public class Application
    {
        public DocumentSet Documents { get; } = new DocumentSet();
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }
    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }
    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public class UIDocument
    {
        internal UIDocument(Document doc) { Document = doc; }
        public Document Document { get; private set; }
        public Autodesk.Revit.UI.Selection.Selection Selection { get; } = new Autodesk.Revit.UI.Selection.Selection();
    }

    public class UIApplication
    {
        internal UIApplication(ApplicationServices.Application app) { Application = app; }
        public ApplicationServices.Application Application { get; private set; }
        public UIDocument ActiveUIDocument { get; internal set; }
    }

    public class ExternalCommandData
    {
        internal ExternalCommandData(UIApplication app) { Application = app; }
        public UIApplication Application { get; private set; }
    }

    public class UIControlledApplication
    {
        private readonly List<RibbonPanel> _pannelli = new List<RibbonPanel>();
        internal UIControlledApplication(ApplicationServices.ControlledApplication app) { ControlledApplication = app; }
        public ApplicationServices.ControlledApplication ControlledApplication { get; private set; }
        public event EventHandler<IdlingEventArgs> Idling;
        public event EventHandler<ViewActivatedEventArgs> ViewActivated;

        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            RibbonPanel p = new RibbonPanel(panelName);
            _pannelli.Add(p);
            return p;
        }
        public List<RibbonPanel> GetRibbonPanels() { return new List<RibbonPanel>(_pannelli); }

        internal void OnIdling(object sender) { if (Idling != null) Idling(sender, new IdlingEventArgs()); }
        internal void OnViewActivated(Document doc) { if (ViewActivated != null) ViewActivated(this, new ViewActivatedEventArgs(doc)); }
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _voci = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; private set; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            RibbonItem voce = RibbonItem.Crea(itemData);
            _voci.Add(voce);
            return voce;
        }
        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2)
        {
            // The items are added one after another as ordinary panel items. Revit stacks two or
            // three items vertically in one column.
            return new List<RibbonItem> { AddItem(item1), AddItem(item2) };
        }
        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2, RibbonItemData item3)
        {
            return new List<RibbonItem> { AddItem(item1), AddItem(item2), AddItem(item3) };
        }
        /// <summary>
        /// This adds nothing, unlike Revit, which puts a separator into the panel.
        /// </summary>
        public void AddSeparator() { }
        public IList<RibbonItem> GetItems() { return new List<RibbonItem>(_voci); }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; private set; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public System.Windows.Media.ImageSource ToolTipImage { get; set; }
    }
    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name)
        {
            Text = text; AssemblyName = assemblyName; ClassName = className;
        }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
        public System.Windows.Media.ImageSource Image { get; set; }
        public System.Windows.Media.ImageSource LargeImage { get; set; }
    }
    public class PulldownButtonData : RibbonItemData
    {
        public PulldownButtonData(string name, string text) : base(name) { Text = text; }
    }
    public class TextBoxData : RibbonItemData
    {
        public TextBoxData(string name) : base(name) { }
    }

    public abstract class RibbonItem
    {
        public string Name { get; private set; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public System.Windows.Media.ImageSource ToolTipImage { get; set; }
        public bool Enabled { get; set; } = true;

        internal static RibbonItem Crea(RibbonItemData d)
        {
            RibbonItem voce;
            PushButtonData pb = d as PushButtonData;
            if (pb != null)
                voce = new PushButton { AssemblyName = pb.AssemblyName, ClassName = pb.ClassName, AvailabilityClassName = pb.AvailabilityClassName, Image = pb.Image, LargeImage = pb.LargeImage };
            else if (d is PulldownButtonData)
                voce = new PulldownButton();
            else
                voce = new TextBox();
            voce.Name = d.Name; voce.ItemText = d.Text; voce.ToolTip = d.ToolTip;
            voce.LongDescription = d.LongDescription; voce.ToolTipImage = d.ToolTipImage;
            return voce;
        }
    }
    public abstract class RibbonButton : RibbonItem
    {
        public System.Windows.Media.ImageSource Image { get; set; }
        public System.Windows.Media.ImageSource LargeImage { get; set; }
    }
    public class PushButton : RibbonButton
    {
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
    }
    public class PulldownButton : RibbonButton
    {
        private readonly List<PushButton> _pulsanti = new List<PushButton>();
        public PushButton AddPushButton(PushButtonData buttonData)
        {
            PushButton pb = (PushButton)Crea(buttonData);
            _pulsanti.Add(pb);
            return pb;
        }
        public IList<PushButton> GetItems() { return new List<PushButton>(_pulsanti); }
    }
    public class TextBox : RibbonItem
    {
        public object Value { get; set; }
        public string PromptText { get; set; }
        public bool ShowImageAsButton { get; set; }
        public System.Windows.Media.ImageSource Image { get; set; }
        public event EventHandler<TextBoxEnterPressedEventArgs> EnterPressed;
        internal void OnEnterPressed() { if (EnterPressed != null) EnterPressed(this, new TextBoxEnterPressedEventArgs()); }
    }

    /// <summary>Prints its title and texts to standard output instead of showing a window.</summary>
    public class TaskDialog
    {
        public TaskDialog(string title) { Title = title; }
        public string Title { get; private set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        /// <summary>
        /// This returns nothing, unlike Revit's Show, which returns the TaskDialogResult of the
        /// button that was pressed.
        /// </summary>
        public void Show() { Console.WriteLine("[{0}] {1}: {2}", Title, MainInstruction, MainContent); }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class SelElementSet : ElementSet
    {
        public static SelElementSet Create() { return new SelElementSet(); }
        public void Add(Element element) { Insert(element); }
    }
    public class Selection
    {
        public SelElementSet Elements { get; set; } = new SelElementSet();
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs { internal IdlingEventArgs() { } }
    public class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs(Document doc) { Document = doc; }
        public Document Document { get; private set; }
    }
    public class TextBoxEnterPressedEventArgs : EventArgs { internal TextBoxEnterPressedEventArgs() { } }
}

namespace System.Windows.Media
{
    public abstract class ImageSource { }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>Reads its file when made, as the real one does, so a missing image fails.</summary>
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource)
        {
            File.ReadAllBytes(uriSource.LocalPath);
            UriSource = uriSource;
        }
        public Uri UriSource { get; private set; }
    }
}
