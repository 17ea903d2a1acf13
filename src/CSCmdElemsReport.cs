/*
 * Revit command that shows MosAssocedElemsDlg modally for the active document. When the dialog
 * reports cleared Revit elements or closes with OK, the command then regenerates the document and
 * runs AutoJoinElements. Like the other commands, it refreshes the CSGlobals application fields
 * from commandData first. With TransactionMode.Automatic, Revit wraps Execute in a single
 * transaction that commits on Succeeded, and this method returns Succeeded on every path except an
 * exception.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace ReviLink2k11n
{
    /// <summary>
    /// Implemented the command CSCmdElemsReport
    /// </summary>
    /// 
    [Transaction(TransactionMode.Automatic)]
    [Regeneration(RegenerationOption.Manual)]
    class CSCmdElemsReport : IExternalCommand, IExternalCommandAvailability
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            // Starts as Cancel, so without an active document both conditions below stay false and
            // nothing is regenerated.
            DialogResult drDlgRes = DialogResult.Cancel;
            MosAssocedElemsDlg matDialog = null;
            try
            {
                // Inizializza la gestione globale dei plugin
                CSGlobals.UIRevitApp = commandData.Application;
                CSGlobals.RevitApp = CSGlobals.UIRevitApp.Application;
                CSGlobals.UIRevitDoc = commandData.Application.ActiveUIDocument;
                CSGlobals.RevitSel = CSGlobals.UIRevitDoc.Selection;

                // Esegue
                if (CSGlobals.ActiveDocument != null)
                {
                    matDialog = new MosAssocedElemsDlg();
                    drDlgRes = matDialog.ShowDialog();                    
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return Autodesk.Revit.UI.Result.Failed;
            }

            if (CSGlobals.ActiveDocument != null)
            {
                // && binds tighter than ||, so this reads (matDialog != null &&
                // _ClearedRevitElements) || OK. A dialog cancelled after clearing elements
                // therefore still triggers the regeneration.
                if (matDialog != null && matDialog._ClearedRevitElements == true || 
                    drDlgRes == DialogResult.OK)
                {
                    // RegenerationOption.Manual means Revit does not regenerate after changes on
                    // its own, so the command calls Regenerate explicitly before joining.
                    CSGlobals.ActiveDocument.Regenerate();
                    CSGlobals.ActiveDocument.AutoJoinElements();
                }
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
