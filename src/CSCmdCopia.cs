/*
 * Revit command that opens SelectPropertyDlg modally when a document is active and at least one
 * element is selected. Execute first copies the Revit application, UI document and selection from
 * commandData into the static CSGlobals fields that the other commands here also use. Failures
 * come back to Revit through message and Result.Failed.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace ReviLink2k11n
{
    /// <summary>
    /// Implemented the command CSCmdCopia
    /// </summary>
    /// 
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class CSCmdCopia : IExternalCommand, IExternalCommandAvailability
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            // Any exception ends in the catch below and returns Failed with the exception's text.
            // That includes reading Selection when Revit has no active UI document, which happens
            // before the ActiveDocument check.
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
                    ElementSet selElems = CSGlobals.RevitSel.Elements;
                    // A null set or a Size of 0 gives the Italian failure message, which Revit
                    // shows because the result is Failed.
                    if (selElems != null && selElems.Size >= 1)
                    {
                        // The dialog's result is ignored, so the command returns Succeeded however
                        // the dialog closes. With TransactionMode.Manual Revit opens no
                        // transaction for this command, so any model change made from the dialog
                        // needs its own.
                        SelectPropertyDlg spd = new SelectPropertyDlg();
                        spd.ShowDialog();
                    }
                    else
                    {
                        message = "Prima di procedere con il comando è necessario selezionare un'entità";
                        return Autodesk.Revit.UI.Result.Failed;
                    }
                }
                else
                {
                    message = "Nessun documento corrente";
                    return Autodesk.Revit.UI.Result.Failed;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return Autodesk.Revit.UI.Result.Failed;
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // The button is enabled only with an open document and a selection, and Execute checks
            // again so it fails with a message.
            if (applicationData.ActiveUIDocument == null)
                return false;
            Autodesk.Revit.UI.Selection.Selection eSel = applicationData.ActiveUIDocument.Selection;
            // Size counts the selected elements: 1 or more enables the command, 0 disables it.
            return eSel.Elements.Size >= 1;
        }
    }
}
