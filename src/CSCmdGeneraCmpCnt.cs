/*
 * Exports the cached elements of the active Revit document that carry articles into a temporary
 * text file, passes that file to the server's GeneraCmpCnt call, and, when the server reports that
 * it rewrote the file, reads back a remapping of article keys and applies it to the elements.
 * Execute first stores the application, document and selection references in CSGlobals. It then
 * uses the document cache in CSGlobals.RL._Cache both to choose which elements are written and to
 * find the cached article lists to patch. The same file path is written, handed to the server and
 * re-read, in that order. Patched article data goes back into element parameters, the cache is
 * rebuilt, and the document is regenerated before the command returns.
 */
#region

using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.IO;
using System.Text;
using System.Windows;

#endregion

namespace ReviLink2k11n
{
    /// <summary>
    /// With automatic transaction mode, Revit wraps the whole Execute call in one transaction, so
    /// the parameter writes and the Regenerate and AutoJoinElements calls below need no transaction
    /// opened here.
    /// </summary>
    [Transaction(TransactionMode.Automatic)]
    [Regeneration(RegenerationOption.Automatic)]
    class CSCmdGeneraCmpCnt : IExternalCommand, IExternalCommandAvailability
    {
        // file temporaneo di scambio con il server
        internal static string _strFileName = System.IO.Path.GetTempFileName();

        /// <summary>
        /// The result starts as Succeeded. It becomes Failed only on server code 3 or when an
        /// exception reaches the outer handler. When there is no active document or the cache holds
        /// no elements, nothing is written, the server is not called, and Succeeded is returned.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Result ActionResult = Result.Succeeded;

            try
            {
                // Set reference to Revit
                CSGlobals.UIRevitApp = commandData.Application;
                // These globals are reassigned on every run, so they refer to the application and
                // document that invoked this command.
                CSGlobals.RevitApp = CSGlobals.UIRevitApp.Application;

                // Get the reference for the application and active document
                CSGlobals.UIRevitDoc = commandData.Application.ActiveUIDocument;
                CSGlobals.RevitSel = CSGlobals.UIRevitDoc.Selection;

                // Without an active document the whole export is skipped, and the regeneration
                // step at the end is skipped by the same kind of check.
                if (CSGlobals.ActiveDocument != null)
                {
                    //  Try to get doc cache
                    CSCache.CSDocCache cachedDoc = CSGlobals.RL._Cache.GetOrCreateCachedDoc(CSGlobals.ActiveDocument);

                    // A missing or empty cache ends the command here, with no file written and no
                    // server call.
                    if (cachedDoc != null && cachedDoc.Elementi.Count > 0)
                    {
                        CSMosDocLivInfos pLivInfos = new CSMosDocLivInfos();
                        // The level and phase lists are loaded once per run and written once, as a
                        // header before the first element record.
                        pLivInfos.LoadListaLivelli(CSGlobals.ActiveDocument);

                        CSMosDocFaseInfos pFasiInfos = new CSMosDocFaseInfos();
                        pFasiInfos.LoadListaFasi(CSGlobals.ActiveDocument);

                        //preparo il file di testo
                        UnicodeEncodingWithoutPreamble u = new UnicodeEncodingWithoutPreamble();
                        // The file path comes from a static field that calls GetTempFileName once,
                        // when the class is first used, and every run shares it. Opening with
                        // append set to false overwrites the previous run's content. The read-back
                        // uses the same Encoding.Default, so the text round-trips with the same
                        // code page.
                        using (StreamWriter sw = new StreamWriter(_strFileName, false, Encoding.Default))
                        {
                            //salvo le categorie di riferimento x livelli
                            bool bLevCatSaved = true;

                            //prendo gli elementi 1 alla volta
                            foreach (var kvp in cachedDoc.Elementi)
                            {
                                //carico solo elementi con articoli
                                if (kvp.Value != null && kvp.Value.HasArticoli)
                                {

                                    // A failing element is skipped after the assert, and the lines
                                    // already written for it are cut from the file, so no partial
                                    // record reaches the server.
                                    long lInizioRecord = -1;
                                    // Each element has its own try block, so one failing element
                                    // does not stop the export of the rest.
                                    try
                                    {

                                        // prendo Element x UniqueId
                                        Autodesk.Revit.DB.Element pElem = CSGlobals.ActiveDocument.get_Element(kvp.Value._UniqueId);

                                        // An element whose UniqueId no longer resolves writes
                                        // nothing and does not count toward the header flag.
                                        if (pElem != null)
                                        {

                                            // Le info sulle CATEGORIE salvo 1 VOLTA SOLA
                                            if (bLevCatSaved)
                                            {
                                                // Clearing the flag marks the header as written.
                                                // After the loop, a false flag means at least one
                                                // element resolved, and only then is the server
                                                // called.
                                                bLevCatSaved = false;

                                                // Levels come before phases, and both precede the
                                                // first "1" record.
                                                pLivInfos.SerializeTo(sw);
                                                pFasiInfos.SerializeTo(sw);

                                            }

                                            //salvo tutto
                                            sw.Flush();
                                            // StreamWriter buffers text, so it must be flushed
                                            // before BaseStream.Position is read. Otherwise the
                                            // recorded offset would lag behind text already
                                            // written, and a truncation would cut in the wrong
                                            // place.
                                            lInizioRecord = sw.BaseStream.Position;
                                            // Record layout, one line each: "1", element UniqueId,
                                            // name, family name, category block, level or host
                                            // room UniqueId, created phase, demolished phase,
                                            // element articles, type UniqueId, type name,
                                            // inherited type articles.
                                            sw.WriteLine("1");
                                            sw.WriteLine(pElem.UniqueId);

                                            string strName = pElem.Name;
                                            // An empty name or the literal "???" is replaced by a
                                            // fixed placeholder, so the name line is never blank.
                                            if (strName.Length <= 0 || strName.CompareTo("???") == 0)
                                            {
                                                strName = "Elemento senza nome";
                                            }
                                            sw.WriteLine(strName);

                                            // A null family name becomes an empty line, keeping a
                                            // fixed line count per record so fields stay in
                                            // position.
                                            sw.WriteLine((kvp.Value._strNomeFamiglia == null) ? "" : kvp.Value._strNomeFamiglia);

                                            //salvo le categorie di riferimento
                                            CSMosElmCatInfos pCatInfos = new CSMosElmCatInfos();
                                            pCatInfos.LoadElmListaCategorie(pElem);
                                            // Each element writes its own category block, separate
                                            // from the shared level and phase header.
                                            pCatInfos.SerializeTo(sw);

                                            // The level slot holds the element's own level
                                            // UniqueId when it has one. Otherwise it falls back to
                                            // a host, as below.
                                            if (pElem.Level != null && pElem.Level.UniqueId != null && pElem.Level.UniqueId.Length > 0)
                                            {
                                                sw.WriteLine(pElem.Level.UniqueId);
                                            }
                                            else
                                            {

                                                bool bLevOk = false;

                                                // For a family-instance element whose host is
                                                // classified as TEL, the host's UniqueId takes the
                                                // level slot. If the cast fails, the exception lands
                                                // in the catch below and the partial record is cut.
                                                if (kvp.Value._ElemTipo == CSGlobals.TipoElemento.TEIFI)
                                                {
                                                    FamilyInstance pFI = (FamilyInstance)pElem;

                                                    if (pFI.Host != null && CSGlobals.GetTipoElemento(pFI.Host) == CSGlobals.TipoElemento.TEL)
                                                    {
                                                        //è figlio di un locale
                                                        sw.WriteLine(pFI.Host.UniqueId);
                                                        bLevOk = true;
                                                    }
                                                }
                                                // A blank line keeps the level slot present even
                                                // when neither a level nor a qualifying host exists.
                                                if (!bLevOk)
                                                {
                                                    //nessun livello
                                                    sw.WriteLine("");
                                                }
                                            }


                                            //salvo la fase di creazione
                                            if (pElem.PhaseCreated != null &&
                                                pElem.PhaseCreated.UniqueId != null &&
                                                pElem.PhaseCreated.UniqueId.Length > 0)
                                            {
                                                // A missing created phase is written as a blank
                                                // line, keeping the slot.
                                                sw.WriteLine(pElem.PhaseCreated.UniqueId);
                                            }
                                            else
                                            {
                                                //nessuna fase
                                                sw.WriteLine("");
                                            }


                                            //salvo la fase di demolizione
                                            if (pElem.PhaseDemolished != null &&
                                                pElem.PhaseDemolished.UniqueId != null &&
                                                pElem.PhaseDemolished.UniqueId.Length > 0)
                                            {
                                                // The demolished phase follows the same rule:
                                                // UniqueId when present, otherwise a blank line.
                                                sw.WriteLine(pElem.PhaseDemolished.UniqueId);
                                            }
                                            else
                                            {
                                                //nessuna fase
                                                sw.WriteLine("");
                                            }


                                            string strArti = kvp.Value._InfosE.ArtsToString();
                                            // The article string is rewritten in place using this
                                            // element's ParametriMosaico before it is written.
                                            CSGlobals.ProcessArtsFormule(ref strArti, kvp.Value.ParametriMosaico);

                                            sw.WriteLine(strArti);
                                            // A null type UniqueId still produces a line, because
                                            // WriteLine with a null string writes only the line
                                            // terminator.
                                            sw.WriteLine(kvp.Value._UniqueIdTipo);

                                            string strTipoNome = "";
                                            if (!string.IsNullOrEmpty(kvp.Value._UniqueIdTipo))
                                            {
                                                Autodesk.Revit.DB.Element pElemTipo = CSGlobals.ActiveDocument.get_Element(kvp.Value._UniqueIdTipo);

                                                if (pElemTipo != null)
                                                {
                                                    strTipoNome = pElemTipo.Name;

                                                    // Unlike the element name, an empty or "???" type
                                                    // name becomes a blank line rather than a
                                                    // placeholder.
                                                    if (strTipoNome.Length <= 0 || strTipoNome.CompareTo("???") == 0)
                                                    {
                                                        strTipoNome = "";
                                                    }
                                                }
                                            }
                                            sw.WriteLine(strTipoNome);

                                            // Type articles are exported only when the element
                                            // inherits them. Otherwise the slot is a blank line,
                                            // which still goes through ProcessArtsFormule.
                                            strArti = (kvp.Value._InfosE._bEreditaArt) ? kvp.Value._InfosT.ArtsToString() : "";
                                            CSGlobals.ProcessArtsFormule(ref strArti, kvp.Value.ParametriMosaico);
                                            sw.WriteLine(strArti);

                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        System.Diagnostics.Trace.Assert(false, e.Message);
                                        if (lInizioRecord >= 0)
                                        {
                                            sw.Flush();
                                            // The flush pushes the buffered partial record into
                                            // the stream first. SetLength then truncates back to
                                            // the record start, and the stream position moves back
                                            // with it, so the next record overwrites from there. A
                                            // failure before the offset was recorded (still -1)
                                            // cuts nothing.
                                            sw.BaseStream.SetLength(lInizioRecord);
                                        }
                                    }
                                }
                            }

                            //chiudo e salvo il file con un 0X finale
                            sw.WriteLine("0");
                            // The final "0" ends the record list. The writer is closed here,
                            // before the server opens the file.
                            sw.Close();

                            //passo il file al server solo se contiene elementi
                            if (!bLevCatSaved)
                            {
                                // If the server call throws, the command fails with its message.
                                uint uResult = 0;
                                try
                                {
                                    // The server receives the file path and reports its outcome
                                    // through uResult.
                                    CSGlobals.RL._ReviServer.GeneraCmpCnt(_strFileName, ref uResult);
                                }
                                catch (Exception e)
                                {
                                    System.Diagnostics.Trace.Assert(false, e.Message);
                                    throw;
                                }

                                // Code 0 changes nothing. Codes other than 0, 1 and 3 fall through
                                // with the result still Succeeded.
                                switch (uResult)
                                {
                                    case 0: // tutto ok
                                        break;
                                    case 1: // il file è stato riscritto

                                        ProgressDlg dlg = new ProgressDlg();
                                        dlg.lblStatus.Text = "Riassegnazione articoli agli elementi del disegno...";
                                        dlg.progCtrl.Style = System.Windows.Forms.ProgressBarStyle.Marquee;

                                        using (StreamReader sr = new StreamReader(_strFileName, Encoding.Default))
                                        {
                                            // Maps a "class-type-id" key to the replacement triple
                                            // for any article that matches it.
                                            Dictionary<string, CSChangedArtInfo> dictModifiedArt = new Dictionary<string, CSChangedArtInfo>();
                                            String strLine;

                                            //leggo le righe fino all'inizio dei dati
                                            while (!sr.EndOfStream)
                                            {
                                                strLine = sr.ReadLine();

                                                // The first section holds entries of "1" followed by
                                                // six integer lines. The first line that is not "1"
                                                // ends the section and is consumed. End of file also
                                                // ends it.
                                                if (strLine != "1")
                                                    break;

                                                strLine = sr.ReadLine();
                                                byte cClass = (byte)CSGlobals.ParseStringToInt(strLine);
                                                strLine = sr.ReadLine();
                                                int nType = CSGlobals.ParseStringToInt(strLine);
                                                strLine = sr.ReadLine();
                                                int nID = CSGlobals.ParseStringToInt(strLine);

                                                strLine = sr.ReadLine();
                                                byte cOldClass = (byte)CSGlobals.ParseStringToInt(strLine);
                                                strLine = sr.ReadLine();
                                                int nOldType = CSGlobals.ParseStringToInt(strLine);
                                                strLine = sr.ReadLine();
                                                int nOldID = CSGlobals.ParseStringToInt(strLine);

                                                CSChangedArtInfo info = new CSChangedArtInfo(cOldClass, nOldID, nOldType);
                                                string strHash = string.Format("{0}-{1}-{2}", cClass, nType, nID);

                                                // Add throws on a duplicate key, and the outer
                                                // handler turns that into Failed with the exception
                                                // message.
                                                dictModifiedArt.Add(strHash, info);
                                            }

                                            // The second section holds pairs of "1" and an element
                                            // UniqueId, read until a non-"1" line or end of file.
                                            bool bModifiedElem = false;
                                            while (!sr.EndOfStream)
                                            {
                                                strLine = sr.ReadLine();

                                                if (strLine != "1")
                                                    break;

                                                string strElemId = sr.ReadLine();
                                                if (!string.IsNullOrEmpty(strElemId))
                                                {
                                                    CSCache.CSElemCache pElemCache = cachedDoc.GetCachedElem(strElemId);
                                                    // UniqueIds with no cached element are ignored.
                                                    if (pElemCache != null)
                                                    {
                                                        // Pass 0 patches the element's own articles and
                                                        // targets its UniqueId. Pass 1 patches the type's
                                                        // articles and targets the type UniqueId.
                                                        for (int nParam = 0; nParam < 2; nParam++)
                                                        {
                                                            bool bSet = false;
                                                            string strUniqueId = (nParam == 0) ? pElemCache._UniqueId : pElemCache._UniqueIdTipo;

                                                            foreach (var info in (nParam == 0) ? pElemCache._InfosE._ArtList : pElemCache._InfosT._ArtList)
                                                            {
                                                                // The key is built as TipoDb-IdArticolo-IdTipologia.
                                                                // With the example above, an article 2/10/5 matches
                                                                // "2-10-5" and becomes TipoDb 3, IdArticolo 20,
                                                                // IdTipologia 7.
                                                                string strHash = string.Format("{0}-{1}-{2}", info.nTipoDb, info.nIdArticolo, info.nIdTipologia);

                                                                CSChangedArtInfo changedInfo;
                                                                if (dictModifiedArt.TryGetValue(strHash, out changedInfo))
                                                                {
                                                                    // Assigning to fields of the foreach variable
                                                                    // compiles only for a class, so these changes alter
                                                                    // the article objects held in the cache itself.
                                                                    info.nTipoDb = changedInfo._nNewTipoDb;
                                                                    info.nIdArticolo = changedInfo._nNewIdArticolo;
                                                                    info.nIdTipologia = changedInfo._nNewIdTipologia;
                                                                    bSet = true;
                                                                }
                                                            }
                                                            // A parameter is written only when at least one
                                                            // article changed and a target UniqueId exists, so
                                                            // an element without a type skips pass 1.
                                                            if (bSet && !string.IsNullOrEmpty(strUniqueId))
                                                            {
                                                                Autodesk.Revit.DB.Element pElem = CSGlobals.ActiveDocument.get_Element(strUniqueId);
                                                                // The whole info object is re-serialized through
                                                                // ToString, not just the changed articles.
                                                                string strData = (nParam == 0) ? pElemCache._InfosE.ToString() : pElemCache._InfosT.ToString();
                                                                Autodesk.Revit.DB.Parameter pParam;
                                                                // The boolean selects the element-level or
                                                                // type-level parameter. When no parameter is found,
                                                                // nothing is written and the element does not count
                                                                // as modified.
                                                                if (CSGlobals.GetMosaicoParameters(pElem, out pParam, (nParam == 0)))
                                                                {
                                                                    pParam.Set(strData);
                                                                    bModifiedElem = true;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // ricarico la cache se ho modificato elementi
                                            if (bModifiedElem)
                                            {
                                                CSGlobals.RL._Cache.RemoveCacheDoc(CSGlobals.ActiveDocument);
                                                // The cache is dropped and rebuilt from the
                                                // document, so it reflects the parameters just
                                                // written.
                                                cachedDoc = CSGlobals.RL._Cache.GetOrCreateCachedDoc(CSGlobals.ActiveDocument);
                                            }

                                            sr.Close();
                                        }

                                        dlg.Close();
                                        // A completed read-back reports success.
                                        ActionResult = Result.Succeeded;
                                        break;
                                    case 3: // protezione del server non riconosciuta
                                        // Code 3 fails the command with a message requiring an
                                        // enabling serial number and hardware protection.
                                        message = "Questa operazione richiede seriale d'abilitazione e protezione hardware";
                                        ActionResult = Result.Failed;
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including one rethrown from the server call, becomes the
                // command's message and a Failed result.
                message = e.Message;
                ActionResult = Result.Failed;
            }

            // Nothing in Execute sets Cancelled, so regeneration runs after failures too. It is
            // skipped only when there is no active document.
            if (ActionResult != Result.Cancelled && CSGlobals.ActiveDocument != null)
            {
                //faccio la rigenerazione
                CSGlobals.ActiveDocument.Regenerate();
                // Elements are joined automatically after the document has been regenerated.
                CSGlobals.ActiveDocument.AutoJoinElements();
            }

            return ActionResult;
        }

        #region IExternalCommandAvailability Members

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // The command is reported as available in every context, whatever the application
            // state or selected categories.
            return true;
        }

        #endregion

        /// <summary>
        /// Holds the replacement values for one remapped article key read from the server's
        /// rewritten file.
        /// </summary>
        class CSChangedArtInfo
        {
            public byte _nNewTipoDb;
            public int _nNewIdArticolo;
            public int _nNewIdTipologia;

            /// <summary>
            /// The parameters arrive as (tipoDb, tipologia, articolo), an order different from the
            /// field declarations, and the caller passes its values to match.
            /// </summary>
            public CSChangedArtInfo(byte nTipoDb, int nIdTipologia, int nIdArticolo)
            {
                _nNewTipoDb = nTipoDb;
                _nNewIdTipologia = nIdTipologia;
                _nNewIdArticolo = nIdArticolo;
            }
        }
    }
}
