/*
 * Exports the active document's cached elements to a temporary text file and hands that file to
 * the server's ExportQS call. Execute refreshes the shared CSGlobals application, document and
 * selection references, then reads the per-document cache that IsCommandAvailable also checks. The
 * file is a positional stream of lines: the level and phase lists, then one block per element that
 * still exists in the document, then a closing "0", so a reader depends on the exact order and
 * count of lines. The server's return code decides the command result, and any result other than
 * Cancelled regenerates the document and auto-joins elements.
 */
namespace ReviLink2k11n
{
    using System;
    using System.Diagnostics;
    using System.Xml;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    [Transaction(TransactionMode.Automatic)]
    [Regeneration(RegenerationOption.Automatic)]
    class CSCmdExportQS : IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// Created once when the class is first used and reused by every run; the writer below
        /// truncates it each time (append is false), so it holds only the latest export.
        /// </summary>
        internal static string _strFileName = System.IO.Path.GetTempFileName();

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Result resCmd = Result.Succeeded;
            try
            {
                // Refreshed on every run from the command data, before the document cache is
                // looked up through CSGlobals.
                CSGlobals.UIRevitApp = commandData.Application;
                CSGlobals.RevitApp = CSGlobals.UIRevitApp.Application;
                CSGlobals.UIRevitDoc = commandData.Application.ActiveUIDocument;
                CSGlobals.RevitSel = CSGlobals.UIRevitDoc.Selection;
                CSCache.CSDocCache docCache = CSGlobals.RL._Cache.GetOrCreateCachedDoc(CSGlobals.ActiveDocument);
                // With no active document or an empty cache nothing is written, the server is not
                // called and the result stays Succeeded.
                if (CSGlobals.ActiveDocument != null && docCache != null && docCache.Elementi.Count > 0)
                {
                    CSMosDocLivInfos docLivs = new CSMosDocLivInfos();
                    docLivs.LoadListaLivelli(CSGlobals.ActiveDocument);
                    CSMosDocFaseInfos docFasi = new CSMosDocFaseInfos();
                    docFasi.LoadListaFasi(CSGlobals.ActiveDocument);
                    UnicodeEncodingWithoutPreamble enc = new UnicodeEncodingWithoutPreamble();
                    // The file is written in the system default encoding, not in a Unicode
                    // encoding.
                    using (System.IO.StreamWriter outfile = new System.IO.StreamWriter(_strFileName, false, System.Text.Encoding.Default))
                    {
                        // The level and phase lists come before the element records; elements
                        // later refer to levels and phases only by unique id.
                        docLivs.SerializeTo(outfile);
                        docFasi.SerializeTo(outfile);
                        bool bTrovati = false;
                        foreach (System.Collections.Generic.KeyValuePair<string, CSCache.CSElemCache> kvp in docCache.Elementi)
                        {
                            // The dictionary key is passed as the element's unique id; entries
                            // whose element is no longer in the document, or whose value is null,
                            // are skipped without writing anything.
                            Element elem = CSGlobals.ActiveDocument.get_Element(kvp.Key);
                            if (kvp.Value != null && elem != null)
                            {
                                bTrovati = true;
                                // Each element record opens with a "1" marker so a reader can tell
                                // it from the closing "0".
                                outfile.WriteLine("1");
                                outfile.WriteLine((int)CSGlobals.GetTipoElemento(elem));
                                outfile.WriteLine(elem.UniqueId);
                                string strName = elem.Name;
                                // Empty names and the placeholder "???" are replaced by a fixed
                                // label, so the name line is not left blank.
                                if (strName.Length <= 0 || strName.CompareTo("???") == 0)
                                    strName = "Elemento senza nome";
                                outfile.WriteLine(strName);
                                outfile.WriteLine(kvp.Value._strNomeFamiglia ?? "");

                                CSMosElmCatInfos elemCats = new CSMosElmCatInfos();
                                elemCats.LoadElmListaCategorie(elem);
                                elemCats.SerializeTo(outfile);

                                // The level line is always written: the element's own level id,
                                // else for a cached TEIFI element the host's id when
                                // GetTipoElemento reports the host as TEL, else an empty line.
                                if (elem.Level != null && !string.IsNullOrEmpty(elem.Level.UniqueId))
                                    outfile.WriteLine(elem.Level.UniqueId);
                                else
                                {
                                    bool bRiempito = false;
                                    if (kvp.Value._ElemTipo == CSGlobals.TipoElemento.TEIFI)
                                    {
                                        // Only elements whose cached type is TEIFI reach this
                                        // cast.
                                        FamilyInstance fInst = (FamilyInstance)elem;
                                        if (fInst.Host != null && CSGlobals.GetTipoElemento(fInst.Host) == CSGlobals.TipoElemento.TEL)
                                        {
                                            outfile.WriteLine(fInst.Host.UniqueId);
                                            bRiempito = true;
                                        }
                                    }
                                    if (!bRiempito)
                                        outfile.WriteLine("");
                                }
                                // Phase created and phase demolished each take exactly one line,
                                // empty when the phase or its id is missing, which keeps the
                                // record's line count fixed.
                                if (elem.PhaseCreated != null && !string.IsNullOrEmpty(elem.PhaseCreated.UniqueId))
                                    outfile.WriteLine(elem.PhaseCreated.UniqueId);
                                else
                                    outfile.WriteLine("");
                                if (elem.PhaseDemolished != null && !string.IsNullOrEmpty(elem.PhaseDemolished.UniqueId))
                                    outfile.WriteLine(elem.PhaseDemolished.UniqueId);
                                else
                                    outfile.WriteLine("");

                                // Parameters are written as "1", name, value triples and ended by
                                // "0". Every comma in the value becomes a dot, so a value printing
                                // as "2,5" is written "2.5"; a null value gives an empty line.
                                foreach (RevitPropInfo2 rvtPVal in kvp.Value.ParametriMosaico)
                                {
                                    outfile.WriteLine("1");
                                    outfile.WriteLine(rvtPVal.strPName);
                                    string strPVal = (rvtPVal.objPValue == null) ? "" : rvtPVal.objPValue.ToString();
                                    strPVal = strPVal.Replace(",", ".");
                                    outfile.WriteLine((rvtPVal.objPValue == null) ? "" : strPVal);
                                }
                                outfile.WriteLine("0"); // Fine lista

                                // Four element-level info strings; the same four type-level
                                // strings follow the type fields in the same order.
                                outfile.WriteLine(kvp.Value._InfosE.ArtsToString());
                                outfile.WriteLine(kvp.Value._InfosE.CapsToString());
                                outfile.WriteLine(kvp.Value._InfosE.SicsToString());
                                outfile.WriteLine(kvp.Value._InfosE.MansToString());

                                outfile.WriteLine(kvp.Value._UniqueIdTipo);

                                // Defaults are written when the type id is empty or not found: -1
                                // for the type code and empty name and family lines. A type with
                                // an empty name or the name "???" also yields an empty name line.
                                string strNameTipo = "";
                                string strFamNameTipo = "";
                                int nTipoTipo = -1;
                                if (!string.IsNullOrEmpty(kvp.Value._UniqueIdTipo))
                                {
                                    Element elemTipo = CSGlobals.ActiveDocument.get_Element(kvp.Value._UniqueIdTipo);
                                    if (elemTipo != null)
                                    {
                                        strFamNameTipo = CSGlobals.GetFamilyName(elemTipo);
                                        nTipoTipo = (int)CSGlobals.GetTipoElemento(elemTipo);
                                        strNameTipo = elemTipo.Name;
                                        if (strNameTipo.Length <= 0 || strNameTipo.CompareTo("???") == 0)
                                            strNameTipo = "";
                                    }
                                }
                                outfile.WriteLine(nTipoTipo);
                                outfile.WriteLine(strNameTipo);
                                outfile.WriteLine(strFamNameTipo);

                                outfile.WriteLine(kvp.Value._InfosT.ArtsToString());
                                outfile.WriteLine(kvp.Value._InfosT.CapsToString());
                                outfile.WriteLine(kvp.Value._InfosT.SicsToString());
                                outfile.WriteLine(kvp.Value._InfosT.MansToString());
                            }
                        }
                        outfile.WriteLine("0"); // Fine lista
                        // Closed explicitly so all lines are flushed and the file released before
                        // the server reads it; the using block's later dispose has nothing left to
                        // do.
                        outfile.Close();
                        // The server is called only when at least one element record was written;
                        // otherwise the result stays Succeeded.
                        if (bTrovati)
                        {
                            uint retval = 0;
                            try
                            {
                                // If the call throws, the assertion reports it and retval stays 0,
                                // so the command ends Cancelled.
                                CSGlobals.RL._ReviServer.ExportQS(_strFileName, ref retval);
                            }
                            catch (Exception ex)
                            {
                                Trace.Assert(false, ex.Message);
                            }
                            // Only 1 counts as success, and 3 fails with a licence message; 0, 2
                            // and every other code cancel the command.
                            switch (retval)
                            {
                                case 0:
                                case 2:
                                default:
                                    resCmd = Result.Cancelled;
                                    break;
                                case 1:
                                    resCmd = Result.Succeeded;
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
            catch (Exception ex)
            {
                message = ex.Message;
                resCmd = Result.Failed;
            }
            // Cancelled runs leave the document alone; successful and failed runs, including ones
            // that threw, regenerate and auto-join.
            if (resCmd != Result.Cancelled && CSGlobals.ActiveDocument != null)
            {
                CSGlobals.ActiveDocument.Regenerate();
                CSGlobals.ActiveDocument.AutoJoinElements();
            }

            return resCmd;
        }

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // The command is enabled only when the active document's cache holds at least one
            // element, the same test Execute applies before writing.
            CSCache.CSDocCache dc = CSGlobals.RL._Cache.GetOrCreateCachedDoc(CSGlobals.ActiveDocument);
            return (dc != null && dc.Elementi.Count > 0);
        }
    }

}
