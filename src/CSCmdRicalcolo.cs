/*
 * When a document is active, the command regenerates it and then auto-joins its elements; it
 * reports success either way. IsCommandAvailable always returns true, so the command is offered in
 * every context.
 */
using Microsoft.Win32;
using System.Windows.Forms;

using Autodesk.Revit;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;


namespace ReviLink2k11n
{
	[Transaction(TransactionMode.Automatic)]
	[Regeneration(RegenerationOption.Automatic)]

	// Comando per forzare il ricalcolo di revit
	class CSCmdRicalcolo : IExternalCommand, IExternalCommandAvailability
	{
		#region IExternalCommand

		public Result Execute(ExternalCommandData commandData,
								ref string message, ElementSet elements)
		{
			Result result = Autodesk.Revit.UI.Result.Succeeded;

			// result is still Succeeded at this point, so only whether an active document exists
			// decides if anything runs.
			if (result == Autodesk.Revit.UI.Result.Succeeded && CSGlobals.ActiveDocument != null)
			{
				CSGlobals.ActiveDocument.Regenerate();
				CSGlobals.ActiveDocument.AutoJoinElements();
			}
			return result;
		}

		#endregion

		public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
		{
			return true;
		}
	}
}
