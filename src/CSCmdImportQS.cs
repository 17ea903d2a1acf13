/*
 * Asks ReviServer.ImportQS to produce a text file at a temporary path, then reads the file record
 * by record and writes each record's QS string into the Mosaico parameter of the matching Revit
 * element. Matching first tries the record's unique id. When that finds nothing, or finds an
 * element of another type, it looks for an associable element with the same name, type and family
 * name. Only parameters whose value differs are set, and if any changed, the document's cache in
 * CSGlobals.RL is dropped and rebuilt. The document is then regenerated and auto-joined whenever
 * one is active.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Diagnostics;


namespace ReviLink2k11n
{
    /// <summary>
    /// Implemented the command CSCmdImportQS
    /// </summary>
    /// 
    [Transaction(TransactionMode.Automatic)]
    [Regeneration(RegenerationOption.Manual)]
    class CSCmdImportQS : IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// Path.GetTempFileName creates this uniquely named file once, when the class is first
        /// used; each run reuses the same path.
        /// </summary>
        internal static string _strFileName = Path.GetTempFileName();
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            Autodesk.Revit.UI.Result res = Autodesk.Revit.UI.Result.Succeeded;

            // Any exception in this block, such as one from reading the file or setting a
            // parameter, sets message to its text and res to Failed; the regeneration below still
            // runs.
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
                    CSCache.CSDocCache docCache = CSGlobals.RL._Cache.GetOrCreateCachedDoc(CSGlobals.ActiveDocument);
                    if (CSGlobals.ActiveDocument != null)
                    {
                        // Chiama ReviServer
                        uint nReturn = 0;
                        try
                        {
                            // If the call throws, the command fails with its message and the file
                            // is not read.
                            CSGlobals.RL._ReviServer.ImportQS(_strFileName, ref nReturn);
                        }
                        catch (Exception ex)
                        {
                            Trace.Assert(false, ex.Message);
                            throw;
                        }
                        // Values other than 0 to 3 match no case and leave res Succeeded without
                        // reading the file.
                        switch (nReturn)
                    {
                        case 0: // Ok
                            // The file is read after the server call returns, from the same path
                            // passed to it. Each record is a line "1" followed by five lines:
                            // element type as an integer, unique id, element name, family name, QS
                            // string. Any other line, such as a terminating 0, is skipped one line
                            // at a time.
                            using (StreamReader sr = new StreamReader(_strFileName, System.Text.Encoding.Default))
                            {
                                // Set once any parameter value is changed, and decides whether the
                                // cache is rebuilt after the loop.
                                bool fRebuildCacheQs = false;
                                // Keys are the unique ids read from the file. Once an id has been
                                // handled, later records with the same id are ignored, even if the
                                // first one found no element or matched by name instead.
                                Dictionary<string, bool> duplicatesCtrl = new Dictionary<string, bool>();
                                while (!sr.EndOfStream)
                                {
                                    string str = sr.ReadLine();
                                    if (str == "1")
                                    {
                                        // ReadLine returns null past the end of the file, so a
                                        // truncated record leaves its remaining fields null; a
                                        // null id then fails the check below.
                                        str = sr.ReadLine();
                                        CSGlobals.TipoElemento nTipoElem = CSGlobals.TipoElemento.TEUnknow;
                                        int nTipoVal = -1;
                                        if (int.TryParse(str, out nTipoVal))
                                        {
                                            // The cast accepts any integer, even one no
                                            // TipoElemento member has; a line such as "x" leaves
                                            // TEUnknow.
                                            nTipoElem = (CSGlobals.TipoElemento) nTipoVal;
                                        }
                                        str = sr.ReadLine();
                                        string idRevitElem = str;
                                        str = sr.ReadLine();
                                        string nomeRevitElem = str;
                                        str = sr.ReadLine();
                                        string fmlRevitElem = str;
                                        str = sr.ReadLine();
                                        string qsStringTobe = str;

                                        // Ricerca nella mappa di corrispondenze l'elemento
                                        // revit da aggiornare.
                                        string strThisRevitKey = idRevitElem;
                                        string strThisQsToBe = qsStringTobe;
                                        // A record with an empty or missing id is skipped entirely
                                        // and is not stored as a duplicate.
                                        if(!string.IsNullOrEmpty(strThisRevitKey) && !duplicatesCtrl.ContainsKey(strThisRevitKey))
                                        {
                                            Element curRevitElem = null;
                                            try
                                            {
                                                // A failed lookup either throws or returns null, and
                                                // both leave curRevitElem null.
                                                curRevitElem = CSGlobals.ActiveDocument.get_Element(strThisRevitKey);
                                            }
                                            catch (Exception)
                                            {
                                            }

                                            // Se l'elemento revit corrispondente non è stato valorizzato
                                            // mediante unique id, cerca elemento revit tramite le altre
                                            // informazioni.
                                            if (curRevitElem == null || CSGlobals.GetTipoElemento(curRevitElem) != nTipoElem)
                                            {
                                                // Fallback when the id finds nothing or finds an
                                                // element of another type: scan every element in the
                                                // document; with no match nothing is updated.
                                                curRevitElem = null;
                                                // The element list comes from a collector with an
                                                // exclusion filter built from a single ElementId,
                                                // and this collection is repeated for each record
                                                // that misses by id.
                                                FilteredElementCollector filteredElements = new FilteredElementCollector(CSGlobals.ActiveDocument);
                                                ICollection<ElementId> exclusionList = new List<ElementId>();
                                                exclusionList.Add(new ElementId(-999999999));
                                                ExclusionFilter exFilter = new ExclusionFilter(exclusionList);
                                                IList<Element> elemsList = filteredElements.WherePasses(exFilter).ToElements();
                                                
                                                // Enable events
                                                Application.DoEvents();

                                                // Cerca l'elemento corrispondente revit.
                                                foreach (Element curElem in elemsList)
                                                {
                                                    // Riognizione elemento revit con le caratteristiche dell'elemento
                                                    // di Mosaico corrispondente.
                                                    if (curElem != null
                                                        && CSGlobals.IsTipoElementoAssociable(CSGlobals.GetTipoElemento(curElem))
                                                        && curElem.Name == nomeRevitElem 
                                                        && CSGlobals.GetTipoElemento(curElem) == nTipoElem
                                                        && fmlRevitElem == CSGlobals.GetFamilyName(curElem))
                                                    {
                                                        // The first element meeting all the conditions wins,
                                                        // and the rest of the list is not examined.
                                                        curRevitElem = curElem;
                                                        break;
                                                    }
                                                }
                                            }
                                            
                                            // Se l'elemento revit corrispondente è valido cambia
                                            // la stringa QS.
                                            if (curRevitElem != null)
                                            {
                                                Parameter parMos;
                                                // An element is updated only when
                                                // GetMosaicoParameters returns true and supplies the
                                                // parameter; false leaves the element unchanged.
                                                if (CSGlobals.GetMosaicoParameters(curRevitElem, out parMos, false) == true)
                                                {
                                                    string strQsValue = parMos.AsString();
                                                    // Null and empty count as the same value. A
                                                    // parameter holding null compared with a file value
                                                    // "" gives false and no Set, while "" compared with
                                                    // "A" gives true.
                                                    bool fSwitchQs = ((string.IsNullOrEmpty(strQsValue) ? "" : strQsValue) != strThisQsToBe);
                                                    if (fSwitchQs == true)
                                                    {
                                                        // The change belongs to the automatic transaction
                                                        // Revit opened for this command, which commits only
                                                        // when the command returns Succeeded.
                                                        parMos.Set(strThisQsToBe);
                                                        fRebuildCacheQs = true;
                                                    }
                                                }
                                            }

                                            // Memorizza la chiave per eventuali duplicati
                                            duplicatesCtrl.Add(strThisRevitKey, true);
                                        }
                                    }
                                }

                                // Se modificato ricarica la cache
                                sr.Close();
                                // Dropping the document's cache entry and creating it again yields
                                // a cache built after the parameter changes above.
                                if(fRebuildCacheQs)
                                {
                                    CSGlobals.RL._Cache.RemoveCacheDoc(CSGlobals.ActiveDocument);
                                    CSGlobals.RL._Cache.GetOrCreateCachedDoc(CSGlobals.ActiveDocument);
                                }
                                res = Autodesk.Revit.UI.Result.Succeeded;
                                break;
                            }

                        case 1: // Errore in apertura file
                            message = "Errore in apertura file";
                            res = Autodesk.Revit.UI.Result.Failed;
                            break;

                        case 2: // Errore in parsing file
                            message = "Errore in parsing file";
                            res = Autodesk.Revit.UI.Result.Failed;
                            break;
                        
                        // Codes 1, 2 and 3 fail without reading the file.
                        case 3: // Funzionalità non abilitata
                            message = "Questa operazione richiede seriale d'abilitazione e protezione hardware";
                            res = Autodesk.Revit.UI.Result.Failed;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                res = Autodesk.Revit.UI.Result.Failed;
            }

            // res is only ever Succeeded or Failed here, so the document is regenerated and
            // auto-joined whenever one is active, even after a failure.
            if (res != Autodesk.Revit.UI.Result.Cancelled)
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
