/*
 * Collects the safety data of a Revit document's cached elements into a temporary text file,
 * passes that file to a server call and turns the call's return code into the command result.
 * Execute stores the Revit handles in CSGlobals, loads the document's levels and phases, then
 * walks the cached elements marked HasSicurezza. Before the first element it can resolve, it
 * writes the level and phase lists once, then one record per element. Every list in the file is a
 * run of records, each opened by "1", and the list is closed by "0". CSMosElmCatInfos adds each
 * element's category chain.
 */
using System;
using System.Diagnostics;                               //Debug
using System.IO;                                        //StreamWriter, StreamReader
using System.Text;
using System.Collections.Generic;

using Autodesk.Revit.Attributes;                        //REGENERATION, TRANSACTION
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;								//Progress bar
using Autodesk.Revit.ApplicationServices;				//Progress bar

// per h100
using System.Windows.Forms;
// per h100

namespace ReviLink2k11n
{
	//---------------------------------------------
	//tabulazione: 4 spazi per livello di nidificazione
	//---------------------------------------------	
	[Regeneration(RegenerationOption.Manual)]
	[Transaction(TransactionMode.Automatic)]
	class CSCmdGeneraSic : IExternalCommand, IExternalCommandAvailability
	{
		/// <summary>
		/// Static, so the temp file is created once per process and every run overwrites it,
		/// because the writer opens it with append set to false.
		/// </summary>
		internal static string _strFileName = Path.GetTempFileName();
		
		//---------------------------------------------
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			// Stays Failed unless the document is cached and has at least one cached element.
			Result eRet = Result.Failed;
			try
			{
				CSGlobals.UIRevitApp = commandData.Application;
				CSGlobals.RevitApp = CSGlobals.UIRevitApp.Application;
				CSGlobals.UIRevitDoc = commandData.Application.ActiveUIDocument;
				CSGlobals.RevitSel = CSGlobals.UIRevitDoc.Selection;

				if (CSGlobals.ActiveDocument != null)
				{
					CSCache.CSDocCache cachedDoc = CSGlobals.RL._Cache.GetOrCreateCachedDoc(CSGlobals.ActiveDocument);
					if (cachedDoc != null)
					{
						if (cachedDoc.Elementi.Count > 0)
						{
							CSMosDocLivInfos aMosLivInfos = new CSMosDocLivInfos();
							aMosLivInfos.LoadListaLivelli(CSGlobals.ActiveDocument);
							
							CSMosDocFaseInfos aMosFaseInfos = new CSMosDocFaseInfos();
							aMosFaseInfos.LoadListaFasi(CSGlobals.ActiveDocument);
							
							new UnicodeEncodingWithoutPreamble();

							// Set before writing, so if no protected element is resolved the
							// server is never called and the command still succeeds.
							eRet = Result.Succeeded;
							using (StreamWriter sw = new StreamWriter(_strFileName, false, Encoding.Default))
							{
								// Turns false when the first protected element is resolved and
								// levels and phases are written. Its false value later decides
								// whether the server is called.
								bool bLivMosStampati = true;
								foreach (KeyValuePair<string, CSCache.CSElemCache> CppElem in cachedDoc.Elementi)
								{
									if (CppElem.Value != null && CppElem.Value.HasSicurezza == true)
									{
										// A failure inside one element only asserts and moves on;
										// the lines already written for that element are cut from
										// the file, so no record is left short.
										long lInizioRecord = -1;
										try
										{
											Element Elm = CSGlobals.ActiveDocument.get_Element(CppElem.Value._UniqueId);
											if (Elm != null)
											{
												if (true == bLivMosStampati)
												{
													bLivMosStampati = false;
													aMosLivInfos.SerializeTo(sw);
													aMosFaseInfos.SerializeTo(sw);
												}
												
												// The flush empties the writer's buffer, so the
												// stream position is the true byte offset where this
												// record starts. The catch below needs that offset
												// to cut the file back.
												sw.Flush();
												lInizioRecord = sw.BaseStream.Position;
												// Element record layout: marker, unique id, name,
												// family name, category list, level, created phase,
												// demolished phase, element safety, type id, type
												// name, type safety.
												sw.WriteLine("1");

												sw.WriteLine(Elm.UniqueId);

												string strNome = Elm.Name;
												// An empty name or the placeholder "???" is
												// replaced, so the name line is never blank.
												if ((strNome.Length <= 0) || (0 == strNome.CompareTo("???")))
													strNome = "Elemento senza nome";
												sw.WriteLine(strNome);													//Nome
												
												sw.WriteLine(CppElem.Value._strNomeFamiglia ?? "");						//Nome Famiglia

												CSMosElmCatInfos aMosElmCatInfos = new CSMosElmCatInfos();
												aMosElmCatInfos.LoadElmListaCategorie(Elm);
												aMosElmCatInfos.SerializeTo(sw);										//Lista Categorie
												
												// Uses the element's own level when it has one.
												// Otherwise, for a TEIFI family instance whose host
												// is a TEL element, the host's unique id is written
												// in the level slot. Any other case writes an empty
												// line, so the record keeps its fixed line count.
												if (Elm.Level != null && !String.IsNullOrEmpty(Elm.Level.UniqueId))	//Level
													sw.WriteLine(Elm.Level.UniqueId);
												else
												{
													bool bAncoraNonSalvato = false;
													if (CppElem.Value._ElemTipo == CSGlobals.TipoElemento.TEIFI)
													{
														FamilyInstance familyInst = Elm as FamilyInstance;
														if (familyInst.Host != null && CSGlobals.GetTipoElemento(familyInst.Host) == CSGlobals.TipoElemento.TEL)
														{
															sw.WriteLine(familyInst.Host.UniqueId);
															bAncoraNonSalvato = true;
														}
													}

													if (false == bAncoraNonSalvato)
														sw.WriteLine("");	//Livello non disponibile
												}

												// Empty lines stand in for missing phases, again
												// keeping every field in its place.
												if (Elm.PhaseCreated != null && !String.IsNullOrEmpty(Elm.PhaseCreated.UniqueId))		//Fase
													sw.WriteLine(Elm.PhaseCreated.UniqueId);
												else
													sw.WriteLine("");	//Fase non disponibile
												
												if (Elm.PhaseDemolished != null && !String.IsNullOrEmpty(Elm.PhaseDemolished.UniqueId))		//Fase Demolito
													sw.WriteLine(Elm.PhaseDemolished.UniqueId);
												else
													sw.WriteLine("");	//FaseDemo non disponibile
													

												string strSicLongE = CppElem.Value._InfosE.SicsToString();
												sw.WriteLine(strSicLongE);												//SicurezzaElm


												// The type id line is written even when empty. The
												// type name below is looked up only for a non-empty
												// id, and "???" becomes an empty string.
												sw.WriteLine(CppElem.Value._UniqueIdTipo);								//TipoElementoId

												string strNomeT = "";
												if (String.IsNullOrEmpty(CppElem.Value._UniqueIdTipo) == false)
												{
													Element EType = CSGlobals.ActiveDocument.get_Element(CppElem.Value._UniqueIdTipo);
													if (EType != null)
													{
														strNomeT = EType.Name;
														if ((strNomeT.Length <= 0) || (0 == strNomeT.CompareTo("???")))
															strNomeT = "";
													}
												}
												sw.WriteLine(strNomeT);													//TipoElementoNome

												// Type safety data is written only when the
												// element inherits safety (_bEreditaSic); otherwise
												// the line is empty but still present.
												strSicLongE = CppElem.Value._InfosE._bEreditaSic ? CppElem.Value._InfosT.SicsToString() : "";
												sw.WriteLine(strSicLongE);												//SicurezzaTipoElm
											}
										}
										catch (Exception ex)
										{
											// Trace.Assert reports the exception message. The loop
											// then carries on with the next element.
											System.Diagnostics.Trace.Assert(false, ex.Message);
											if (lInizioRecord >= 0)
											{
												sw.Flush();
												// SetLength drops everything written since the
												// record's "1" marker. Because the position lay past
												// the new end, it moves back to that offset, and the
												// next record is written there.
												sw.BaseStream.SetLength(lInizioRecord);
											}
										}
									}
								}
								//chiusura stringa...
								sw.WriteLine("0");
								// The "0" just written closes the element list. Close flushes the
								// file before the server reads it.
								sw.Close();
								
								if (false == bLivMosStampati)
								{	//se ho trovato elementi protetti e sono stati salvati livelli/fasi (è quasi certo che almeno uno protetto c'è) 
									//spedisci al server il file e aspetta la risposta
									uint runSic = 0;
									try
									{
										// The server reads the finished file by its path and
										// reports its outcome through runSic.
										CSGlobals.RL._ReviServer.GeneraSic(_strFileName, ref runSic);
									}
									catch (Exception ex)
									{
										System.Diagnostics.Trace.Assert(false, ex.Message);
										// The rethrow reaches the outer catch, which puts the
										// exception message in the message returned to Revit.
										throw;
									}
									// 0 leaves eRet as Succeeded and 1 sets it explicitly. 2 and 3
									// fail with the licensing message. Any other value fails with
									// no message.
									switch ((uint)runSic)
									{
										case 0:
											break;
										case 1:
											eRet = Result.Succeeded;
											break;
										case 2:
										case 3:
											message = "Questa operazione richiede seriale d'abilitazione e protezione hardware";
											eRet = Result.Failed;
											break;
										default:	//diversi da 0, 1, 2 e 3
											eRet = Result.Failed;
											break;
									}
								}
							}
						}
					}
				}
			}
			catch (Exception Ex)
			{
				message = Ex.Message;
				eRet = Result.Failed;
			}
			// Every non-successful outcome regenerates the document and auto-joins elements,
			// including an empty cache or a thrown exception.
			if (Result.Succeeded != eRet && CSGlobals.ActiveDocument != null)
			{	//ma mi sembra sprecato....
				CSGlobals.ActiveDocument.Regenerate();
				CSGlobals.ActiveDocument.AutoJoinElements();
			}
			return eRet;
		}

		//---------------------------------------------
		public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
		{
			// No condition is checked: the command is enabled in every context.
			return true;
		}
	}

	#region Posizioni Elmenti e Infos Librerie
	//---------------------------------------------
	public class CSMosElmCatInfos
	{
		/// <summary>
		/// A null category gives InvalidElementId and an empty name. Such entries are neither
		/// listed nor serialized.
		/// </summary>
		public class CMosElmCatInfo
		{
			public ElementId _Id;
			public string _strNome;

			public CMosElmCatInfo(Category Cat)
			{
				_Id = ElementId.InvalidElementId;
				_strNome = "";
				if (Cat != null)
				{
					_Id = Cat.Id;
					_strNome = Cat.Name;
				}
			}
		}
		public List<CMosElmCatInfo> _ListaElmCat = new List<CMosElmCatInfo>();
		
		//-------------------------------------------
		public bool LoadElmListaCategorie(Element Elm)
		{
			bool bRet = false;
			if (_ListaElmCat != null && Elm != null)
			{
				try
				{
					_ListaElmCat.Clear();
					Category Cat = Elm.Category;
					// Walks up through Parent, inserting each category at the front, so the list
					// ends up root first. For example, subcategory S under P gives [P, S].
					while (Cat != null)
					{
						CMosElmCatInfo Mos = new CMosElmCatInfo(Cat);
						if (Mos._Id != ElementId.InvalidElementId)
							_ListaElmCat.Insert(0, Mos);
						Cat = Cat.Parent;
					}
					bRet = true;
				}
				catch (Exception ex)
				{
				}
			}
			// False if the element is null or the walk threw; after a throw the list may hold only
			// part of the chain.
			return bRet;
		}
		//-------------------------------------------
		public bool SerializeTo(StreamWriter sw)
		{
			bool bRet = false;
			if (sw != null)
			{
				foreach (CMosElmCatInfo Mos in _ListaElmCat)
				{
					if (Mos._Id != ElementId.InvalidElementId)
					{
						sw.WriteLine("1");

						sw.WriteLine(Mos._Id.IntegerValue.ToString());	//ID

						sw.WriteLine(Mos._strNome);						//Nome
					}
				}
				// The terminator is written even for an empty list, so the reader always finds the
				// list's end.
				sw.WriteLine("0");
				bRet = true;
			}
			return bRet;
		}
	}		
	
	#endregion
	
	#region Infos
	//---------------------------------------------
	//LEVEL SIC
	//---------------------------------------------
	public class CSMosDocLivInfos
	{
		public class CSMosDocLivInfo
		{
			public string _UniqueId;
			public string _strNome;
			public double _dElevazione;
			public double _dElevazioneP;

			/// <summary>
			/// A non-Level element makes the cast yield null, and the exception leaves an empty
			/// unique id and name. LoadListaLivelli then drops it, because it filters on the name.
			/// </summary>
			public CSMosDocLivInfo(Element Elm)
			{
				_UniqueId = "";
				_strNome = "";
				_dElevazione = 0.0f;
				_dElevazioneP = 0.0f;
				try
				{
					Level Liv = Elm as Level;
					_UniqueId = Liv.UniqueId;
					_strNome = Liv.Name;
					_dElevazione = Liv.Elevation;
					_dElevazioneP = Liv.ProjectElevation;
				}
				catch (Exception ex)
				{
					_UniqueId = "";
				}
			}
		}
		public List<CSMosDocLivInfo> _ListaLivelli = new List<CSMosDocLivInfo>();

		//-------------------------------------------
		public bool LoadListaLivelli(Document doc)
		{
			bool bRet = false;
			if (_ListaLivelli != null && doc != null)
			{
				try
				{
					_ListaLivelli.Clear();
					
					FilteredElementCollector levels = new FilteredElementCollector(doc);
					// Collects every Level element of the document. Only levels with a non-empty
					// name are kept.
					IList<Element> levelElements = levels.OfClass(typeof(Level)).ToElements();
					foreach (Element Elm in levelElements)
					{
						if (Elm != null)
						{
							CSMosDocLivInfo MosLiv = new CSMosDocLivInfo(Elm);
							if (String.IsNullOrEmpty(MosLiv._strNome) == false)
							{
								_ListaLivelli.Add(MosLiv);
							}
						}
					}
					bRet = true;
				}
				catch (Exception ex)
				{
				}
			}
			return bRet;
		}
		//-------------------------------------------
		public bool SerializeTo(StreamWriter sw)
		{
			bool bRet = false;
			if (sw != null)
			{
				// Level record: "1", unique id, name, Elevation, ProjectElevation.
				foreach(CSMosDocLivInfo MosLiv in _ListaLivelli)
				{
					if (String.IsNullOrEmpty(MosLiv._UniqueId) == false)
					{
						sw.WriteLine("1");

						sw.WriteLine(MosLiv._UniqueId);

						sw.WriteLine(MosLiv._strNome);

						string strTmp = MosLiv._dElevazione.ToString();
						// ToString follows the current culture, so a comma decimal separator is
						// turned into a dot. For example, "3,5" becomes "3.5", and the file uses a
						// dot whatever the locale.
						strTmp = strTmp.Replace(",", ".");
						sw.WriteLine(strTmp);
						strTmp = MosLiv._dElevazioneP.ToString();
						strTmp = strTmp.Replace(",", ".");
						sw.WriteLine(strTmp);
					}
				}
				sw.WriteLine("0");
				bRet = true;
			}
			return bRet;
		}
	}
	
	//---------------------------------------------
	//PHASES SIC
	//---------------------------------------------
	public class CSMosDocFaseInfos
	{
		public class CSMosDocFaseInfo
		{
			public string _UniqueId;
			public string _strNome;

			/// <summary>
			/// Used by LoadListaFasi. A null phase gives empty id and name.
			/// </summary>
			public CSMosDocFaseInfo(Phase Fase)
			{
				if (Fase != null)
				{
					_UniqueId = Fase.UniqueId;
					_strNome = Fase.Name;
				}
				else
				{
					_UniqueId = "";
					_strNome = "";
				}
			}
			/// <summary>
			/// Takes any Element: a non-Phase one fails the cast and ends with empty id and name.
			/// </summary>
			public CSMosDocFaseInfo(Element Elm)
			{
				_UniqueId = "";
				_strNome = "";
				try
				{
					Phase Fase = Elm as Phase;
					_UniqueId = Fase.UniqueId;
					_strNome = Fase.Name;
				}
				catch (Exception ex)
				{
					_UniqueId = "";
				}
			}
		};
		public List<CSMosDocFaseInfo> _ListaFasi = new List<CSMosDocFaseInfo>();

		//-------------------------------------------
		public bool LoadListaFasi(Document doc)
		{
			bool bRet = false;
			if (_ListaFasi != null && doc != null)
			{
				try
				{
					_ListaFasi.Clear();
					
					// Phases are kept in the document's own order, and nameless ones are skipped.
					foreach (Phase Fase in doc.Phases)
					{
						if (Fase != null)
						{
							CSMosDocFaseInfo Mos = new CSMosDocFaseInfo(Fase);
							if (String.IsNullOrEmpty(Mos._strNome) == false)
							{
								_ListaFasi.Add(Mos);
							}
						}
					}
					bRet = true;
				}
				catch (Exception ex)
				{
				}
			}
			return bRet;
		}
		//-------------------------------------------
		public bool SerializeTo(StreamWriter sw)
		{
			bool bRet = false;
			if (sw != null)
			{
				foreach(CSMosDocFaseInfo Mos in _ListaFasi)
				{
					// Phase record: "1", unique id, name. Entries with an empty id are skipped,
					// and "0" closes the list.
					if (String.IsNullOrEmpty(Mos._UniqueId) == false)
					{
						sw.WriteLine("1");

						sw.WriteLine(Mos._UniqueId);

						sw.WriteLine(Mos._strNome);
					}
				}
				sw.WriteLine("0");
				bRet = true;
			}
			return bRet;
		}
	}


	#endregion
}
