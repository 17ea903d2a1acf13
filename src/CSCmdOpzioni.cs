/*
 * Revit external command that copies the application, UI document and selection into shared
 * globals, then shows a configuration dialog. Only when the dialog returns OK does it reload the
 * configuration and rebuild the document cache for each open document. Any exception becomes a
 * failed result, with the exception text handed back through the message parameter.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Resources;


namespace ReviLink2k11n
{
    [TransactionAttribute(TransactionMode.Automatic)]
    [RegenerationAttribute(RegenerationOption.Automatic)]
    class CSCmdOpzioni : IExternalCommand, IExternalCommandAvailability
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                CSGlobals.UIRevitApp = commandData.Application;
                CSGlobals.RevitApp = CSGlobals.UIRevitApp.Application;
                CSGlobals.UIRevitDoc = commandData.Application.ActiveUIDocument;
                // With no project open there is no UI document and no selection.
                CSGlobals.RevitSel = (CSGlobals.UIRevitDoc != null) ? CSGlobals.UIRevitDoc.Selection : null;
                ConfigurationDlg SelectionDlg = new ConfigurationDlg();
                if (SelectionDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    CSCache.RefreshConfigParam(true);

                    // The cache is emptied first so the loop below builds fresh entries for every
                    // open document under the new settings.
                    CSGlobals.RL._Cache.ClearAllDocumentsCache();
                    foreach (Document doc in CSGlobals.RevitApp.Documents)
                        CSGlobals.RL._Cache.GetOrCreateCachedDoc (doc);
                }
                
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Revit shows this text to the user when the command returns Failed.
                message = ex.Message;
                return Result.Failed;
            }
        }

        /// <summary>
        /// Always true, so the command stays enabled even with no project open.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
