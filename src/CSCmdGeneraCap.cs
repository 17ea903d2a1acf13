/*
 * Writes the capitolati referenced by the active document's cached elements to a temporary text
 * file, hands the file to ReviServer.GeneraCap, and maps the server's error code to the command
 * result. For each cached element that still resolves by unique id, the data taken is its _InfosE
 * capitolato list and, when it inherits, its _InfosT list. Each distinct pair of database type and
 * guid becomes one record in the file. Whatever the outcome, the document is regenerated and
 * auto-joined when one is active.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Diagnostics;


namespace ReviLink2k11n
{
    /// <summary>
    /// UTF-16 encoding whose preamble is empty.
    /// </summary>
    public class UnicodeEncodingWithoutPreamble : UnicodeEncoding
    {
        public static UnicodeEncodingWithoutPreamble Instance = new UnicodeEncodingWithoutPreamble();

        private static byte[] _preamble = new byte[0];
        /// <summary>
        /// StreamWriter writes whatever GetPreamble returns at the start of a new file, so an empty
        /// array means no byte-order mark; the same empty array is returned on every call.
        /// </summary>
        public override byte[] GetPreamble() { return _preamble; }
    };

    /// <summary>
    /// Implemented the command CSCmdGeneraCap
    /// </summary>
    /// 
    [Transaction(TransactionMode.Automatic)]
    [Regeneration(RegenerationOption.Manual)]
    class CSCmdGeneraCap : IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// Path.GetTempFileName creates a new, empty, uniquely named file once, when the class is
        /// first used; every later run of the command overwrites that same path. CSCmdImportQS
        /// keeps its own separate path.
        /// </summary>
        internal static string _strFileName = Path.GetTempFileName();
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            Autodesk.Revit.UI.Result res = Autodesk.Revit.UI.Result.Succeeded;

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
                    // The file is written only for a non-null cache holding at least one element;
                    // otherwise no server call is made and the method goes straight to
                    // regeneration.
                    CSCache.CSDocCache docCache = CSGlobals.RL._Cache.GetOrCreateCachedDoc(CSGlobals.ActiveDocument);
                    if (docCache != null && docCache.Elementi.Count > 0)
                    {
                        // Apre il file in scrittura
                        System.Text.Encoding noBOM = new UnicodeEncodingWithoutPreamble();
                        // append false truncates the temp file from any earlier run;
                        // Encoding.Default is the system's ANSI code page, not UTF-16.
                        using (StreamWriter sw = new StreamWriter(_strFileName, false, System.Text.Encoding.Default))
                        {
                            // Becomes true only once a record has been written, and gates the
                            // server call below.
                            bool fOk = false;
                            Dictionary<string, bool> ControlloDuplicati = new Dictionary<string, bool>();
                            foreach (KeyValuePair<string, CSCache.CSElemCache> itCache in docCache.Elementi)
                            {
                                // Entries that are null or have no capitolati are skipped without
                                // looking up the element.
                                if (itCache.Value != null && itCache.Value.HasCapitolati)
                                {
                                    try
                                    {
                                        // The element is fetched only to confirm it still exists
                                        // in the document; a unique id that resolves to null skips
                                        // the entry.
                                        Element curElem = CSGlobals.ActiveDocument.get_Element(itCache.Value._UniqueId);
                                        if (curElem != null)
                                        {
                                            // Pass 0 reads _InfosE._CapList and pass 1 reads
                                            // _InfosT._CapList; the second pass runs only when
                                            // _InfosE._bEreditaCap is set.
                                            for (int nType = 0; nType < 2; nType++)
                                            {
                                                // Se non stiamo analizzando le informazioni ereditate, oppure
                                                // se stiamo analizzando le informazioni ereditate e il tipo 
                                                // eredita il capitolato, allora può esportare tali informazioni.
                                                if (nType == 0 || (nType == 1 && itCache.Value._InfosE._bEreditaCap))
                                                {
                                                    List<CSMosElemInfo.CSMosCapInfo> infos = (nType == 0) ? itCache.Value._InfosE._CapList : itCache.Value._InfosT._CapList;
                                                    foreach (CSMosElemInfo.CSMosCapInfo info in infos)
                                                    {
                                                        // Capitolati with a null or empty guid are never
                                                        // written.
                                                        if (!string.IsNullOrEmpty(info.strGuidCap))
                                                        {
                                                            // The key joins database type and guid, so the same
                                                            // guid under two types gives two records. For
                                                            // example, nTipoDb 2 and guid G appearing in both
                                                            // lists give key "2-G" and a single record.
                                                            string rowKey = string.Format("{0}-{1}", info.nTipoDb, info.strGuidCap);
                                                            // Each new key writes a three-line record: the
                                                            // marker 1, then nTipoDb, then the guid.
                                                            if (!ControlloDuplicati.ContainsKey(rowKey))
                                                            {
                                                                // Write additional line for start
                                                                sw.WriteLine("1");
                                                                // Write the capitolato tipo & guid
                                                                sw.WriteLine(info.nTipoDb);
                                                                sw.WriteLine(info.strGuidCap);
                                                                ControlloDuplicati.Add(rowKey, true);
                                                                fOk = true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure on one element is reported through
                                        // Trace.Assert, and the loop continues with the next
                                        // cached element; records already written stay in the
                                        // file.
                                        Trace.Assert(false, ex.Message);
                                    }
                                }
                            }

                            // Add a termination
                            sw.WriteLine("0");
                            sw.Close();
                            {
                                // Elabora i controlli geometrici
                                if (fOk)
                                {
                                    // A server call that throws fails the command with its
                                    // message.
                                    uint errCode = 0;
                                    try
                                    {
                                        // The server reads the file at _strFileName and reports
                                        // its outcome through errCode, which starts at 0.
                                        CSGlobals.RL._ReviServer.GeneraCap(_strFileName, ref errCode);
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.Assert(false, ex.Message);
                                        // throw; keeps the original exception and stack trace for
                                        // the outer catch.
                                        throw;
                                    }
                                    // Codes 1, 2 and 3 fail the command; 0 and any other value
                                    // leave the result Succeeded.
                                    switch (errCode)
                                    {
                                        case 0:  // Nessun errore
                                            {
                                                break;
                                            }

                                        case 1:  // Errore in apertura file
                                            {
                                                message = "Errore in apertura file";
                                                res = Autodesk.Revit.UI.Result.Failed;
                                                break;
                                            }

                                        case 2:  // Errore in parsing file
                                            {
                                                message = "Errore in parsing file";
                                                res = Autodesk.Revit.UI.Result.Failed;
                                                break;
                                            }

                                        case 3:  // Funzionalità non abilitata
                                            {
                                                message = "Questa operazione richiede seriale d'abilitazione e protezione hardware";
                                                res = Autodesk.Revit.UI.Result.Failed;
                                                break;
                                            }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                res = Autodesk.Revit.UI.Result.Failed;
            }

            // res is only ever Succeeded or Failed in this method, so this block runs whenever a
            // document is active, even after a failure.
            if(res != Autodesk.Revit.UI.Result.Cancelled)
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
