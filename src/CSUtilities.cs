/*
 * Manages a list of article references kept as one delimited string, and a table of article id
 * remappings that can be applied to that list. ReviLinkArticoloInfo.ToString writes one article as
 * a record that starts with '§' and separates its fields with '|'. ReviLinkArticoliList joins
 * those records, and LoadArtsFromString parses them back, keeping only well-formed version-1
 * records. ChangeArtsFrom rewrites the articles through ReviLinkChangedArts, a list of old type,
 * old id and new id entries searched in order.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Windows.Forms;
using Autodesk.Revit.UI.Selection;
using System.Collections;

namespace ReviLink2k11n
{
    public class ReviLinkArticoloInfo
    {
        /// <summary>
        /// LoadArtsFromString keeps only records whose nVersione is 1.
        /// </summary>
        public byte nVersione, nTipoDb;
        public int nIdArticolo;
        public string strFrmQta;
        public string strFmtQta;
        
        public ReviLinkArticoloInfo(byte nVer, byte nTdb, int nIdArt)
        {
            nVersione = nVer; nTipoDb = nTdb; nIdArticolo = nIdArt;
        }

        public ReviLinkArticoloInfo(byte nVer, byte nTdb, int nIdArt, string sFrmQta, string sFmtQta)
        {
            nVersione = nVer; nTipoDb = nTdb; nIdArticolo = nIdArt;
            strFrmQta = sFrmQta; strFmtQta = sFmtQta;
        }

        /// <summary>
        /// For example, new ReviLinkArticoloInfo(1, 2, 345) gives "§1|2|345||", because null
        /// quantity strings are written as empty.
        /// </summary>
        public override string ToString()
        {
// serializza su stringa
            return string.Format("§{0}|{1}|{2}|{3}|{4}", nVersione, nTipoDb, nIdArticolo, string.IsNullOrEmpty(strFrmQta) ? "" : strFrmQta, string.IsNullOrEmpty(strFmtQta) ? "" : strFmtQta);
        }
    };

    public class ReviLinkArticoliList
    {
        /// <summary>
        /// Holds only ReviLinkArticoloInfo objects; every loop in this class casts its entries to
        /// that type.
        /// </summary>
        private ArrayList _ListArts = new ArrayList();

        /// <summary>
        /// Leaves both quantity strings null, which ToString writes as empty.
        /// </summary>
        public void AddArticoloInfo(byte nVer, byte nTdb, int nIdArt)
        {
            ReviLinkArticoloInfo artInfo = new ReviLinkArticoloInfo(nVer, nTdb, nIdArt);
            _ListArts.Add(artInfo);
        }

        /// <summary>
        /// Replaces the whole list: it is cleared first, so a null or empty string leaves the list
        /// empty.
        /// </summary>
        public void LoadArtsFromString(string strArts)
        {
            _ListArts.Clear();
            if (!string.IsNullOrEmpty(strArts))
            {
                // Splitting "§1|2|345||§1|0|9||" on '§' gives an empty first piece, which is
                // skipped, and two records.
                string[] arrArts = strArts.Split('§');
                foreach (string sArt in arrArts)
                {
                    if (!string.IsNullOrEmpty(sArt))
                    {
                        int nPos = 0;
                        byte nVer = 0, nTdb = 0; int nIdArt = 0;
                        string strQta = "", strFmt = "";
                        bool fVersOk = false;
                        // A quantity string containing '|' or '§' would split differently, so a
                        // string from ToString reads back only when neither quantity string holds
                        // those characters.
                        string[] arrFields = sArt.Split('|');
                        foreach (string sField in arrFields)
                        {
                            switch (nPos)
                            {
                                case 0:
                                    nVer = (byte)CSGlobals.ParseStringToInt(sField);
                                    if(nVer == 1)
                                        fVersOk = true;
                                    break;
                                case 1:
                                    nTdb = (byte)CSGlobals.ParseStringToInt(sField);
                                    break;
                                case 2:
                                    nIdArt = CSGlobals.ParseStringToInt(sField);
                                    break;
                                case 3:
                                    strQta = sField;
                                    break;
                                case 4:
                                    strFmt = sField;
                                    break;
                            }
                            nPos++;
                        }
                        // "1|2|345||" has five fields and is kept, "1|2|345" has three and is
                        // dropped, and "2|2|345||" fails the version check.
                        if (fVersOk && nPos == 5)
                        {
                            ReviLinkArticoloInfo artInfo = new ReviLinkArticoloInfo(nVer, nTdb, nIdArt, strQta, strFmt);
                            _ListArts.Add(artInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites articles in place and returns true when at least one changed. For example, with
        /// the mapping (2, 345 to 678), an article with nTipoDb 2 and id 345 becomes nTipoDb 0 and
        /// id 678.
        /// </summary>
        public bool ChangeArtsFrom(ref ReviLinkChangedArts ChangedArts)
        {
            bool fReturn = false;
            foreach (ReviLinkArticoloInfo artInfo in _ListArts)
            {
                int nNewIdArt = ChangedArts.GetNewIdArt(artInfo.nTipoDb, artInfo.nIdArticolo);
                // Not found, or mapped only to 0 or less, gives -1 and leaves the article
                // unchanged.
                if (nNewIdArt > 0)
                {
                    // Every remapped article gets nTipoDb 0, so a later call looks it up under
                    // type 0.
                    artInfo.nTipoDb = 0;
                    artInfo.nIdArticolo = nNewIdArt;
                    fReturn = true;
                }
            }
            return fReturn;
        }

        /// <summary>
        /// An empty list gives an empty string, which LoadArtsFromString turns back into an empty
        /// list.
        /// </summary>
        public override string ToString()
        {
            string strLine = "";
            foreach (ReviLinkArticoloInfo artInfo in _ListArts)
            {
                strLine += artInfo.ToString();
            }

            return strLine;
        }
    };

    /// <summary>
    /// One remapping entry; the default constructor gives all zeros, which GetNewIdArt never
    /// matches because it needs nNewIdArt above 0.
    /// </summary>
    public class ReviLinkChangedArt
    {
        public int nOldTipoDb;
        public int nOldIdArt;
        public int nNewIdArt;
        public ReviLinkChangedArt()
        {
            nOldTipoDb = 0;
            nOldIdArt = 0;
            nNewIdArt = 0;
        }
        public ReviLinkChangedArt(int nTODb, int nOId, int nNId)
        {
            nOldTipoDb = nTODb;
            nOldIdArt = nOId;
            nNewIdArt = nNId;
        }
    };

    public class ReviLinkChangedArts
    {
        private ArrayList _ListArts = new ArrayList();
        
        /// <summary>
        /// Adds an entry only when no positive mapping exists yet for the old key, so the first
        /// positive one wins: adding (2, 345, 678) and then (2, 345, 999) keeps 678. An entry with
        /// a new id of 0 or less is stored but never found, and it does not block a later positive
        /// one.
        /// </summary>
        public void AddArtInfo(int nOTipoDb, int nOIdArt, int nIdArt)
        {
            if (GetNewIdArt(nOTipoDb, nOIdArt) <= 0)
            {
                ReviLinkChangedArt artInfo = new ReviLinkChangedArt(nOTipoDb, nOIdArt, nIdArt);
                _ListArts.Add(artInfo);
            }
        }

        /// <summary>
        /// Linear search that returns the first positive mapping, or -1 when there is none.
        /// </summary>
        public int GetNewIdArt(int nOTipoDb, int nOIdArt)
        {
            foreach (ReviLinkChangedArt artInfo in _ListArts)
            {
                if (artInfo.nOldTipoDb == nOTipoDb && artInfo.nOldIdArt == nOIdArt && artInfo.nNewIdArt > 0)
                {
                    return artInfo.nNewIdArt;
                }
            }

            return -1;
        }

        /// <summary>
        /// True only when there are no entries at all; entries whose new id is 0 or less still make
        /// it false.
        /// </summary>
        public bool IsEmpty()
        {
            return (_ListArts.Count > 0) ? false : true;
        }

    };
}
