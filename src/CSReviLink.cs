/*
 * Connects a Revit add-in to an external costing server and keeps a per-document cache of elements
 * in step with the model. At startup it creates the server object, publishes itself and the
 * controlled application through CSGlobals, subscribes to document, view and idling events, and
 * builds the "Mosaico" ribbon panel. Document events create, update, reset or drop cache entries.
 * ViewActivated records the active document. On each idle pass, elements flagged for recalculation
 * are written to a shared temp file and passed to the server, results are read back into the
 * cache, and the summed amount is shown in the panel's "Importo totale" text box. Shutdown
 * unsubscribes the same handlers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Resources;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows.Media.Imaging;
using System.Windows;

namespace ReviLink2k11n
{
    /// <summary>
    /// Implements the Revit OnStartup and OnShutdown events.
    /// It creates panel "Mosaico" to group together all tools
    /// </summary>
    [Transaction(TransactionMode.Automatic)]
	[Regeneration(RegenerationOption.Automatic)]
   
    public class CSReviLink : IExternalApplication
    {
		/// <summary>
		/// Builds the cache entry as soon as a document opens, so the change and idling handlers
		/// can find it later.
		/// </summary>
		public void OnDocumentOpenedRevilink(object sender, DocumentOpenedEventArgs args)
		{
			this._Cache.GetOrCreateCachedDoc(args.Document);
		}
		/// <summary>
		/// The closed handler reads only e.DocumentId, but the cache is removed by path, so the
		/// path is recorded here by id while the document is still reachable.
		/// </summary>
		public void OnDocumentClosingRevilink(object sender, DocumentClosingEventArgs args)
		{
			_ClosingDocs[args.DocumentId] = args.Document.PathName;
		}

		public void OnDocumentClosedRevilink(object sender, DocumentClosedEventArgs e)
		{
			string path;
			// An id with no recorded closing entry is ignored. The entry is deleted after use so
			// the map holds only documents that are still closing.
			if (_ClosingDocs.TryGetValue(e.DocumentId, out path))
			{
				this._Cache.RemoveCacheDoc(path);
				_ClosingDocs.Remove(e.DocumentId);
			}
		}
		/// <summary>
		/// Modified and deleted elements are checked first with IsElementATypeinCache. A hit sets
		/// bReset, stops the loops and later rebuilds the whole cached document. Otherwise modified
		/// and added elements are flagged for recalculation and deleted ones are dropped from the
		/// cache.
		/// </summary>
		public void OnDocumentChangedRevilink(object sender, DocumentChangedEventArgs e)
		{
			Document doc = e.GetDocument();
			CSCache.CSDocCache cDoc = this._Cache.GetOrCreateCachedDoc(doc);

			if (cDoc != null)
			{
				bool bReset = false;

				ICollection<ElementId> ids = e.GetModifiedElementIds();
				foreach (ElementId id in ids)
				{
					Element elem = doc.get_Element(id);
					// bReset is overwritten on each pass, but the break right after a true result
					// means it can only leave the loop as true once set.
					bReset = cDoc.IsElementATypeinCache(elem);
					if (bReset)
						break;


					cDoc.SetRicalcolateElem(doc, elem);
				}
				// Added elements are never checked as types; they are only flagged. Both later
				// blocks are skipped once a reset is pending, because the rebuild covers them.
				if (!bReset)
				{
					ids = e.GetAddedElementIds();
					foreach (ElementId id in ids)
					{
						Element elem = doc.get_Element(id);
						cDoc.SetRicalcolateElem(doc, elem);
					}
				}
				if (!bReset)
				{
					ids = e.GetDeletedElementIds();
					foreach (ElementId id in ids)
					{
						Element elem = doc.get_Element(id);
						bReset = cDoc.IsElementATypeinCache(elem);
						if (bReset)
							break;

						// Deleted elements are removed by ElementId rather than flagged, so their
						// amount no longer counts toward the drawing total.
						cDoc.RemoveCachedElem(id);
					}
				}
				// Removing and recreating the cached document replaces every cached element at
				// once. CSGlobals.RL is this instance, assigned in OnStartup.
				if (bReset)
				{
					CSGlobals.RL._Cache.RemoveCacheDoc(doc);
					CSGlobals.RL._Cache.GetOrCreateCachedDoc(doc);
				}
			}
		}
		
		/// <summary>
		/// Linear search on the item Name, returning null when nothing matches. Used to find the
		/// text box created in OnStartup by its TextBoxData name.
		/// </summary>
		public RibbonItem GetRibbonItemByName(RibbonPanel panelRibbon,System.String itemName)
		{
			foreach (RibbonItem ri in panelRibbon.GetItems())
			{
				if (itemName == ri.Name)
					return ri;
			}
			return null;
		}
		/// <summary>
		/// Runs the batch recalculation on every idle pass and refreshes the total shown on the
		/// ribbon.
		/// </summary>
		public void RevilinkIdlingEvent(object sender, IdlingEventArgs e)
		{
			// Work is done only when the sender is the Revit UI application, which raises Idling.
			if (sender is UIApplication)
			{

				try
				{
					//This works related to the current view;
					if ((CSGlobals.ActiveDocument != null))
					{
						// GetCachedDoc is used instead of GetOrCreateCachedDoc, so a document
						// without a cache entry is skipped and no entry is created from here.
						CSCache.CSDocCache cCache = this._Cache.GetCachedDoc(CSGlobals.ActiveDocument);
						if (cCache != null)
						{
							double dImportoTotaleDisegno = 0;
							// Without a server object or temp file name the exchange is skipped,
							// but the total is still summed from the amounts already cached.
							if ((CSGlobals.RL._ReviServer != null) && !string.IsNullOrEmpty(_strFileName))
							{
								UnicodeEncodingWithoutPreamble k = new UnicodeEncodingWithoutPreamble();

								// append is false, so each pass overwrites the file and holds only
								// this pass's records.
								using (StreamWriter sw = new StreamWriter(_strFileName, false, Encoding.Default))
								{
									bool bScriviFile = false;
									// Each flagged element with articles becomes a five-line
									// record: "1", type unique id, type articles (empty unless the
									// element inherits them), element unique id, element articles.
									// A single "0" line ends the file.
									foreach (KeyValuePair<String, CSCache.CSElemCache> kvp in cCache.Elementi)
									{
											if ((kvp.Value != null) && kvp.Value._bRicalcolateNeeded)
											{
												if (kvp.Value.HasArticoli)
												{
													sw.WriteLine("1");
													sw.WriteLine(kvp.Value._UniqueIdTipo);

													String sCategoryName = "";
													// When the element does not inherit articles, an
													// empty string is passed through formula processing
													// and written as the type articles line.
													if (kvp.Value._InfosE._bEreditaArt)
														sCategoryName = kvp.Value._InfosT.ArtsToString();

													// Formulas in the article strings are resolved
													// against the element's own parameters before
													// writing.
													CSGlobals.ProcessArtsFormule(ref sCategoryName, kvp.Value.ParametriMosaico);
													sw.WriteLine(sCategoryName);
													sw.WriteLine(kvp.Value._UniqueId);
													sCategoryName = kvp.Value._InfosE.ArtsToString();
													CSGlobals.ProcessArtsFormule(ref sCategoryName, kvp.Value.ParametriMosaico);
													sw.WriteLine(sCategoryName);
													bScriviFile = true;
												}
												else
												{
													// Flagged elements without articles are settled here
													// with a zero amount and never reach the server.
													kvp.Value._dImportoTotale = 0;
													kvp.Value._bRicalcolateNeeded = false;
												}
											}
									}
									sw.WriteLine("0");
									// The writer is closed before the server call so the data is
									// flushed and the file is free for the server to read and
									// rewrite.
									sw.Close();

									// The server is called only when at least one record was
									// written.
									if (bScriviFile )
									{
										uint uiError = 0;
										try
										{
											CSGlobals.RL._ReviServer.RicalcolaElementi(_strFileName, ref uiError);
										}
										catch (System.Exception ex)
										{
											// A server exception is reported through Trace.Assert.
											// uiError then stays 0 and no results are read.
											System.Diagnostics.Trace.Assert(false,ex.Message);

										}
										// Only code 1 means results are in the file. With 0, 2 or
										// 3 the flags stay set, so the same elements are written
										// again on the next idle pass.
										switch (uiError) //if no ReviServer error or is in demo
										{
											case 0: break;
											case 2 : break;
											case 3: break; //if ReviServer is in demo
											case 1: // read back results
												StreamReader sr = new StreamReader(_strFileName, Encoding.Default);
												try
												{
													// The server's output is read in the same five-line
													// layout: lines starting with "1" open a record, the
													// fourth line is the element unique id and the fifth
													// is its amount. Other lines, including the closing
													// "0", are skipped.
													while (!sr.EndOfStream)
													{
														String test1 = sr.ReadLine();
														if (test1 == "1")
														{
															test1 = sr.ReadLine(); //codice tipo
															test1 = sr.ReadLine();
															double test = CSGlobals.ParseStringToDouble(test1);
															test1 = sr.ReadLine(); //codice elemento
															String sUniqueIdE = test1;
															test1 = sr.ReadLine();	//importo
															double dImportoTot = CSGlobals.ParseStringToDouble(test1);
															if (!String.IsNullOrEmpty(sUniqueIdE))
															{
																// Ids not found in the cache are ignored. A match
																// gets its amount, its flag cleared, and is stored
																// back under the same key.
																CSCache.CSElemCache canElem = cCache.GetCachedElem(sUniqueIdE);
																if (canElem != null)
																{
																	canElem._dImportoTotale = dImportoTot;
																	canElem._bRicalcolateNeeded = false;
																	cCache.Elementi[sUniqueIdE] = canElem;
																}
																	
															}
														}
													}
												}
												finally
												{
													sr.Close();
												}
												break;

										}
									}
								}
							}
							// Every cached element counts, not just those recalculated in this
							// pass. For example, amounts 120.5, 0 and 79.5 sum to 200, shown with
							// the current culture's currency format.
							foreach (KeyValuePair<String, CSCache.CSElemCache> kvp in cCache.Elementi)
							{
								if (kvp.Value != null)
								{
									dImportoTotaleDisegno += kvp.Value._dImportoTotale;
								}
							}

							//update Value Importo totale
							RibbonPanel panelRibbon = CSGlobals.UIControlledApp.GetRibbonPanels()[0];
							// The text box is found by the name given to its TextBoxData in
							// OnStartup. If that name changes in only one place, the total
							// silently stops updating.
							if (panelRibbon != null)
							{
								TextBox iTextBoxTot = GetRibbonItemByName(panelRibbon, "Importo totale") as TextBox;
								if (iTextBoxTot != null)
									iTextBoxTot.Value = String.Format("{0:c}", dImportoTotaleDisegno);
							}
						}
					}
				}
				catch (System.Exception ex)
				{
					// Any failure in the pass is reported through Trace.Assert and swallowed, so
					// later idle events keep running.
					System.Diagnostics.Trace.Assert(false, ex.Message); 
				}
			}
		}
	
		/// <summary>
		/// Enter in the total box discards and recreates the active document's cache entry.
		/// </summary>
		private void ctrlImporto_EnterPressed(object sender, TextBoxEnterPressedEventArgs e)
		{
			CSGlobals.RL._Cache.RemoveCacheDoc(CSGlobals.ActiveDocument);
			CSGlobals.RL._Cache.GetOrCreateCachedDoc(CSGlobals.ActiveDocument);
		}

		/// <summary>
		/// Keeps CSGlobals.ActiveDocument pointing at the document whose view is active, for the
		/// idling handler.
		/// </summary>
		private void OnViewActivatedRevilink(object sender, ViewActivatedEventArgs e)
		{
			CSGlobals.ActiveDocument = e.Document;
		}
        /// <summary>
        /// The new delegates compare equal to the ones added in OnStartup (same method and
        /// instance), so they detach them. Any exception is ignored so shutdown always reports
        /// success.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            // remove the event handlers
			try
			{
				application.ControlledApplication.DocumentOpened -= new EventHandler<DocumentOpenedEventArgs>(OnDocumentOpenedRevilink);
				application.ControlledApplication.DocumentClosing -= new EventHandler<DocumentClosingEventArgs>(OnDocumentClosingRevilink);
				application.ControlledApplication.DocumentClosed -= new EventHandler<DocumentClosedEventArgs>(OnDocumentClosedRevilink);
				application.ControlledApplication.DocumentChanged -= new EventHandler<DocumentChangedEventArgs>(OnDocumentChangedRevilink);

				application.Idling -= new EventHandler<IdlingEventArgs>(RevilinkIdlingEvent);
				application.ViewActivated -= new EventHandler<ViewActivatedEventArgs>(OnViewActivatedRevilink);
			}
			catch
			{
			}

            return Result.Succeeded;
        }

		/// <summary>
		/// Per-document cache shared by every event handler and by CSGlobals.RL.
		/// </summary>
		internal CSCache _Cache = new CSCache();
		/// <summary>
		/// Document path keyed by DocumentId, filled between DocumentClosing and DocumentClosed.
		/// </summary>
		private Dictionary<int, string> _ClosingDocs = new Dictionary<int, string>();
 		/// <summary>
 		/// This assembly's location is given to every PushButtonData as the command assembly and is
 		/// also used to find the image folder.
 		/// </summary>
 		static string ExecutingAssemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
		internal string ImagesDir = Path.Combine(Path.GetDirectoryName(ExecutingAssemblyPath), "Img");

		internal ReviServerN.ApplicationClass _ReviServer;

		/// <summary>
		/// Path.GetTempFileName creates one empty temp file when the type initializes. It is reused
		/// for every idle exchange with the server.
		/// </summary>
		internal static String _strFileName = Path.GetTempFileName();
    

		public Result OnStartup(UIControlledApplication application)
        {
            try
            {
				// A marquee progress dialog is shown only while the server object is being
				// constructed, then closed.
				using (ProgressDlg _pDlg = new ProgressDlg())
				{
					_pDlg.lblStatus.Text = "Avvio Mosaico Server...";
					_pDlg.progCtrl.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
				
					_pDlg.Show();
					// If this throws, the catch below returns Failed before any globals are set or
					// handlers are subscribed.
					_ReviServer = new ReviServerN.ApplicationClass();
					_pDlg.Close();	
				}

				

				// The globals are assigned before subscribing, because the handlers read
				// CSGlobals.RL and CSGlobals.UIControlledApp.
				CSGlobals.RL = this;
				CSGlobals.UIControlledApp = application;

				application.ControlledApplication.DocumentOpened += new EventHandler<DocumentOpenedEventArgs>(OnDocumentOpenedRevilink);
				application.ControlledApplication.DocumentClosing += new EventHandler<DocumentClosingEventArgs>(OnDocumentClosingRevilink);
				application.ControlledApplication.DocumentClosed += new EventHandler<DocumentClosedEventArgs>(OnDocumentClosedRevilink);
				application.ControlledApplication.DocumentChanged += new EventHandler<DocumentChangedEventArgs>(OnDocumentChangedRevilink);
				application.Idling += new EventHandler<IdlingEventArgs>(RevilinkIdlingEvent);
				application.ViewActivated += new EventHandler<ViewActivatedEventArgs>(OnViewActivatedRevilink);


                //SHARED COMPONENTS  ////////////////
                //////////   PANEL 1  ////////////////
                RibbonPanel panel;
                panel = application.CreateRibbonPanel("Mosaico");

                // Each command button pairs the assembly path with the full name of its command
                // class. AvailabilityClassName names the class Revit asks whether the button is
                // enabled.
                PushButton iAssegnadata = panel.AddItem(new PushButtonData("BtnAssegna", "Assegna dati", ExecutingAssemblyPath, typeof(CSCmdAssocia).FullName)) as PushButton;
				iAssegnadata.AvailabilityClassName = typeof(CSCmdAssocia).FullName;
                iAssegnadata.ToolTip = "Assegna dati di Mosaico alle entità selezionate";

                iAssegnadata.LongDescription = "Consente di assegnare agli elementi selezionati del disegno Articoli, Capitolati, Sicurezza e Manutenzione di Mosaico";

				iAssegnadata.ToolTipImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Assegna_L.png")));
				iAssegnadata.LargeImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Assegna_L.png")));
				iAssegnadata.Image = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Assegna_S.png")));

                // The pulldown groups the four archive-generation commands added below it.
                PulldownButton iGenera = panel.AddItem(new PulldownButtonData("BtnGenera", "Genera archivio")) as PulldownButton;
                iGenera.ToolTip = "Genera un archivio di Mosaico";

                iGenera.ToolTipImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Genera_L.png")));

                
                
                iGenera.LongDescription = "Consente di generare un archivio di Mosaico partendo dal disegno corrente: dal disegno è possibile ottenere computi metrici, contabilità dei lavori, capitolati speciali d'appalto, PSC, POS, piani di manutenzione.";
				
				iGenera.LargeImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Genera_L.png")));
				iGenera.Image = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Genera_S.png")));

				PushButton iGeneraCmpCnt = iGenera.AddPushButton(new PushButtonData("BtnGeneraCmpCnt", "Genera Computo/Contabilità", ExecutingAssemblyPath, typeof(CSCmdGeneraCmpCnt).FullName));
				// Availability for this button comes from CSCmdGenera rather than from its own
				// command class, as it also does for the safety button.
				iGeneraCmpCnt.AvailabilityClassName = typeof(CSCmdGenera).FullName;
                iGeneraCmpCnt.ToolTip = "Genera un computo o una contabilità di Mosaico";
                iGeneraCmpCnt.LongDescription = "Consente di generare un Computo Metrico o una Contabilità di cantiere di Mosaico partendo dal disegno corrente";

				iGeneraCmpCnt.ToolTipImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Genera_L1.png")));
				iGeneraCmpCnt.LargeImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Genera_L1.png")));
				iGeneraCmpCnt.Image = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Genera_S1.png")));


				PushButton iGeneraCap = iGenera.AddPushButton(new PushButtonData("BtnGeneraCap", "Genera Capitolato", ExecutingAssemblyPath, typeof(CSCmdGeneraCap).FullName));
				iGeneraCap.AvailabilityClassName = typeof(CSCmdGeneraCap).FullName;
                iGeneraCap.ToolTip = "Genera un capitolato di Mosaico";
                iGeneraCap.LongDescription = "Consente di generare un Capitolato speciale d'appalto di Mosaico partendo dal disegno corrente";

				iGeneraCap.ToolTipImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Genera_L2.png")));
				iGeneraCap.LargeImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Genera_L2.png")));
				iGeneraCap.Image = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Genera_S2.png")));


				PushButton iGeneraSic = iGenera.AddPushButton(new PushButtonData("BtnGeneraSic", "Genera Sicurezza", ExecutingAssemblyPath, typeof(CSCmdGeneraSic).FullName));
				iGeneraSic.AvailabilityClassName = typeof(CSCmdGenera).FullName;
                iGeneraSic.ToolTip = "Genera un PSC/POS di Mosaico";
                iGeneraSic.LongDescription = "Consente di generare un Piano si Sicurezza o Coordinamento o Piano Operativo di Sicurezza di Mosaico partendo dal disegno corrente";

				iGeneraSic.ToolTipImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Genera_L3.png")));
				iGeneraSic.LargeImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Genera_L3.png")));
				iGeneraSic.Image = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Genera_S3.png")));

				PushButton iGeneraMan = iGenera.AddPushButton(new PushButtonData("BtnGeneraMan", "Genera Manutenzione", ExecutingAssemblyPath, typeof(CSCmdGeneraMan).FullName));
				iGeneraMan.AvailabilityClassName = typeof(CSCmdGeneraMan).FullName;
                iGeneraMan.ToolTip = "Genera un piano di manutenzione di Mosaico";
				iGeneraMan.LongDescription = "Consente di generare un Pianod i Manutenzione di Mosaico partendo dal disegno corrente";

				iGeneraMan.ToolTipImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Genera_L4.png")));
				iGeneraMan.LargeImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Genera_L4.png")));
				iGeneraMan.Image = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Genera_S4.png")));


				PushButton iCopiaToCB = panel.AddItem(new PushButtonData("BtnCopia", "Copia Proprietà Selezione", ExecutingAssemblyPath, typeof(CSCmdCopia).FullName)) as PushButton;
				iCopiaToCB.AvailabilityClassName = typeof(CSCmdCopia).FullName;
                iCopiaToCB.ToolTip = "Copia nella clipboard il valore di una proprietà delle selezione corrente";
                iCopiaToCB.LongDescription = "Consente di visualizzare e copiare nella clipboard le proprietà degli elementi selezionati";

				iCopiaToCB.ToolTipImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Copia_L.png")));
				iCopiaToCB.LargeImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Copia_L.png")));
				iCopiaToCB.Image = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Copia_S.png")));


                panel.AddSeparator();

				// These three are built only as data because AddStackedItems creates the buttons
				// itself when stacking them.
				PushButtonData iRicalcola = new PushButtonData("BtnRicalcola", "Ricalcolo Costi", ExecutingAssemblyPath, typeof(CSCmdRicalcolo).FullName);
				iRicalcola.AvailabilityClassName = typeof(CSCmdRicalcolo).FullName;
                iRicalcola.ToolTip = "Ricalcola i costi del documento";
                iRicalcola.ToolTipImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Ricalcola_L.png")));
				iRicalcola.LargeImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Ricalcola_L.png")));
				iRicalcola.Image = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Ricalcola_S.png")));
                

				PushButtonData iReport = new PushButtonData("BtnRiepilogo", "Riepilogo", ExecutingAssemblyPath, typeof(CSCmdElemsReport).FullName);
				iReport.AvailabilityClassName = typeof(CSCmdElemsReport).FullName;
                iReport.ToolTip = "Mostra il riepilogo degli elementi del disegno associati a Mosaico";
                iReport.LongDescription = "Consente di visualizzare un riepilogo delle entità del disegno e dei relativi dati di Mosaico assegnati";
                
                iReport.ToolTipImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Riep_L.png")));
				iReport.LargeImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Riep_L.png")));
				iReport.Image = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Riep_S.png")));
				
				PushButtonData iConf = new PushButtonData("BtnConfigurazione", "Configurazione", ExecutingAssemblyPath, typeof(CSCmdOpzioni).FullName);
				iConf.AvailabilityClassName = typeof(CSCmdOpzioni).FullName;
                iConf.ToolTip = "Opzioni di configurazione";
                iConf.LongDescription = "Consente di modificare le opzioni di Revilink";

                iConf.ToolTipImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Opzioni_L.png")));
				iConf.LargeImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Opzioni_L.png")));
				iConf.Image = new BitmapImage(new Uri(Path.Combine(ImagesDir, "Opzioni_S.png")));


				panel.AddStackedItems(iRicalcola, iReport, iConf);

				panel.AddSeparator();

				// Built as data for the two-item stack created below with the import button.
				PushButtonData iExportQS = new PushButtonData("BtnExportQS", "Esporta QuickSet", ExecutingAssemblyPath, typeof(CSCmdExportQS).FullName);
				iExportQS.AvailabilityClassName = typeof(CSCmdExportQS).FullName;
				iExportQS.ToolTip = "Esporta i dati di Mosaico in un file QuickSet";
				iExportQS.LongDescription = "Consente di esportare le associazioni di Mosaico correnti in un file QuickSet";

				iExportQS.ToolTipImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "ExQS_L.png")));
				iExportQS.LargeImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "ExQS_L.png")));
				iExportQS.Image = new BitmapImage(new Uri(Path.Combine(ImagesDir, "ExQS_S.png")));


				PushButtonData iImportQS = new PushButtonData("BtnImportQS", "Importa QuickSet", ExecutingAssemblyPath, typeof(CSCmdImportQS).FullName);
				iImportQS.AvailabilityClassName = typeof(CSCmdImportQS).FullName;
				iImportQS.ToolTip = "Importa i dati di Mosaico da un file QuickSet";
				iImportQS.LongDescription = "Consente di importare le associazioni di Mosaico correnti da un file QuickSet";

				iImportQS.ToolTipImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "ImQS_L.png")));
				iImportQS.LargeImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "ImQS_L.png")));
				iImportQS.Image = new BitmapImage(new Uri(Path.Combine(ImagesDir, "ImQS_S.png")));


				panel.AddStackedItems(iImportQS, iExportQS);

				panel.AddSeparator();

				// The TextBoxData name is the key GetRibbonItemByName uses from the idling
				// handler. With ShowImageAsButton set, the image acts as a button that raises
				// EnterPressed.
				TextBox newImporto = panel.AddItem(new TextBoxData("Importo totale")) as TextBox;
				newImporto.PromptText = "Importo totale:";
				newImporto.ShowImageAsButton = true;
				newImporto.Image = new BitmapImage(new Uri(Path.Combine(ImagesDir, "ForceRic_S.png")));
				newImporto.ToolTip = "Importo totale elementi disegno";

				newImporto.ToolTipImage = new BitmapImage(new Uri(Path.Combine(ImagesDir, "ForceRic_S.png")));
				newImporto.Enabled = true;

				// Enter in the box triggers the cache reset in ctrlImporto_EnterPressed.
				newImporto.EnterPressed += new EventHandler<TextBoxEnterPressedEventArgs>(ctrlImporto_EnterPressed);
            }


			catch (System.Exception exx)
			{
				// Any startup failure shows the message and returns Failed. Handlers subscribed
				// before the failure point stay attached.
				System.Windows.Forms.MessageBox.Show("Errore durante l'avvio di Revilink:\r\n" + exx.Message);
				return Autodesk.Revit.UI.Result.Failed;

			}
            return Result.Succeeded;
        }

	}
}
