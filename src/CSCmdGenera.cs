/*
 * Revit command that only regenerates the active document and runs AutoJoinElements on it, inside
 * the automatic transaction Revit opens. Unlike the other commands it does not copy commandData
 * into CSGlobals, so it acts on whatever CSGlobals.ActiveDocument yields at that moment.
 */
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace ReviLink2k11n
{
    /// <summary>
    /// Implemented the command CSCmdGenera
    /// </summary>
    /// 
    [Transaction(TransactionMode.Automatic)]
    [Regeneration(RegenerationOption.Manual)]
    class CSCmdGenera : IExternalCommand, IExternalCommandAvailability
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            // Nothing changes res after this line, so the check below always passes and the
            // command always returns Succeeded.
            Autodesk.Revit.UI.Result res = Autodesk.Revit.UI.Result.Succeeded;

            // Esegue
            if (res == Autodesk.Revit.UI.Result.Succeeded)
            {
                if (CSGlobals.ActiveDocument != null)
                {
                    CSGlobals.ActiveDocument.Regenerate();
                    CSGlobals.ActiveDocument.AutoJoinElements();
                }
            }
            return res;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
