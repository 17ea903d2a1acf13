/*
 * Collects the distinct maintenance references of the active document's cached elements into a
 * temporary text file and passes it to the server's GeneraMan call. Each reference is written as a
 * "1" marker, its database type code and its GUID, and the list ends with "0". Element-level
 * maintenance lists are always read, while the type-level list is added only when the element info
 * marks it as inherited. The server is called only if at least one reference was written.
 */
namespace ReviLink2k11n
{
    using System;
    using System.Diagnostics;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    [Transaction(TransactionMode.Automatic)]
    [Regeneration(RegenerationOption.Automatic)]
    class CSCmdGeneraMan : IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// Like the export command's file, created once per class and truncated on each run; each
        /// class calls GetTempFileName on its own, so the two commands write to different files.
        /// </summary>
        internal static string _strFileName = System.IO.Path.GetTempFileName();

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Result resCmd = Result.Succeeded;
            try
            {
                CSGlobals.UIRevitApp = commandData.Application;
                CSGlobals.RevitApp = CSGlobals.UIRevitApp.Application;
                CSGlobals.UIRevitDoc = commandData.Application.ActiveUIDocument;
                CSGlobals.RevitSel = CSGlobals.UIRevitDoc.Selection;
                if (CSGlobals.ActiveDocument != null)
                {
                    CSCache.CSDocCache docCache = CSGlobals.RL._Cache.GetOrCreateCachedDoc(CSGlobals.ActiveDocument);
                    if (docCache != null && docCache.Elementi.Count > 0)
                    {
                        UnicodeEncodingWithoutPreamble enc = new UnicodeEncodingWithoutPreamble();
                        using (System.IO.StreamWriter outfile = new System.IO.StreamWriter(_strFileName, false, System.Text.Encoding.Default))
                        {
                            bool bTrovati = false;
                            System.Collections.Generic.Dictionary<string, bool> mapManut = new System.Collections.Generic.Dictionary<string, bool>();
                            foreach (System.Collections.Generic.KeyValuePair<string, CSCache.CSElemCache> kvp in docCache.Elementi)
                            {
                                // Only entries flagged with maintenance are considered, and their
                                // element must still exist in the document, looked up by the
                                // unique id stored in the cache entry.
                                if (kvp.Value != null && kvp.Value.HasManutenzione)
                                {
                                    // A failure on one element is reported by the assertion and
                                    // the loop moves on; lines already written for that element
                                    // stay in the file.
                                    try
                                    {
                                        Element elem = CSGlobals.ActiveDocument.get_Element(kvp.Value._UniqueId);
                                        if (elem != null)
                                        {
                                            // Pass 0 reads the element's own list and pass 1 the
                                            // type's list, the latter only when _bEreditaMan is
                                            // set on the element info.
                                            for (int idx = 0; idx < 2; idx++)
                                            {
                                                if (idx == 0 || (idx == 1 && kvp.Value._InfosE._bEreditaMan))
                                                {
                                                    foreach (CSMosElemInfo.CSMosManInfo manut in (idx == 0) ? kvp.Value._InfosE._ManList : kvp.Value._InfosT._ManList)
                                                    {
                                                        // Entries without a GUID are dropped.
                                                        if (!string.IsNullOrEmpty(manut.strGuidMan))
                                                        {
                                                            // The key pairs database type with GUID, so the same
                                                            // GUID under two database types is written twice,
                                                            // while a repeat from the element and its type, or
                                                            // from another element, is written once.
                                                            string strKey = string.Format("{0}-{1}", manut.nTipoDb, manut.strGuidMan);
                                                            if (!mapManut.ContainsKey(strKey))
                                                            {
                                                                outfile.WriteLine("1");
                                                                outfile.WriteLine((int)manut.nTipoDb);
                                                                outfile.WriteLine(manut.strGuidMan);
                                                                mapManut.Add(strKey, true);
                                                                bTrovati = true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.Assert(false, ex.Message);
                                    }
                                }
                            }
                            outfile.WriteLine("0");  // Fine lista
                            // Closed before the server call so the file is complete on disk when
                            // the server reads it.
                            outfile.Close();
                            if (bTrovati)
                            {
                                uint retval = 0;
                                try
                                {
                                    CSGlobals.RL._ReviServer.GeneraMan(_strFileName, ref retval);
                                }
                                catch (Exception ex)
                                {
                                    Trace.Assert(false, ex.Message);
                                    throw;
                                }
                                // Codes 0 to 2 leave the result as Succeeded; 3 means the licence
                                // or hardware key is missing. Other codes are ignored. If the call
                                // throws, the command fails with its message.
                                switch (retval)
                                {
                                    case 0:
                                    case 1:
                                    case 2:
                                        break;
                                    case 3:
                                        message = "Questa operazione richiede seriale d'abilitazione e protezione hardware";
                                        resCmd = Result.Failed;
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                resCmd = Result.Failed;
            }
            // This command never sets Cancelled, so the document is regenerated and auto-joined
            // whenever one is active.
            if (resCmd != Result.Cancelled && CSGlobals.ActiveDocument != null)
            {
                CSGlobals.ActiveDocument.Regenerate();
                CSGlobals.ActiveDocument.AutoJoinElements();
            }

            return resCmd;
        }

        /// <summary>
        /// Always enabled; with an empty cache Execute writes nothing, skips the server and returns
        /// Succeeded.
        /// </summary>
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }

    }

}
