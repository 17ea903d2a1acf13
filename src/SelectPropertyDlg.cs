/*
 * Shows the parameters and derived properties of the elements in the current Revit selection as a
 * tree, and lets the user copy a node's value to the clipboard or drag it elsewhere. When the form
 * loads, SelectPropertyDlg_Load walks the selection and calls NewTreeElement for each element.
 * NewTreeElement reuses or creates grouping nodes for phase, level or host, the category chain and
 * the family/type, then adds an element node that AppendEntityParameters and
 * AppendEntityMaterialsAreaVolume fill. Each copyable node carries a RevitPropInfo in its Tag
 * whose objPValue is a double, int, bool or string. CanCopyItem checks that value, and CopyItem
 * turns it into a DataObject holding plain text plus, for numbers and booleans, a custom binary
 * format. The Copy button, double-click and drag all go through this pair.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Architecture;

namespace ReviLink2k11n
{
   /// <summary>
   /// Dialog that holds the property tree; grouping nodes are shared between selected elements by
   /// matching their text with GetNodeWithName, while each element always gets a node of its own.
   /// </summary>
   public class SelectPropertyDlg : System.Windows.Forms.Form
   {
      /// <summary>
      /// Designer container, released in Dispose when it is not null.
      /// </summary>
      private System.ComponentModel.IContainer components;
      private System.Windows.Forms.Label label1;
      private System.Windows.Forms.PictureBox pictureBox1;
      /// <summary>
      /// Only nodes whose Tag is a RevitPropInfo with a double, int, bool or string objPValue are
      /// accepted by the copy handlers; nodes without a Tag, such as material roots, are shown but
      /// cannot be copied.
      /// </summary>
      private System.Windows.Forms.TreeView treeParametri;
      private System.Windows.Forms.ProgressBar prgBar;
      private System.Windows.Forms.Button btnCopia;
      private System.Windows.Forms.Button btnChiudi;
      private System.Windows.Forms.PictureBox pictureBox2;
   
      // lista livelli del documento corrente
      private CSMosDocLivInfos _ListaLivelli = new CSMosDocLivInfos();
      // lista fasi del documento corrente
      private CSMosDocFaseInfos _ListaFasi = new CSMosDocFaseInfos();

      /// <summary>
      /// metodo costruttore
      /// </summary>
      public SelectPropertyDlg()
      {
         // Creates the controls and hooks the Load event, so the tree is filled when the form
         // loads, not here.
         InitializeComponent();
      }

      /// <summary>
      /// Gestione della chiusura della finestra di dialogo
      /// </summary>
      private void btnChiudi_Click(object sender, System.EventArgs e)
      {
      }

      /// <summary>
      /// Ritorna il dato del nodo come oggetto DataObject
      /// </summary>
      /// <param name="Item">nodo da copiare</param>
      private System.Windows.Forms.DataObject CopyItem(ref TreeNode Item)
      {
         // Precondition: Item.Tag must be a RevitPropInfo. The cast and the objPValue read sit
         // outside the try, so a node without a Tag throws here instead of showing the error
         // dialog; callers either check CanCopyItem first or rely on btnCopia being enabled only
         // for copyable nodes.
         RevitPropInfo ItemInfo = (RevitPropInfo)Item.Tag;

         // Stays null for values of any type other than double, int, bool or string, and the
         // method then returns null.
         System.Windows.Forms.DataObject toReturn = null;

         if (ItemInfo.objPValue != null)
         {
            // Name of the registered clipboard format that carries numeric values in binary form;
            // DataFormats.GetFormat registers it on first use and returns the same entry
            // afterwards.
            string NClip = "QuataNiaNumber";

            // se è un numero allora legge il dato in formato double dal nodo
            // e struttura un dato binario che contiene il dato numerico convertito
            // in double e il formato con cui ricostruirlo
            try
            {
               // The binary layout written below is the value as an 8-byte double, then one byte
               // holding the length of the format string, then the format string as BinaryWriter
               // writes it. The int and bool branches write the same layout and differ only in the
               // format string and in the text form.
               if (ItemInfo.objPValue is double)
               {
                  System.Windows.Forms.DataFormats.Format df =
                     System.Windows.Forms.DataFormats.GetFormat(NClip);
                  System.IO.MemoryStream MS = new System.IO.MemoryStream();
                  System.IO.BinaryWriter BW = new System.IO.BinaryWriter(MS);
                  // Format string stored next to the double; it has three characters, so Ct below
                  // is 3.
                  string strFormat = "0.?";
                  double Value = (double)ItemInfo.objPValue;
                  BW.Write(Value);
                  byte Ct = (byte)strFormat.Length;
                  BW.Write(Ct);
                  BW.Write(strFormat);
                  // The writer is closed before the buffer is taken, so every written byte has
                  // been flushed into MS.
                  BW.Close();
                  MS.Close();
                  toReturn = new DataObject();
                  toReturn.SetData(df.Name, MS.GetBuffer());
                  // The Text form uses Value.ToString() in the current culture, so 2.5 can appear
                  // as "2,5" on an Italian system; the autoConvert flag lets other text formats be
                  // derived from it.
                  toReturn.SetData(System.Windows.Forms.DataFormats.Text,
                     true, Value.ToString());
               }
               else if (ItemInfo.objPValue is int)
               {
                  System.Windows.Forms.DataFormats.Format df =
                     System.Windows.Forms.DataFormats.GetFormat(NClip);
                  System.IO.MemoryStream MS = new System.IO.MemoryStream();
                  System.IO.BinaryWriter BW = new System.IO.BinaryWriter(MS);
                  string strFormat = "0";
                  // The int is widened to double for the binary part, so 7 is written as 7.0 with
                  // format "0", while the Text form casts back and shows "7".
                  double Value = (int)ItemInfo.objPValue;
                  BW.Write(Value);
                  byte Ct = (byte)strFormat.Length;
                  BW.Write(Ct);
                  BW.Write(strFormat);
                  BW.Close();
                  MS.Close();
                  toReturn = new DataObject();
                  toReturn.SetData(df.Name, MS.GetBuffer());
                  toReturn.SetData(System.Windows.Forms.DataFormats.Text,
                     true, ((int)Value).ToString());
               }
               else if (ItemInfo.objPValue is bool)
               {
                  System.Windows.Forms.DataFormats.Format df =
                     System.Windows.Forms.DataFormats.GetFormat(NClip);
                  System.IO.MemoryStream MS = new System.IO.MemoryStream();
                  System.IO.BinaryWriter BW = new System.IO.BinaryWriter(MS);
                  string strFormat = "0";
                  // True is written as 1 and false as 0 in the binary part, while the text form is
                  // the word Si or No.
                  double Value = ((bool)ItemInfo.objPValue) ? 1 : 0;
                  BW.Write(Value);
                  byte Ct = (byte)strFormat.Length;
                  BW.Write(Ct);
                  BW.Write(strFormat);
                  BW.Close();
                  MS.Close();
                  toReturn = new DataObject();
                  toReturn.SetData(df.Name, MS.GetBuffer());
                  toReturn.SetData(System.Windows.Forms.DataFormats.Text,
                     true, (((bool)ItemInfo.objPValue) ? "Si" : "No"));
               }
               else if (ItemInfo.objPValue is string)
               {
                  // Strings get only a Text format and no binary part.
                  string zValue = (string)ItemInfo.objPValue;
                  toReturn = new DataObject(System.Windows.Forms.DataFormats.Text,
                           zValue);
               }
            }
            catch (Exception ex)
            {
               // Any failure while the data is being built is shown in a Revit TaskDialog, and the
               // method returns null.
               Autodesk.Revit.UI.TaskDialog mainDialog =
                  new TaskDialog("Copia Proprietà");
               mainDialog.MainInstruction = "Copia Proprietà";
               mainDialog.MainContent =
                  "Si è verificato un errore durante la copia del dato:\r\n" +
                  ex.Message;
               mainDialog.Show();
               toReturn = null;
            }
         }
         return toReturn;
      }

      /// <summary>
      /// gestione della selezione del comando Copia
      /// </summary>
      private void btnCopia_Click(object sender, System.EventArgs e)
      {
         // No CanCopyItem check is made here; the handler relies on treeParametri_AfterSelect
         // enabling btnCopia only for copyable nodes. The true argument asks the clipboard to keep
         // the data after the application exits.
         if (treeParametri.SelectedNode != null)
         {
            TreeNode NodeToCopy = treeParametri.SelectedNode;
            System.Windows.Forms.Clipboard.SetDataObject(
               CopyItem(ref NodeToCopy), true);
         }
      }

      /// <summary>
      /// Verifica se un nodo può essere copiato
      /// </summary>
      private bool CanCopyItem(ref TreeNode Item)
      {
         // Returns true only for a node whose Tag holds a RevitPropInfo with a double, int, bool
         // or string value, which are exactly the types CopyItem can package; a null node or Tag
         // gives false.
         if((Item != null) && (Item.Tag != null))
         {
            // A Tag of any other class would throw InvalidCastException here; every Tag set in
            // this form is a RevitPropInfo.
            RevitPropInfo ItemInfo = (RevitPropInfo)Item.Tag;

            if (ItemInfo.objPValue != null)
            {
               if ((ItemInfo.objPValue is double) ||
                   (ItemInfo.objPValue is int) ||
                   (ItemInfo.objPValue is bool) ||
                   (ItemInfo.objPValue is string))
               {
                  return true;
               }

            }
         }
         return false;
      }

      /// <summary>
      /// gestione del pre drag nell'albero dinamico
      /// </summary>
      private void treeParametri_ItemDrag(object sender, ItemDragEventArgs e)
      {
         if (e.Item != null)
         {
            // A drag starts only for a copyable node and only when CopyItem produced data; the
            // drop target receives the same DataObject a clipboard copy would hold.
            TreeNode NodeToDrag = (TreeNode)e.Item;
            if (CanCopyItem(ref NodeToDrag))
            {
               System.Windows.Forms.DataObject doCopy =
                  CopyItem(ref NodeToDrag);
               if (doCopy != null)
               {
                  // DoDragDrop blocks until the drop completes or is cancelled, and offers only
                  // the Copy effect.
                  this.DoDragDrop(doCopy, DragDropEffects.Copy);
               }
            }
         }
      }

      /// <summary>
      /// Gestione del double click nell'albero dinamico per la copia
      /// </summary>
      private void treeParametri_MouseDoubleClick(object sender, MouseEventArgs e)
      {
         // A double-click copies the selected node to the clipboard, as btnCopia does, but runs
         // the CanCopyItem check itself.
         if (treeParametri.SelectedNode != null)
         {
            TreeNode NodeToDrag = treeParametri.SelectedNode;
            if (CanCopyItem(ref NodeToDrag))
            {
               System.Windows.Forms.Clipboard.SetDataObject(
                  CopyItem(ref NodeToDrag), true);
            }
         }
      }

      /// <summary>
      /// Gestione della selezione dell'elemento dell'albero
      /// </summary>
      private void treeParametri_AfterSelect(object sender, TreeViewEventArgs e)
      {
         TreeNode SelItem = e.Node;
         // Keeps btnCopia in step with the selection, enabled only while the selected node is
         // copyable.
         if ((SelItem != null) && (CanCopyItem(ref SelItem)))
         {
            btnCopia.Enabled = true;
         }
         else
         {
            btnCopia.Enabled = false;
         }
      }

      /// <summary>
      /// Aggiunge al nodo radice l'iteratore di tutti i suoi parametri
      /// </summary>
      /// <param name="NodeRoot">Nodo a cui sono aggiunti</param>
      /// <param name="prmIter">Iteratore dei suoi parametri</param>
      private void AppendEntityParameters(
         ref TreeNode NodeRoot, ref ParameterSetIterator prmIter)
      {
         // Consumes the iterator to its end, so one iterator can fill only one node. Each
         // parameter yields at most one child of NodeRoot, labelled "name : value", and only when
         // both the name and the display text are non-empty.
         if ((prmIter != null))
         {
            while (prmIter.MoveNext())
            {
               // Lets the UI repaint during long parameter lists.
               System.Windows.Forms.Application.DoEvents();

               string NomePrm;
               string ValPrm;
               Parameter prmToMosInfo = (Parameter)prmIter.Current;
               NomePrm = prmToMosInfo.Definition.Name;
               // Because ValPrm starts empty, any branch that leaves it empty, such as one that
               // meets a zero value, adds no node for this parameter.
               ValPrm = "";
               RevitPropInfo RPI = null;
               // The outer switch picks a branch by the parameter's type and the inner one by how
               // its value is stored; a storage kind not listed in an inner switch leaves ValPrm
               // empty, so the parameter is skipped.
               switch (prmToMosInfo.Definition.ParameterType)
               {
                  case ParameterType.Invalid:
                     // continue goes straight to the next parameter and bypasses the node creation
                     // below.
                     continue;
                  case ParameterType.Area:
                     switch (prmToMosInfo.StorageType)
                     {
                        case StorageType.Double:
                           double Dvalue = prmToMosInfo.AsDouble();
                           // Area values are scaled by 0.09290304, the square of the 0.3048 factor
                           // used for lengths, so a stored 10 becomes 0.9290304. The break on zero
                           // leaves only the inner switch, and no node is added.
                           Dvalue *= 0.09290304;
                           if (Dvalue == 0)
                              break;
                           ValPrm = Dvalue.ToString();
                           RPI = new RevitPropInfo(NomePrm, Dvalue);
                           break;
                        case StorageType.Integer:
                           double Ivalue = prmToMosInfo.AsInteger();
                           Ivalue *= 0.09290304;
                           if (Ivalue == 0)
                              break;
                           ValPrm = Ivalue.ToString();
                           RPI = new RevitPropInfo(NomePrm, Ivalue);
                           break;
                     }
                     break;
                  case ParameterType.Integer:
                     switch (prmToMosInfo.StorageType)
                     {
                        case StorageType.Double:
                           // The cast truncates toward zero, so 3.9 becomes 3, and 0.7 becomes 0,
                           // which is then skipped.
                           int Ivalue = (int)prmToMosInfo.AsDouble();
                           if (Ivalue == 0)
                              break;
                           ValPrm = Ivalue.ToString();
                           RPI = new RevitPropInfo(NomePrm, Ivalue);
                           break;
                        case StorageType.Integer:
                           int IValue = prmToMosInfo.AsInteger();
                           if (IValue == 0)
                              break;
                           ValPrm = IValue.ToString();
                           RPI = new RevitPropInfo(NomePrm, IValue);
                           break;
                     }
                     break;
                  case ParameterType.Length:
                     switch (prmToMosInfo.StorageType)
                     {
                        case StorageType.Double:
                           // Length values are scaled by 0.3048, so a stored 10 becomes 3.048.
                           double Dvalue = prmToMosInfo.AsDouble() * 0.3048;
                           if (Dvalue == 0)
                              break;
                           ValPrm = Dvalue.ToString();
                           RPI = new RevitPropInfo(NomePrm, Dvalue);
                           break;
                        case StorageType.Integer:
                           double Ivalue = prmToMosInfo.AsInteger() * 0.3048;
                           if (Ivalue == 0)
                              break;
                           ValPrm = Ivalue.ToString();
                           RPI = new RevitPropInfo(NomePrm, Ivalue);
                           break;
                     }
                     break;
                  case ParameterType.Text:
                  case ParameterType.URL:
                  case ParameterType.Material:
                     switch (prmToMosInfo.StorageType)
                     {
                        case StorageType.Double:
                           double DRes = prmToMosInfo.AsDouble();
                           if (DRes == 0)
                              break;
                           ValPrm = DRes.ToString();
                           RPI = new RevitPropInfo(NomePrm, DRes);
                           break;
                        case StorageType.ElementId:
                           // For element references, the name of the referenced element is shown
                           // and stored as a string; a reference that resolves to no element adds
                           // nothing.
                           ElementId refMat = prmToMosInfo.AsElementId();
                           Element objMat =
                              CSGlobals.ActiveDocument.get_Element(refMat);
                           if (objMat == null)
                              break;
                           ValPrm = objMat.Name;
                           RPI = new RevitPropInfo(NomePrm, ValPrm);
                           break;
                        case StorageType.Integer:
                           int IRes = prmToMosInfo.AsInteger();
                           if (IRes == 0)
                              break;
                           ValPrm = IRes.ToString();
                           RPI = new RevitPropInfo(NomePrm, IRes);
                           break;
                        case StorageType.String:
                           // A null or empty string from AsString fails the length check below, so
                           // no node is added; a stored string is kept as text even when it looks
                           // numeric.
                           ValPrm = prmToMosInfo.AsString();
                           RPI = new RevitPropInfo(NomePrm, ValPrm);
                           break;
                     }
                     break;
                  case ParameterType.Number:
                     switch (prmToMosInfo.StorageType)
                     {
                        case StorageType.Double:
                           double DRes = prmToMosInfo.AsDouble();
                           if (DRes == 0)
                              break;
                           ValPrm = DRes.ToString();
                           RPI = new RevitPropInfo(NomePrm, DRes);
                           break;
                        case StorageType.Integer:
                           int IRes = prmToMosInfo.AsInteger();
                           if (IRes == 0)
                              break;
                           ValPrm = IRes.ToString();
                           RPI = new RevitPropInfo(NomePrm, IRes);
                           break;
                     }
                     break;
                  case ParameterType.Volume:
                     switch (prmToMosInfo.StorageType)
                     {
                        case StorageType.Double:
                           // Volume values are scaled by 0.02831685, the cube of 0.3048 rounded to
                           // eight decimals, so a stored 10 becomes 0.2831685.
                           double Dvalue = prmToMosInfo.AsDouble() * 0.02831685;
                           if (Dvalue == 0)
                              break;
                           ValPrm = Dvalue.ToString();
                           RPI = new RevitPropInfo(NomePrm, Dvalue);
                           break;
                        case StorageType.Integer:
                           double Ivalue = prmToMosInfo.AsInteger() * 0.02831685;
                           if (Ivalue == 0)
                              break;
                           ValPrm = Ivalue.ToString();
                           RPI = new RevitPropInfo(NomePrm, Ivalue);
                           break;
                        case StorageType.String:
                           ValPrm = prmToMosInfo.AsString();
                           RPI = new RevitPropInfo(NomePrm, ValPrm);
                           break;
                     }
                     break;
                  case ParameterType.YesNo:
                     switch (prmToMosInfo.StorageType)
                     {
                        case StorageType.Double:
                           double DRes = prmToMosInfo.AsDouble();
                           // Yes/no values are never skipped for zero: 0 shows No and stores
                           // false, and any other value shows Si and stores true.
                           ValPrm = ((DRes != 0) ? "Si" : "No");
                           RPI = new RevitPropInfo(NomePrm, (DRes != 0));
                           break;
                        case StorageType.Integer:
                           ValPrm = ((prmToMosInfo.AsInteger() != 0) ? "Si" : "No");
                           RPI = new RevitPropInfo(NomePrm, (prmToMosInfo.AsInteger() != 0));
                           break;
                        case StorageType.String:
                           // String storage is shown but gets no RevitPropInfo, so its node has no
                           // Tag and cannot be copied.
                           ValPrm = prmToMosInfo.AsString();
                           break;
                     }
                     break;
                  case ParameterType.Currency:
                     switch (prmToMosInfo.StorageType)
                     {
                        case StorageType.Double:
                           double DRes = prmToMosInfo.AsDouble();
                           // Here the zero test wraps the assignments instead of breaking out,
                           // with the same result that a zero adds no node.
                           if (DRes != 0)
                           {
                              ValPrm = DRes.ToString();
                              RPI = new RevitPropInfo(NomePrm, DRes);
                           }
                           break;
                        case StorageType.Integer:
                           int IRes = prmToMosInfo.AsInteger();
                           if (IRes != 0)
                           {
                              ValPrm = IRes.ToString();
                              RPI = new RevitPropInfo(NomePrm, IRes);
                           }
                           break;
                     }
                     break;
                  default:
                     // Any other parameter type is shown with Revit's formatted value string and
                     // stored as text, so copying yields that display form rather than a number.
                     ValPrm = prmToMosInfo.AsValueString();
                     RPI = new RevitPropInfo(NomePrm, ValPrm);
                     break;
               }
               // aggiunge al nodo radice il parametro con il suo valore
               // e le informazioni per la copia
               if ((NomePrm != null) && (NomePrm.Length > 0) &&
                  (ValPrm != null) && (ValPrm.Length > 0))
               {
                  // The Tag is set only when a RevitPropInfo was built, so text-only nodes from
                  // the yes/no string branch stay uncopyable.
                  TreeNode ndParent = NodeRoot.Nodes.Add(NomePrm + " : " + ValPrm);
                  // inserisce le informazioni per la copia
                  if (RPI != null)
                     ndParent.Tag = RPI;
               }
            }
         }
      }

      /// <summary>
      /// recupera il nodo dl nome richiesto o nulla se non esiste
      /// </summary>
      /// <param name="NodesToTest">nodi in cui cercare</param>
      /// <param name="strNome">nome cercato</param>
      private TreeNode GetNodeWithName(TreeNodeCollection NodesToTest, string strNome)
      {
         // Linear search of the direct children only, not of deeper levels. Returns the first node
         // whose Text compares equal under string.CompareTo, a current-culture comparison, or null
         // when nothing matches or the collection is empty.
         foreach (TreeNode ndElem in NodesToTest)
         {
            if (ndElem.Text.CompareTo(strNome) == 0)
            {
               return ndElem;
            }
         }
         return null;
      }

      /// <summary>
      /// aggiunge un nodo famiglia/tipo, sotto la collezione di nodi indicata,
      /// con un eventuale prefisso da anteporre al nome della famiglia
      /// </summary>
      /// <param name="NodesToTest">nodi parent, aggiornati con i nodi aggiunti</param>
      /// <param name="strPrefixFamiglia">prefisso del nome della famiglia</param>
      /// <param name="strNomeFamily">nome della famiglia</param>
      /// <param name="prmIterFamily">parametri della famiglia</param>
      /// <param name="strNomeTipo">nome del tipo</param>
      /// <param name="prmIterTipo">parametri del tipo</param>
      private TreeNode AppendFamigliaTipoNode(
         ref TreeNodeCollection NodesToTest, string strPrefixFamiglia,
         string strNomeFamily, ParameterSetIterator prmIterFamily,
         string strNomeTipo, ParameterSetIterator prmIterTipo)
      {
         // se la family esiste alla fine delle aggiunte diventa il parent
         // delle prossime aggiunte
         if (!string.IsNullOrEmpty(strNomeFamily))
         {
            // The label joins prefix and name with one space when a prefix is given, so prefix
            // "Famiglia:" and name "Porta" give "Famiglia: Porta"; without a prefix the label is
            // the bare name.
            string objNomeFamily = ((string.IsNullOrEmpty(strPrefixFamiglia))
               ? "" : strPrefixFamiglia + " ") + ((strNomeFamily != null) ? strNomeFamily : "");
            TreeNode ndFamily = GetNodeWithName(NodesToTest, objNomeFamily);
            // Parameters are added only when the node is new, so later elements of the same family
            // reuse the node without duplicating its parameter children.
            if (ndFamily == null)
            {
               ndFamily = NodesToTest.Add(objNomeFamily);
               RevitPropInfo RPI = new RevitPropInfo();
               // The Tag keeps the bare family name without the prefix, so copying the node yields
               // only the name.
               RPI.objPValue = strNomeFamily;
               ndFamily.Tag = RPI;
               // aggiunge nella tipologia gli attributi dei parametri che posseggono
               if (prmIterFamily != null)
               {
                  AppendEntityParameters(ref ndFamily, ref prmIterFamily);
               }
            }
            // le prossime aggiunte sono aggiunte al node parent della famiglia
            NodesToTest = ndFamily.Nodes;
         }
         // When strNomeTipo is empty, NodesToTest is left at the family node's children, or
         // unchanged if no family was added, and null is returned.
         if (!string.IsNullOrEmpty(strNomeTipo))
         {
            // Type nodes are labelled "Tipo: " plus the name and are looked up under the family
            // node when there is one, so equal type names under different families stay separate.
            string objNomeTipo = "Tipo: " + ((strNomeTipo != null) ? strNomeTipo : "");
            TreeNode ndFamilySym = GetNodeWithName(NodesToTest, objNomeTipo);
            if (ndFamilySym == null)
            {
               ndFamilySym = NodesToTest.Add(objNomeTipo);
               RevitPropInfo RPI = new RevitPropInfo();
               RPI.objPValue = strNomeTipo;
               ndFamilySym.Tag = RPI;
               // aggiunge nella tipologia gli attributi dei parametri che posseggono
               if (prmIterTipo != null)
               {
                  AppendEntityParameters(ref ndFamilySym, ref prmIterTipo);
               }
            }
            // le prossime aggiunte sono aggiunte al node parent del simbolo
            NodesToTest = ndFamilySym.Nodes;
            // Because NodesToTest is passed by ref, the caller's collection now points at the type
            // node's children, which is where NewTreeElement adds the element node.
            return ndFamilySym;
         }
         return null;
      }

      /// <summary>
      /// recupera le informazioni dell'entita e le aggiunge nella struttura ad albero
      /// </summary>
      /// <param name="Elem">entità da aggiungere</param>
      private void NewTreeElement(Element Elem)
      {

         // Builds the path from the tree root through phase created, level or host, the category
         // chain and family/type down to the element node, reusing at each step any existing node
         // with the same text, so elements that share these attributes share grouping nodes. Empty
         // names and "???" are shown as placeholder text. A null element adds nothing.
         if (Elem != null)
         {
            // recupera il nome della entità

            string objNomeElem = ((string.IsNullOrEmpty(Elem.Name)) ||
                  (Elem.Name.CompareTo("???") == 0)) ? "Elemento senza nome" : Elem.Name;

            // The element kind decides the host fallback, the family/type branch and the extra
            // properties below; the unchecked casts in those branches depend on it matching the
            // element's actual class.
            CSGlobals.TipoElemento telCategoria = CSGlobals.GetTipoElemento(Elem);

            // gli attributi non specifici della entità ma comuni a tutte ad
            // alcune entità, sono aggiunti a parte, qui i nodi specifici di
            // entità e nodi e tipi vengono aggiunti volta per volta
            TreeNode ndEntityRoot = null;
            // ndEntityRoot is the topmost node found for this element (the phase, else the level
            // or host) and ndLevelRoot the level or host node; either can stay null.
            TreeNode ndLevelRoot = null;
            TreeNode ndParent = null;

            // aggiunge il nodo della fase di creazione dell'entita'
            if ((Elem.PhaseCreated != null) &&
               (!string.IsNullOrEmpty(
                  Elem.PhaseCreated.Name)))
            {
               // Phase nodes sit directly under the tree root and are shared by every element
               // created in that phase.
               ndEntityRoot = GetNodeWithName(treeParametri.Nodes,
                  Elem.PhaseCreated.Name);
               if (ndEntityRoot == null)
               {
                  ndEntityRoot = treeParametri.Nodes.Add(Elem.PhaseCreated.Name);
                  RevitPropInfo RPI = new RevitPropInfo();
                  RPI.objPValue = Elem.PhaseCreated.Name;
                  ndEntityRoot.Tag = RPI;
               }
            }
            // aggiunge il nodo del livello della entità
            if ((Elem.Level != null) &&
               (!string.IsNullOrEmpty(
                  Elem.Level.Name)))
            {
               // The level node goes under the phase node when there is one, otherwise at the
               // root; without a phase it also becomes ndEntityRoot.
               if (ndEntityRoot != null)
               {
                  ndLevelRoot = GetNodeWithName(ndEntityRoot.Nodes,
                     Elem.Level.Name);
               }
               else
               {
                  ndLevelRoot = GetNodeWithName(treeParametri.Nodes,
                     Elem.Level.Name);
               }
               if (ndLevelRoot == null)
               {
                  if (ndEntityRoot != null)
                  {
                     ndLevelRoot = ndEntityRoot.Nodes.Add(Elem.Level.Name);
                  }
                  else
                  {
                     ndLevelRoot = treeParametri.Nodes.Add(Elem.Level.Name);
                  }
                  RevitPropInfo RPI = new RevitPropInfo();
                  RPI.objPValue = Elem.Level.Name;
                  ndLevelRoot.Tag = RPI;
               }
               if (ndEntityRoot == null)
               {
                  ndEntityRoot = ndLevelRoot;
               }
            }
            else
            {
               // Only when there is no named level does a family instance fall back to its host,
               // and only when the host is of kind TEL and has a name; the host node then takes
               // the level node's place in the path.
               if (telCategoria == CSGlobals.TipoElemento.TEIFI)
               {
                  // individua l'oggetto host ed aggiunge il suo nome alla struttura
                  // ad albero
                  FamilyInstance objFIParent = (FamilyInstance)Elem;
                  if ((objFIParent.Host != null) &&
                     (CSGlobals.GetTipoElemento(objFIParent.Host) == CSGlobals.TipoElemento.TEL) &&
                     (!string.IsNullOrEmpty(
                        objFIParent.Host.Name)))
                  {
                     if (ndEntityRoot != null)
                     {
                        ndLevelRoot = GetNodeWithName(ndEntityRoot.Nodes,
                           objFIParent.Host.Name);
                     }
                     else
                     {
                        ndLevelRoot = GetNodeWithName(treeParametri.Nodes,
                           objFIParent.Host.Name);
                     }
                     if (ndLevelRoot == null)
                     {
                        if (ndEntityRoot != null)
                        {
                           ndLevelRoot = ndEntityRoot.Nodes.Add(objFIParent.Host.Name);
                        }
                        else
                        {
                           ndLevelRoot = treeParametri.Nodes.Add(objFIParent.Host.Name);
                        }
                        RevitPropInfo RPI = new RevitPropInfo();
                        RPI.objPValue = objFIParent.Host.Name;
                        ndLevelRoot.Tag = RPI;
                     }
                     if (ndEntityRoot == null)
                     {
                        ndEntityRoot = ndLevelRoot;
                     }
                  }
               }
            }

            // Category nodes go under the level or host node, else under the phase node, else at
            // the tree root.
            TreeNodeCollection NodesToTest = (ndLevelRoot != null) ? ndLevelRoot.Nodes :
               ((ndEntityRoot != null) ? ndEntityRoot.Nodes : treeParametri.Nodes);

            // aggiunge la categoria come nodo, recuperando le categorie parent
            // per aggiungerle tutte
            Category CategElem = Elem.Category;
            System.Collections.Generic.List<Category> HierarchyList = new System.Collections.Generic.List<Category>();
            while (CategElem != null)
            {
               // Inserting at index 0 while climbing Parent puts the outermost category first: a
               // category C with parent P gives the list [P, C], so P's node is created first and
               // C nests under it.
               HierarchyList.Insert(0, CategElem);
               CategElem = CategElem.Parent;
            }
            // aggiunge la gerarchia
            foreach (Category ChildCateg in HierarchyList)
            {
               string objNomeCategoria =
                     (string.IsNullOrEmpty(ChildCateg.Name)) ||
                     (ChildCateg.Name.CompareTo("???") == 0) ? "Categoria senza nome" : ChildCateg.Name;
               // Each category step descends one level, so NodesToTest ends at the children of the
               // innermost category; the Tag keeps the raw name even when a placeholder is shown.
               ndParent = GetNodeWithName(NodesToTest, objNomeCategoria);
               if (ndParent == null)
               {
                  ndParent = NodesToTest.Add(objNomeCategoria);
                  RevitPropInfo RPI = new RevitPropInfo();
                  RPI.objPValue = ChildCateg.Name;
                  ndParent.Tag = RPI;
               }
               NodesToTest = ndParent.Nodes;
            }

            // per le entità che hanno un tipo, recuperato con GetTypeId,
            // inserisce i nodi della famiglia e del tipo corrispondenti
            switch (telCategoria)
            {
               case CSGlobals.TipoElemento.TEHOW:
                  // For TEHOW the type element is cast to WallType without a check. The name from
                  // CSGlobals.GetFamilyName becomes the family node under a fixed label prefix,
                  // and no family-level parameters are listed.
                  ElementId HOW_sid = Elem.GetTypeId();
                  if ((HOW_sid != null) && (HOW_sid != ElementId.InvalidElementId))
                  {
                     Element HOW_Sys =
                        CSGlobals.ActiveDocument.get_Element(HOW_sid);
                     if (HOW_Sys != null)
                     {
                        WallType ObjHOWST = (WallType)HOW_Sys;
                        // aggiorna la famiglia corrente
                        string strPrefixFamiglia = CSGlobals.GetFamilyName(ObjHOWST);
                        AppendFamigliaTipoNode(ref NodesToTest, "Famiglia di sistema:",
                           (strPrefixFamiglia != null) ? strPrefixFamiglia : "", null,
                           ObjHOWST.Name, ObjHOWST.Parameters.ForwardIterator());
                     }
                  }
                  break;
               case CSGlobals.TipoElemento.TEIFI:
                  // For TEIFI the symbol and its family come from the instance; a missing symbol
                  // or family passes an empty name, and AppendFamigliaTipoNode then skips that
                  // level.
                  FamilyInstance cFSyb = (FamilyInstance)Elem;

                  // aggiorna la famiglia corrente
                  FamilySymbol cFamSyb = cFSyb.Symbol;
                  Family cFam = (cFamSyb != null) ? cFamSyb.Family : null;
                  AppendFamigliaTipoNode(ref NodesToTest, "Famiglia:",
                  (cFam != null) ? cFam.Name : "", (cFam != null) ? cFam.Parameters.ForwardIterator() : null,
                  (cFamSyb != null) ? cFamSyb.Name : "", (cFamSyb != null) ? cFamSyb.Parameters.ForwardIterator() : null);
                  break;
               case CSGlobals.TipoElemento.TEIFIM:
                  ElementId IFM_sid = Elem.GetTypeId();
                  if ((IFM_sid != null) && (IFM_sid != ElementId.InvalidElementId))
                  {
                     // For TEIFIM the type is cast to MullionType; a null lookup result gives
                     // empty names and therefore no family or type nodes.
                     MullionType IFM_FSyb =
                        (MullionType)CSGlobals.ActiveDocument.get_Element(IFM_sid);

                     // aggiorna la famiglia corrente
                     Family IFM_Fam = (IFM_FSyb != null) ? IFM_FSyb.Family : null;
                     AppendFamigliaTipoNode(ref NodesToTest, "Famiglia:",
                     (IFM_Fam != null) ? IFM_Fam.Name : "", (IFM_Fam != null) ? IFM_Fam.Parameters.ForwardIterator() : null,
                     (IFM_FSyb != null) ? IFM_FSyb.Name : "", (IFM_FSyb != null) ? IFM_FSyb.Parameters.ForwardIterator() : null);
                  }
                  break;
               default:
                  ElementId ELM_sid = Elem.GetTypeId();
                  if ((ELM_sid != null) && (ELM_sid != ElementId.InvalidElementId))
                  {
                     Element ELM_Sys =
                        CSGlobals.ActiveDocument.get_Element(ELM_sid);
                     if (ELM_Sys != null)
                     {
                        // The system-family label is used only when GetFamilyName returns text;
                        // when it returns an empty string, the family level is skipped and the
                        // type node is added straight under the category.
                        string strPrefixFamiglia = CSGlobals.GetFamilyName(ELM_Sys);
                        AppendFamigliaTipoNode(ref NodesToTest,
                                    (string.IsNullOrEmpty(strPrefixFamiglia) ? "" : "Famiglia di sistema:"),
                                    (strPrefixFamiglia != null) ? strPrefixFamiglia : "", null,
                                    ELM_Sys.Name, ELM_Sys.Parameters.ForwardIterator());
                     }
                  }
                  break;
            }

            // aggiunge il nome della entità come se fosse un attributo
            ndParent = NodesToTest.Add("Elemento: " + objNomeElem);
            RevitPropInfo RPI_Elem = new RevitPropInfo();
            RPI_Elem.objPValue = objNomeElem;
            ndParent.Tag = RPI_Elem;

            NodesToTest = ndParent.Nodes;

            // The demolition phase becomes a child of the element node, not a grouping node as the
            // creation phase does.
            if ((Elem.PhaseDemolished != null) &&
               (!string.IsNullOrEmpty(
                  Elem.PhaseDemolished.Name)))
            {
               TreeNode ndPhase = ndParent.Nodes.Add("Fase demolizione: " + Elem.PhaseDemolished.Name);
               RevitPropInfo RPI = new RevitPropInfo();
               RPI.objPValue = Elem.PhaseDemolished.Name;
               ndPhase.Tag = RPI;
            }

            // Instance parameters go under the element node after the demolition-phase child; the
            // type's parameters were already placed under the type node.
            ParameterSetIterator PSIter =
               Elem.Parameters.ForwardIterator();
            // esegue l'aggiunta degli attributi dei parametri trovati non null
            AppendEntityParameters(ref ndParent, ref PSIter);

            // Definizioni di proprietà in valori specifici per i tipi
            switch (telCategoria)
            {
               case CSGlobals.TipoElemento.TEHOW:
                  // Width is scaled by the same 0.3048 factor as length parameters, so a width of
                  // 1 gives 0.3048; the label uses the double's current-culture text.
                  Wall MW_Wall = (Wall)Elem;
                  if (MW_Wall.Width != 0)
                  {
                     double Width = MW_Wall.Width * 0.3048;
                     TreeNode ndAttribute =
                        ndParent.Nodes.Add("Larghezza: " + Width);
                     RevitPropInfo RPI = new RevitPropInfo();
                     RPI.objPValue = Width;
                     ndAttribute.Tag = RPI;
                  }
                  break;
               case CSGlobals.TipoElemento.TEIFI:
                  FamilyInstance IFProp = (FamilyInstance)Elem;
                  // Structural type values not listed here add no node.
                  switch (IFProp.StructuralType)
                  {
                     case StructuralType.Beam:
                        TreeNode tnChild0 = ndParent.Nodes.Add(
                           "Categoria strutturale: " + "trave/beam");
                        RevitPropInfo RPI0 = new RevitPropInfo();
                        RPI0.objPValue = "trave/beam";
                        tnChild0.Tag = RPI0;
                        break;
                     case StructuralType.Brace:
                        TreeNode tnChild1 = ndParent.Nodes.Add(
                           "Categoria strutturale: " + "sostegno/brace");
                        RevitPropInfo RPI1 = new RevitPropInfo();
                        RPI1.objPValue = "sostegno/brace";
                        tnChild1.Tag = RPI1;
                        break;
                     case StructuralType.Column:
                        TreeNode tnChild2 = ndParent.Nodes.Add(
                           "Categoria strutturale: " + "colonna/column");
                        RevitPropInfo RPI2 = new RevitPropInfo();
                        RPI2.objPValue = "colonna/column";
                        tnChild2.Tag = RPI2;
                        break;
                     case StructuralType.Footing:
                        TreeNode tnChild3 = ndParent.Nodes.Add(
                           "Categoria strutturale: " + "basamento/footing");
                        RevitPropInfo RPI3 = new RevitPropInfo();
                        RPI3.objPValue = "basamento/footing";
                        tnChild3.Tag = RPI3;
                        break;
                     case StructuralType.NonStructural:
                        TreeNode tnChild4 = ndParent.Nodes.Add(
                           "Categoria strutturale: " + "non strutturale/non structural");
                        RevitPropInfo RPI4 = new RevitPropInfo();
                        RPI4.objPValue = "non strutturale/non structural";
                        tnChild4.Tag = RPI4;
                        break;
                     case StructuralType.UnknownFraming:
                        TreeNode tnChild5 = ndParent.Nodes.Add(
                           "Categoria strutturale: " + "frame sconosciuta/frame unknown");
                        RevitPropInfo RPI5 = new RevitPropInfo();
                        RPI5.objPValue = "frame sconosciuta/frame unknown";
                        tnChild5.Tag = RPI5;
                        break;
                  }
                  // The room name, when present, follows the structural category.
                  if ((IFProp.Room != null) &&
                     (!string.IsNullOrEmpty(
                        IFProp.Room.Name)))
                  {
                     TreeNode tnChild6 = ndParent.Nodes.Add(
                        "Stanza:" + IFProp.Room.Name);
                     RevitPropInfo RPI6 = new RevitPropInfo();
                     RPI6.objPValue = IFProp.Room.Name;
                     tnChild6.Tag = RPI6;
                  }
                  break;
               case CSGlobals.TipoElemento.TEGRP:
                  // The member count is stored as an int, so the node copies through CopyItem's
                  // int branch.
                  Group GropRoof = (Group)Elem;
                  if (GropRoof.Members != null)
                  {
                     TreeNode tnChild7 = ndParent.Nodes.Add(
                        "Numero elementi:" + GropRoof.Members.Size);
                     RevitPropInfo RPI7 = new RevitPropInfo();
                     RPI7.objPValue = GropRoof.Members.Size;
                     tnChild7.Tag = RPI7;
                  }
                  break;
               case CSGlobals.TipoElemento.TEER:
                  Room ERRoom = (Room)Elem;
                  // The size of Boundary is shown and stored as an int, copyable like the group
                  // count.
                  if (ERRoom.Boundary != null)
                  {
                     TreeNode tnChild8 = ndParent.Nodes.Add(
                        "Numero lati:" + ERRoom.Boundary.Size);
                     RevitPropInfo RPI8 = new RevitPropInfo();
                     RPI8.objPValue = ERRoom.Boundary.Size;
                     tnChild8.Tag = RPI8;
                  }
                  break;
            }
            // Recupera le aree e i volumi
            AppendEntityMaterialsAreaVolume(ref ndParent, Elem);
         }
      }

      /// <summary>
      /// Adds one "Materiale: " child to NodeElem with the Italian name of the structural material
      /// type and stores that name as the copy value; types not listed add nothing.
      /// </summary>
      private void NewMaterialElement(
         ref TreeNode NodeElem, StructuralMaterialType Mat)
      {
         switch (Mat)
         {
            //  non definito/undefined
            case StructuralMaterialType.Undefined:
               {
                  TreeNode tnChild =
                        NodeElem.Nodes.Add("Materiale: " + "non definito");
                  RevitPropInfo RPI = new RevitPropInfo();
                  RPI.objPValue = "non definito";
                  tnChild.Tag = RPI;
               }
               break;
            // acciaio/steel
            case StructuralMaterialType.Steel:
               {
                  TreeNode tnChild =
                        NodeElem.Nodes.Add("Materiale: " + "acciaio");
                  RevitPropInfo RPI = new RevitPropInfo();
                  RPI.objPValue = "acciaio";
                  tnChild.Tag = RPI;
               }
               break;
            // cemento/concrete
            case StructuralMaterialType.Concrete:
               {
                  TreeNode tnChild =
                        NodeElem.Nodes.Add("Materiale: " + "cemento");
                  RevitPropInfo RPI = new RevitPropInfo();
                  RPI.objPValue = "cemento";
                  tnChild.Tag = RPI;
               }
               break;
            // legno/wood
            case StructuralMaterialType.Wood:
               {
                  TreeNode tnChild =
                        NodeElem.Nodes.Add("Materiale: " + "legno");
                  RevitPropInfo RPI = new RevitPropInfo();
                  RPI.objPValue = "legno";
                  tnChild.Tag = RPI;
               }
               break;
            // altro/other
            case StructuralMaterialType.Other:
               {
                  TreeNode tnChild =
                        NodeElem.Nodes.Add("Materiale: " + "altro");
                  RevitPropInfo RPI = new RevitPropInfo();
                  RPI.objPValue = "altro";
                  tnChild.Tag = RPI;
               }
               break;
            // cemento prefabbricaton/precast concrete
            case StructuralMaterialType.PrecastConcrete:
               {
                  TreeNode tnChild =
                        NodeElem.Nodes.Add("Materiale: " + "cemento prefabbricato");
                  RevitPropInfo RPI = new RevitPropInfo();
                  RPI.objPValue = "cemento prefabbricato";
                  tnChild.Tag = RPI;
               }
               break;
         }
      }

      /// <summary>
      /// Recupera le informazioni su aree e volumi del materiale di
      /// materiali di entita'
      /// </summary>
      /// <param name="NodeRoot">nodo a cui sono aggiunti</param>
      /// <param name="Elem">entità di cui leggere i materiali</param>
      private void AppendEntityMaterialsAreaVolume(
         ref TreeNode NodeRoot, Element Elem)
      {
         // For each material of the element its area and volume are read; a material where both
         // are zero gets no node at all.
         foreach (Material Mat in Elem.Materials)
         {
            double ValueA = Elem.GetMaterialArea(Mat);
            double ValueV = Elem.GetMaterialVolume(Mat);
            if ((ValueA != 0) || (ValueV != 0))
            {
               // aggiunge un nodo root per il materiale
               TreeNode tnMatRoot = NodeRoot.Nodes.Add("Materiale " + Mat.Name);
               // The material root node has no Tag, so only its Area and Volume children can be
               // copied.
               if (ValueA != 0)
               {
                  // Scaled like area parameters, so an area of 100 becomes 9.290304.
                  ValueA *= 0.09290304;
                  TreeNode tnChild = tnMatRoot.Nodes.Add("Area:" + ValueA);
                  RevitPropInfo RPI = new RevitPropInfo();
                  RPI.objPValue = ValueA;
                  tnChild.Tag = RPI;
               }
               if (ValueV != 0)
               {
                  // Scaled by 0.028316846592, exactly 0.3048 cubed, so a volume of 10 becomes
                  // 0.28316846592.
                  ValueV *= 0.028316846592;
                  TreeNode tnChild = tnMatRoot.Nodes.Add("Volume:" + ValueV);
                  RevitPropInfo RPI = new RevitPropInfo();
                  RPI.objPValue = ValueV;
                  tnChild.Tag = RPI;
               }
            }
         }
      }

      /// <summary>
      /// gestione dell'avvio della finestra, preleva tutti i valori dalla
      /// Current Selection del documento corrente e aprre tutti i valori
      /// figlio
      /// </summary>
      private void SelectPropertyDlg_Load(object sender, System.EventArgs e)
      {
         // BeginUpdate suspends redrawing while many nodes are added; the finally block makes sure
         // EndUpdate runs and the progress bar is hidden even after an error.
         treeParametri.BeginUpdate();
         try
         {
            // Nothing is built when there is no active document or the selection is empty, and the
            // tree then stays empty.
            try
            {
               // legge la seleziona corrente se un documento è aperto
               if ((CSGlobals.ActiveDocument != null) &&
                  (!CSGlobals.RevitSel.Elements.IsEmpty))
               {
                  // legge la seleziona corrente
                  ElementSet ssSelection = CSGlobals.RevitSel.Elements;
                  // The progress bar runs from 0 to the selection size and steps once per element,
                  // null entries included, so it ends exactly at its maximum.
                  int iSsLen = ssSelection.Size;
                  prgBar.Minimum = 0;
                  prgBar.Value = 0;
                  prgBar.Maximum = iSsLen;
                  prgBar.Visible = true;

                  // ricarica le informazioni su il documento per recupare i livelli
                  _ListaLivelli.LoadListaLivelli(CSGlobals.ActiveDocument);
                  // Levels and phases are reloaded into the two lists on each load.
                  _ListaFasi.LoadListaFasi(CSGlobals.ActiveDocument);

                  // aggiunge il numero degli elementi selezionati alla radice
                  // della struttura ad albero
                  TreeNode tnNumeroElem = treeParametri.Nodes.Add(
                     "Elementi selezionati: " +
                        iSsLen.ToString());
                  // The count node is copyable as an int.
                  RevitPropInfo RPI = new RevitPropInfo();
                  RPI.objPValue = iSsLen;
                  tnNumeroElem.Tag = RPI;

                  // recupero delle configurazioni correnti per il calcolo dei volumi
                  VolumeCalculationOptions objValueCalcOptions =
                     CSGlobals.ActiveDocument.Settings.VolumeCalculationSetting.VolumeCalculationOptions;

                  // aggiorna a true il valore
                  VolumeCalculationOptions objNewVolumeCalcOptions = new VolumeCalculationOptions();
                  // The document's current options were saved above; a fresh options object with
                  // volume computation turned on is installed for the read pass, and the saved
                  // object is put back after the loop.
                  objNewVolumeCalcOptions.VolumeComputationEnable = true;
                  // setta questi valori per il calcolo dei volumi
                  CSGlobals.ActiveDocument.Settings.VolumeCalculationSetting.VolumeCalculationOptions
                        = objNewVolumeCalcOptions;

                  // esegue la lettura di tutti gli elementi per immagazzinare tutti i
                  // valori posseduti nella struttura ad albero
                  foreach (Element Elem in ssSelection)
                  {
                     // DoEvents keeps the form responsive and the progress bar painted between
                     // elements.
                     System.Windows.Forms.Application.DoEvents();
                     if (Elem != null)
                     {
                        try
                        {
                           // Errors from a single element are swallowed so the rest of the
                           // selection is still read; that element may leave partly built nodes
                           // behind.
                           NewTreeElement(Elem);
                        }
                        catch(Exception)
                        {
                        }
                     }
                     prgBar.Value += 1;
                  }

                  // ripristina i parametri attuali di calcolo volumetrici
                  CSGlobals.ActiveDocument.Settings.VolumeCalculationSetting.VolumeCalculationOptions
                        = objValueCalcOptions;

               }
            }
            catch (System.Exception ex)
            {
               // Errors outside the per-element catch, such as those from reading the selection or
               // changing the volume settings, end the load here with a message.
               Autodesk.Revit.UI.TaskDialog mainDialog = new TaskDialog("Proprietà elemento");
               mainDialog.MainInstruction = "Proprietà elemento";
               mainDialog.MainContent =
                  "Si è verificato un errore ricavando le proprietà degli oggetti selezionati:\r\n" + ex.Message;
               mainDialog.Show();
            }
         }
         finally
         {
            treeParametri.EndUpdate();
            prgBar.Visible = false;
         }
      }

      /// <summary>
      /// Gestione del distruttore dell'oggetto
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         // The designer container is disposed only on explicit disposal, then Form releases its
         // own resources.
         if (disposing)
         {
            if (components != null)
            {
               components.Dispose();
            }
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// Designer layout. btnCopia starts disabled until a copyable node is selected. Setting
      /// btnChiudi's DialogResult to Cancel lets it close the form when shown modally, and it is
      /// also the CancelButton, so Escape closes the form. The tree's double-click, selection and
      /// drag events and the form's Load event are wired here.
      /// </summary>
      private void InitializeComponent()
      {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectPropertyDlg));
         this.label1 = new System.Windows.Forms.Label();
         this.pictureBox1 = new System.Windows.Forms.PictureBox();
         this.treeParametri = new System.Windows.Forms.TreeView();
         this.prgBar = new System.Windows.Forms.ProgressBar();
         this.btnCopia = new System.Windows.Forms.Button();
         this.btnChiudi = new System.Windows.Forms.Button();
         this.pictureBox2 = new System.Windows.Forms.PictureBox();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
         this.SuspendLayout();
         // 
         // label1
         // 
         this.label1.Location = new System.Drawing.Point(8, 64);
         this.label1.Name = "label1";
         this.label1.Size = new System.Drawing.Size(176, 23);
         this.label1.TabIndex = 0;
         this.label1.Text = "Proprietà della selezione corrente:";
         // 
         // pictureBox1
         // 
         this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
         this.pictureBox1.Location = new System.Drawing.Point(0, 0);
         this.pictureBox1.Name = "pictureBox1";
         this.pictureBox1.Size = new System.Drawing.Size(400, 58);
         this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
         this.pictureBox1.TabIndex = 14;
         this.pictureBox1.TabStop = false;
         // 
         // treeParametri
         // 
         this.treeParametri.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                     | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.treeParametri.FullRowSelect = true;
         this.treeParametri.Location = new System.Drawing.Point(8, 88);
         this.treeParametri.Name = "treeParametri";
         this.treeParametri.Size = new System.Drawing.Size(407, 200);
         this.treeParametri.TabIndex = 1;
         this.treeParametri.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.treeParametri_MouseDoubleClick);
         this.treeParametri.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeParametri_AfterSelect);
         this.treeParametri.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeParametri_ItemDrag);
         // 
         // prgBar
         // 
         this.prgBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.prgBar.Location = new System.Drawing.Point(8, 320);
         this.prgBar.Name = "prgBar";
         this.prgBar.Size = new System.Drawing.Size(231, 8);
         this.prgBar.TabIndex = 4;
         this.prgBar.Visible = false;
         // 
         // btnCopia
         // 
         this.btnCopia.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.btnCopia.Enabled = false;
         this.btnCopia.Location = new System.Drawing.Point(251, 296);
         this.btnCopia.Name = "btnCopia";
         this.btnCopia.Size = new System.Drawing.Size(75, 23);
         this.btnCopia.TabIndex = 2;
         this.btnCopia.Text = "Copia";
         this.btnCopia.Click += new System.EventHandler(this.btnCopia_Click);
         // 
         // btnChiudi
         // 
         this.btnChiudi.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.btnChiudi.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.btnChiudi.Location = new System.Drawing.Point(339, 296);
         this.btnChiudi.Name = "btnChiudi";
         this.btnChiudi.Size = new System.Drawing.Size(75, 23);
         this.btnChiudi.TabIndex = 3;
         this.btnChiudi.Text = "Chiudi";
         this.btnChiudi.Click += new System.EventHandler(this.btnChiudi_Click);
         // 
         // pictureBox2
         // 
         this.pictureBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                     | System.Windows.Forms.AnchorStyles.Right)));
         this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
         this.pictureBox2.Location = new System.Drawing.Point(371, 0);
         this.pictureBox2.Name = "pictureBox2";
         this.pictureBox2.Size = new System.Drawing.Size(51, 58);
         this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
         this.pictureBox2.TabIndex = 15;
         this.pictureBox2.TabStop = false;
         // 
         // SelectPropertyDlg
         // 
         this.AcceptButton = this.btnCopia;
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
         this.CancelButton = this.btnChiudi;
         this.ClientSize = new System.Drawing.Size(423, 334);
         this.ControlBox = false;
         this.Controls.Add(this.label1);
         this.Controls.Add(this.pictureBox1);
         this.Controls.Add(this.treeParametri);
         this.Controls.Add(this.prgBar);
         this.Controls.Add(this.btnCopia);
         this.Controls.Add(this.btnChiudi);
         this.Controls.Add(this.pictureBox2);
         this.MinimumSize = new System.Drawing.Size(330, 300);
         this.Name = "SelectPropertyDlg";
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
         this.Text = "Copia Proprietà";
         this.TopMost = true;
         this.Load += new System.EventHandler(this.SelectPropertyDlg_Load);
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();

      }
   }
}
