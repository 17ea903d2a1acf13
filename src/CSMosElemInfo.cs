/*
 * Converts an element's four lists of Art, Cap, Sic and Man entries, each with its own inherit
 * flag, to and from one text string. When writing, each list that has entries or does not inherit
 * becomes a section "[version!letter!flag!" followed by its entries; each entry starts with '§'
 * and holds '|'-separated fields. LoadFromString splits the text on '[' and then on '!', reads the
 * version, letter and flag, and hands the rest of the section to the matching Load*FromString
 * method. That method splits on '§' and '|' and appends only complete, valid entries. The lists
 * and flags are public fields used in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;



namespace ReviLink2k11n
{
	public class CSMosElemInfo
	{
		/// <summary>
		/// Written as every section's version; on load, sections with a greater version are
		/// ignored.
		/// </summary>
		private static int nVersion1 = 1;
		private static int nVersionLast = nVersion1;
		
		/// <summary>
		/// One-letter tags that name a section's kind in its second '!' field; LoadFromString maps
		/// A, C, S and M to part types 0 to 3.
		/// </summary>
		private static string sPreamboleArt = "A";
		private static string sPreamboleSic = "S";
		private static string sPreamboleCap = "C";
		private static string sPreamboleMan = "M";
		
		/// <summary>
		/// One Art entry of nine fields: three numbers followed by six formula or format strings,
		/// any of which may be empty.
		/// </summary>
		public class CSMosArtInfo
		{
			public byte nTipoDb;							// 0 PRINCIPALE; 1 CLIENTE
			public int nIdArticolo;
			public int nIdTipologia;
			public string strFrmPU;
			public string strFrmLun;
			public string strFrmLar;
			public string strFrmAlt;
			public string strFrmQta;
			public string strFmtQta;

			public CSMosArtInfo(byte nTDb, int nIdA, int nIdTip,
				string strPU, string strLun, string strLar, string strAlt, string strQta, string strFQta)
			{
				nTipoDb = nTDb;
				nIdArticolo = nIdA;
				nIdTipologia = nIdTip;
				strFrmPU = strPU;
				strFrmLun = strLun;
				strFrmLar = strLar;
				strFrmAlt = strAlt;
				strFrmQta = strQta;
				strFmtQta = strFQta;
			}

			/// <summary>
			/// Every field is always written, with null or empty strings as a single space, so the
			/// entry always has nine '|'-separated fields. LoadArtsFromString turns a lone space
			/// back into an empty string. Example: (0, 12, 3, "", "2", null, "", "", "") gives
			/// "§0|12|3| |2| | | | ".
			/// </summary>
			override public string ToString()
			{
				string strR =
					string.Format("§{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}",
						nTipoDb, nIdArticolo, nIdTipologia,
						string.IsNullOrEmpty(strFrmPU) ? " " : strFrmPU,
						string.IsNullOrEmpty(strFrmLun) ? " " : strFrmLun,
						string.IsNullOrEmpty(strFrmLar) ? " " : strFrmLar,
						string.IsNullOrEmpty(strFrmAlt) ? " " : strFrmAlt,
						string.IsNullOrEmpty(strFrmQta) ? " " : strFrmQta,
						string.IsNullOrEmpty(strFmtQta) ? " " : strFmtQta
					);
				return strR;
			}
		};
		
		/// <summary>
		/// The Sic, Cap and Man entries share one shape: a database type and a GUID string, written
		/// as "§type|guid".
		/// </summary>
		public class CSMosSicInfo
		{
			public byte nTipoDb;							// 0 PRINCIPALE; 1 CLIENTE
			public string strGuidSic;
			public CSMosSicInfo(byte nTDb, string strGuid)
			{
				nTipoDb = nTDb;
				strGuidSic = strGuid;
			}
			/// <summary>
			/// An empty GUID is written as nothing rather than a space, so type 1 with no GUID
			/// gives "§1|". The loader keeps that empty field as it is and still counts two fields.
			/// </summary>
			public override string ToString()
			{
				string strR =
					string.Format("§{0}|{1}", nTipoDb,
						string.IsNullOrEmpty(strGuidSic) ? "" : strGuidSic
					);
				return strR;
			}
		};

		public class CSMosCapInfo
		{
			public byte nTipoDb;							// 0 PRINCIPALE; 1 CLIENTE
			public string strGuidCap;

			public CSMosCapInfo(byte nTDb, string strGuid)
			{
				nTipoDb = nTDb;
				strGuidCap = strGuid;
			}
			public override string ToString()
			{
				string strR =
					string.Format("§{0}|{1}", nTipoDb,
						string.IsNullOrEmpty(strGuidCap) ? "" : strGuidCap
					);
				return strR;
			}
		};

		public class CSMosManInfo
		{
			public byte nTipoDb;							// 0 PRINCIPALE; 1 CLIENTE
			public string strGuidMan;
			public CSMosManInfo(byte nTDb, string strGuid)
			{
				nTipoDb = nTDb;
				strGuidMan = strGuid;
			}
			public override string ToString()
			{
				string strR =
					string.Format("§{0}|{1}", nTipoDb,
						string.IsNullOrEmpty(strGuidMan) ? "" : strGuidMan
					);
				return strR;
			}
		};


		/// <summary>
		/// Entries are kept in load order; LoadFromString appends to these lists, and the
		/// serializers write them in list order.
		/// </summary>
		public List<CSMosArtInfo> _ArtList = new List<CSMosArtInfo>();
		public List<CSMosCapInfo> _CapList = new List<CSMosCapInfo>();
		public List<CSMosSicInfo> _SicList = new List<CSMosSicInfo>();
		public List<CSMosManInfo> _ManList = new List<CSMosManInfo>();
		/// <summary>
		/// True, the default, means the element inherits that kind. A list is written out only when
		/// it has entries or its flag is false, so a freshly built object serializes to an empty
		/// string.
		/// </summary>
		public bool _bEreditaArt = true;
		public bool _bEreditaCap = true;
		public bool _bEreditaSic = true;
		public bool _bEreditaMan = true;


		public bool HasArticoli
		{
			get	{return _ArtList.Count > 0;}
		}
		public bool HasCapitolati
		{
			get{return _CapList.Count > 0;}
		}
		public bool HasSicurezza
		{
			get {return _SicList.Count > 0;}
		}
		public bool HasManutenzione
		{
			get {return _ManList.Count > 0;}
		}
		
		public string ArtsToString()
		{
			StringBuilder sb = new StringBuilder();
			// With no entries and the flag still true, nothing is returned for this kind.
			if ((_ArtList.Count > 0) || !_bEreditaArt)
			{
				sb.AppendFormat("[{0}!{1}!{2}!", nVersionLast, sPreamboleArt, _bEreditaArt ? 1 : 0);
				foreach (CSMosArtInfo art in _ArtList)
				{
					sb.Append(art.ToString());
				}
			}
			return	sb.ToString();
		}

		public string CapsToString()
		{
			StringBuilder sb = new StringBuilder();
			if ((_CapList.Count > 0) || !_bEreditaCap)
			{
				sb.AppendFormat("[{0}!{1}!{2}!", nVersionLast, sPreamboleCap, _bEreditaCap ? 1 : 0);
				foreach (CSMosCapInfo cap in _CapList)
				{
					sb.Append(cap.ToString());
				}
			}
			return	sb.ToString();
		}
		public string SicsToString()
		{
			StringBuilder sb = new StringBuilder();
			if ((_SicList.Count > 0) || !_bEreditaSic)
			{
				sb.AppendFormat("[{0}!{1}!{2}!", nVersionLast, sPreamboleSic, _bEreditaSic ? 1 : 0);
				foreach (CSMosSicInfo sic in _SicList)
				{
					sb.Append(sic.ToString());
				}
			}
			return	sb.ToString();
		}
		public string MansToString()
		{
			StringBuilder sb = new StringBuilder();
			if ((_ManList.Count > 0) || !_bEreditaMan)
			{
				sb.AppendFormat("[{0}!{1}!{2}!", nVersionLast, sPreamboleMan, _bEreditaMan ? 1 : 0);
				foreach (CSMosManInfo man in _ManList)
				{
					sb.Append(man.ToString());
				}
			}
			return	sb.ToString();
		}
		/// <summary>
		/// Writes the sections in the order Art, Cap, Sic, Man. LoadFromString finds each section
		/// by its letter, so the order is not needed to read them back. Example: one Art entry with
		/// every flag true gives "[1!A!1!§0|12|3| |2| | | | ".
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			if ((_ArtList.Count > 0) || !_bEreditaArt)
			{
				sb.AppendFormat("[{0}!{1}!{2}!", nVersionLast, sPreamboleArt, _bEreditaArt ? 1 : 0);
				foreach (CSMosArtInfo art in _ArtList)
				{
					sb.Append(art.ToString());
				}
			}
			if ((_CapList.Count > 0) || !_bEreditaCap)
			{
				sb.AppendFormat("[{0}!{1}!{2}!", nVersionLast, sPreamboleCap, _bEreditaCap ? 1 : 0);
				foreach (CSMosCapInfo cap in _CapList)
				{
					sb.Append(cap.ToString());
				}
			}
			if ((_SicList.Count > 0) || !_bEreditaSic)
			{
				sb.AppendFormat("[{0}!{1}!{2}!", nVersionLast, sPreamboleSic, _bEreditaSic ? 1 : 0);
				foreach (CSMosSicInfo sic in _SicList)
				{
					sb.Append(sic.ToString());
				}
			}
			if ((_ManList.Count > 0) || !_bEreditaMan)
			{
				sb.AppendFormat("[{0}!{1}!{2}!", nVersionLast, sPreamboleMan, _bEreditaMan ? 1 : 0);
				foreach (CSMosManInfo man in _ManList)
				{
					sb.Append(man.ToString());
				}
			}
			return	sb.ToString();
		}

		/// <summary>
		/// Appends each valid Art entry in strParte to ArtList and returns true if at least one was
		/// added; null or empty input adds nothing. Only a true bClearBefore clears the list first,
		/// while null and false keep it. The empty piece before the first '§' is skipped.
		/// </summary>
		public bool LoadArtsFromString(ref List<CSMosArtInfo> ArtList, int nVers, string strParte, bool? bClearBefore)
		{
			if (bClearBefore != null && bClearBefore.Value)
			{
				ArtList.Clear();
			}
			bool bLoadOk = false;

			if (!string.IsNullOrEmpty(strParte))
			{
				string[] sepArts = strParte.Split('§');
				
				foreach (string strArt in sepArts)
				{
					if (!string.IsNullOrEmpty(strArt))
					{
						// [ A! ]§ [ TIPOARTDB|IDARTICOLO|IDTIPOLOGIA|PREZZOUNITAFORMULA| MISURA 1 FORMULA | MSURA 2 FORMULA | MISURA 3 FORMULA | QUANTITAFORMULA | FORMATO | ] 
						// |  T  | 2323232323 | -2 | formula prezzo unitario | (cinque) | + (metri calcolati) | / 20 + 1.45 |  formula quantita |  | | formato ]
						int i = 0;
						byte nTipoDb = 0;
						int nIdArticolo = 0;
						int nIdTipologia = 0;
						string strFrmPU = "";
						string strFrmLun = "";
						string strFrmLar = "";
						string strFrmAlt = "";
						string strFrmQta = "";
						string strFmtQta = "";
						bool bMalFormedArt = false;
						string[] sepArt = strArt.Split('|');
						
						foreach (string strParmArt in sepArt)
						{
							switch (i)
							{
								case 0:	// TIPO DB
									// Database types 0 to 2 are accepted. A larger value marks the
									// entry as malformed, but the remaining fields are still read.
									nTipoDb = (byte)CSGlobals.ParseStringToInt(strParmArt);
									if (nTipoDb > 2)
									{
										bMalFormedArt = true;
									}
									break;
								case 1:	// ID ARTICOLO
									// The article id must be positive, or the entry is dropped.
									nIdArticolo = CSGlobals.ParseStringToInt(strParmArt);
									if (!bMalFormedArt && (nIdArticolo <= 0))
									{
										bMalFormedArt = true;
									}
									break;
								case 2:	// ID TIPOLOGIA
									nIdTipologia = CSGlobals.ParseStringToInt(strParmArt);
									break;
								case 3:	// FORMULA PREZZO UNITARIO
									if (strParmArt != " ")	// si tratta di un carattere spazio, stringa nulla
									{
										strFrmPU = strParmArt;
									}
									break;
								case 4:	// FORMULA LUNGHEZZA
									if (strParmArt != " ")	// si tratta di un carattere spazio, stringa nulla
									{
										strFrmLun = strParmArt;
									}
									break;
								case 5:	// FORMULA LARGHEZZA
									if (strParmArt != " ")	// si tratta di un carattere spazio, stringa nulla
									{
										strFrmLar = strParmArt;
									}
									break;
								case 6:	// FORMULA ALTEZZA
									if (strParmArt != " ")	// si tratta di un carattere spazio, stringa nulla
									{
										strFrmAlt = strParmArt;
									}
									break;
								case 7:	// FORMULA QUANTITA
									// Example: the fields "| |2| | |5" give Lun "2", so the
									// quantity formula "5" is dropped and strFrmQta stays empty.
									if (strParmArt != " " && 
										string.IsNullOrEmpty(strFrmPU) && string.IsNullOrEmpty(strFrmLun) && string.IsNullOrEmpty(strFrmLar) && string.IsNullOrEmpty(strFrmAlt))
									{	// se è un carattere spazio è una stringa nulla,
										// se ci sono altre formule non può stare in QTA
										strFrmQta = strParmArt;
									}
									break;
								case 8:	// FORMATO QUANTITA
									if (strParmArt != " ")	// si tratta di un carattere spazio, stringa nulla
									{
										strFmtQta = strParmArt;
									}
									break;
							}
							i++;
						}
						// An entry with fewer or more than nine '|' pieces is dropped without
						// error, as is one marked malformed.
						if (!bMalFormedArt && (i == 9))	// devono esserci tutti e 9 i parametri per considerarlo un articolo completo
						{
							ArtList.Add(new CSMosArtInfo(nTipoDb, nIdArticolo, nIdTipologia,
									strFrmPU, strFrmLun, strFrmLar, strFrmAlt, strFrmQta,
									strFmtQta));
							bLoadOk = true;
						} 
					}
				}
			}
			return	bLoadOk;
		}
		
		/// <summary>
		/// Follows the same scheme as LoadArtsFromString with two fields, type and GUID; the GUID
		/// is taken as written, including an empty string.
		/// </summary>
		public bool LoadCapFromString(ref List<CSMosCapInfo> CapList, int nVers, string strParte, bool? bClearBefore)
		{
			if (bClearBefore != null && bClearBefore.Value)
			{
				CapList.Clear();
			}
			bool bLoadOk = false;

			if (!string.IsNullOrEmpty(strParte))
			{
				string[] sepCaps = strParte.Split('§');
				
				foreach (string strCap in sepCaps)
				{
					if (!string.IsNullOrEmpty(strCap))
					{
						// [ C! ]§ [ TIPOCAPDB|CODICECAPITOLATO ] 
						// |  T  | CM0045FF5555 ]
						int i = 0;
						byte nTipoDb = 0;
						string strGuidCap = "";
						bool bMalFormedCap = false;
						string[] sepCap = strCap.Split('|');
						
						foreach (string strParmCap in sepCap)
						{
							switch (i)
							{
								case 0:	// TIPO DB
									nTipoDb = (byte)CSGlobals.ParseStringToInt(strParmCap);
									if (nTipoDb > 2)
									{
										bMalFormedCap = true;
									}
									break;
								case 1:	// GUID DEL CAPITOLATO
									strGuidCap = strParmCap;
									break;
							}
							i++;
						}
						// "§0" and "§0|a|b" are both dropped, because an entry must have exactly
						// two fields.
						if (!bMalFormedCap && (i == 2))	// devono esserci tutti e 2 i parametri per considerarlo un articolo completo
						{
							CapList.Add(new CSMosCapInfo(nTipoDb, strGuidCap));
							bLoadOk = true;
						} 
					}
				}
			}
			return	bLoadOk;
		}
		/// <summary>
		/// Uses the same two-field parsing as LoadCapFromString, appending to the Sic list.
		/// </summary>
		public bool LoadSicFromString(ref List<CSMosSicInfo> SicList, int nVers, string strParte, bool? bClearBefore)
		{
			if (bClearBefore != null && bClearBefore.Value)
			{
				SicList.Clear();
			}
			bool bLoadOk = false;

			if (!string.IsNullOrEmpty(strParte))
			{
				string[] sepSics = strParte.Split('§');
				
				foreach (string strSic in sepSics)
				{
					if (!string.IsNullOrEmpty(strSic))
					{
						// [ S! ]§ [ TIPOSICDB|CODICESICUREZZA ] 
						// |  T  | CM0045FF5555 ]
						int i = 0;
						byte nTipoDb = 0;
						string strGuidSic = "";
						bool bMalFormedSic = false;
						string[] sepSic = strSic.Split('|');
						
						foreach (string strParmSic in sepSic)
						{
							switch (i)
							{
								case 0:	// TIPO DB
									nTipoDb = (byte)CSGlobals.ParseStringToInt(strParmSic);
									if (nTipoDb > 2)
									{
										bMalFormedSic = true;
									}
									break;
								case 1:	// GUID DELLA SICUREZZA
									strGuidSic = strParmSic;
									break;
							}
							i++;
						}
						if (!bMalFormedSic && (i == 2))	// devono esserci tutti e 2 i parametri per considerarlo un articolo completo
						{
							SicList.Add(new CSMosSicInfo(nTipoDb, strGuidSic));
							bLoadOk = true;
						} 
					}
				}
			}
			return	bLoadOk;
		}

		/// <summary>
		/// Uses the same two-field parsing, appending to the Man list.
		/// </summary>
		public bool LoadManFromString(ref List<CSMosManInfo> ManList, int nVers, string strParte, bool? bClearBefore)
		{
			if (bClearBefore != null && bClearBefore.Value)
			{
				ManList.Clear();
			}
			bool bLoadOk = false;

			if (!string.IsNullOrEmpty(strParte))
			{
				string[] sepMans = strParte.Split('§');
				
				foreach (string strMan in sepMans)
				{
					if (!string.IsNullOrEmpty(strMan))
					{
						// [ M! ]§ [ TIPOMANDB|CODICEMANUTENZIONE ] 
						// |  T  | CM0045FF5555 ]
						int i = 0;
						byte nTipoDb = 0;
						string strGuidMan = "";
						bool bMalFormedMan = false;
						string[] sepMan = strMan.Split('|');
						
						foreach (string strParmMan in sepMan)
						{
							switch (i)
							{
								case 0:	// TIPO DB
									nTipoDb = (byte)CSGlobals.ParseStringToInt(strParmMan);
									if (nTipoDb > 2)
									{
										bMalFormedMan = true;
									}
									break;
								case 1:	// GUID DELLA MANUTENZIONE
									strGuidMan = strParmMan;
									break;
							}
							i++;
						}
						if (!bMalFormedMan && (i == 2))	// devono esserci tutti e 2 i parametri per considerarlo un articolo completo
						{
							ManList.Add(new CSMosManInfo(nTipoDb, strGuidMan));
							bLoadOk = true;
						} 
					}
				}
			}
			return	bLoadOk;
		}


		/// <summary>
		/// Only a true bClear resets all lists and sets every inherit flag back to true; otherwise
		/// the data is merged into what is already loaded. Returns false only when an exception is
		/// thrown, and the lists may then be left partly filled. Ignored sections and dropped
		/// entries still give true.
		/// </summary>
		public bool LoadFromString(string strData, bool? bClear)
		{
			bool bResult = false;
			
			try
			{
				if (bClear != null && bClear.Value)
				{
					_bEreditaArt = _bEreditaCap = _bEreditaSic = _bEreditaMan = true;
					_ArtList.Clear();
					_CapList.Clear();
					_SicList.Clear();
					_ManList.Clear();
				}
				if (!string.IsNullOrEmpty(strData))
				{
					// Splitting on '[' gives one piece per section plus an empty piece before the
					// first '['. Example: "[1!A!0!" splits on '!' into "1", "A", "0", "". The
					// empty tail loads no entries, which leaves Art empty and not inherited.
					string[] sep1 = strData.Split('[');
					foreach (string strParte in sep1)	// RIGA PREAMBOLO |A!ver!art OPPURE |C!ver!cap - RIGA PARAMETRO
					{
						if (!string.IsNullOrEmpty(strParte))
						{
							int j = 0;
							string[] sep2 = strParte.Split('!');

							int nVer = 0;
							bool bVerNonValida = true;
							int nTipoParte = -1;
							// I preamboli di art, cap, sic, ecc hanno 3 parametri, i valori successivi ne hanno 9
							foreach (string strParte2 in sep2)
							{
								switch (j)
								{
									case 0:	// Versione
										nVer = CSGlobals.ParseStringToInt(strParte2);
										// Any version not greater than nVersionLast is accepted.
										// For a newer section the letter, flag and entries are all
										// ignored.
										if (nVer <= nVersionLast)
										{
											bVerNonValida = false;
										}
										break;
									case 1:	// Preambolo e Eredita
										// An unknown letter leaves nTipoParte at -1, so that
										// section's flag and entries are ignored.
										if (!bVerNonValida && (strParte2.CompareTo(sPreamboleArt) == 0))
										{
											nTipoParte = 0;
										}
										else if (!bVerNonValida && (strParte2.CompareTo(sPreamboleCap) == 0))
										{
											nTipoParte = 1;
										} 
										else if (!bVerNonValida && (strParte2.CompareTo(sPreamboleSic) == 0))
										{
											nTipoParte = 2;
										} 
										else if (!bVerNonValida && (strParte2.CompareTo(sPreamboleMan) == 0))
										{
											nTipoParte = 3;
										} 
										break;
									case 2: // vale 1 se è da ereditare
										if (!bVerNonValida)
										{
											switch (nTipoParte)
											{
												// Only the exact text "1" means inherit; any other
												// value, including "0", sets the flag to false.
												case 0: _bEreditaArt = strParte2.CompareTo("1") == 0; break;
												case 1: _bEreditaCap = strParte2.CompareTo("1") == 0; break;
												case 2: _bEreditaSic = strParte2.CompareTo("1") == 0; break;
												case 3: _bEreditaMan = strParte2.CompareTo("1") == 0; break;
											}
										}
										break;
									
									case 3: // In questa posizione inizia la ripetizione dei parametri dell'articolo
									{
										if (!bVerNonValida)
										{
											switch (nTipoParte)
											{
												// Passing false keeps the entries already in the
												// list, so several sections of the same kind add up.
												case 0: LoadArtsFromString(ref _ArtList, nVer, strParte2, false); break;
												case 1: LoadCapFromString(ref _CapList, nVer, strParte2, false); break;
												case 2: LoadSicFromString(ref _SicList, nVer, strParte2, false); break;
												case 3: LoadManFromString(ref _ManList, nVer, strParte2, false); break;
											}
										}
										break;
									}
								}
								j++;
							}
						}
					}
				}
				bResult = true;
			}
			catch (System.Exception)
			{
			}
			return	bResult;
		}
	}
}
