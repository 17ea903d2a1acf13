/*
 * Keeps, for each open Revit document, a cache of the elements that carry link data in configured
 * string parameters, plus numeric properties of those elements converted to metric units. The
 * outer dictionary is keyed by document path (or title when the path is empty), and each
 * CSDocCache maps element UniqueId to a CSElemCache. LoadCacheFromDoc collects every element and
 * passes it to SetCachedElem, which builds a CSElemCache. That constructor calls
 * GetMosaicoAssocData, which picks the element kind, reads type and instance parameters through
 * GetMosaicoAttribData, and parses the collected strings into CSMosElemInfo objects. The
 * configured parameter names are static, loaded lazily through RefreshConfigParam and marked stale
 * by InvalidatePNames.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using Diag = System.Diagnostics;

namespace ReviLink2k11n
{
    /// <summary>
    /// Caché di informazioni su documenti e relativi elementi del tipo MosPropAttrExposed
    /// </summary>
    public class CSCache
    {
        #region classi interne
        /// <summary>
        /// Informazioni associate ad un elemento
        /// </summary>
        public class CSElemCache
        {
            // BEGIN proprietà
            /// <summary>Tipo di elemento associabile che descrive l'elemento gestito</summary>
            public CSGlobals.TipoElemento TipoElemento
            {
                // Returns the kind stored by the constructor; when the constructor received a null
                // element this stays the enum's default value.
                get { return _ElemTipo; }
            }
            /// <summary>Elenco propietà di tipo MosPropAttrExposed</summary>
            public List<RevitPropInfo2> ParametriMosaico
            {
                // Exposes the list itself, not a copy; the constructor fills it through
                // GetMosaicoAssocData, and callers adding to it change the cached data.
                get { return _ParamArray; }
            }
            /// <summary>Indica se l'elemento ha articoli associati</summary>
            public Boolean HasArticoli
            {
                // Instance data decides first. If the instance inherits (_bEreditaArt), either the
                // instance or the type having items gives true; if it does not inherit, only the
                // instance counts; with no instance object, only the type counts. Example:
                // instance inherits, instance has none, type has some, so true.
                get
                {
                    if (_InfosE != null)
                    {
                        if (_InfosE._bEreditaArt)
                        {
                            if (_InfosE.HasArticoli)
                                return true;
                            else
                                return (_InfosT != null) ? _InfosT.HasArticoli : false;
                        }
                        else
                            return _InfosE.HasArticoli; // Quì sapendo che _InfosE._bEreditaArt == false
                    }
                    else
                        return (_InfosT != null) ? _InfosT.HasArticoli : false;
                }
            }
            /// <summary>Indica se l'elemento ha capitolati associati</summary>
            public Boolean HasCapitolati
            {
                // Same precedence as HasArticoli, driven by _bEreditaCap: with inheritance on,
                // instance or type; with it off, instance only; with _InfosE null, type only.
                get
                {
                    if (_InfosE != null)
                    {
                        if (_InfosE._bEreditaCap)
                        {
                            if (_InfosE.HasCapitolati)
                                return true;
                            else
                                return (_InfosT != null) ? _InfosT.HasCapitolati : false;
                        }
                        else
                            return _InfosE.HasCapitolati; // Quì sapendo che _InfosE._bEreditaCap == false
                    }
                    else
                        return (_InfosT != null) ? _InfosT.HasCapitolati : false;
                }
            }
            /// <summary>Indica se l'elemento ha dati relativi alla sicurezza associati</summary>
            public Boolean HasSicurezza
            {
                // Same precedence as HasArticoli, driven by _bEreditaSic, so a non-inheriting
                // instance hides whatever the type carries.
                get
                {
                    if (_InfosE != null)
                    {
                        if (_InfosE._bEreditaSic)
                        {
                            if (_InfosE.HasSicurezza)
                                return true;
                            else
                                return (_InfosT != null) ? _InfosT.HasSicurezza : false;
                        }
                        else
                            return _InfosE.HasSicurezza; // Quì sapendo che _InfosE._bEreditaSic == false
                    }
                    else
                        return (_InfosT != null) ? _InfosT.HasSicurezza : false;
                }
            }
            /// <summary>Indica se l'elemento ha dati relativi alla manutenzione associati</summary>
            public Boolean HasManutenzione
            {
                // Same precedence as HasArticoli, driven by _bEreditaMan; a null _InfosT always
                // counts as false.
                get
                {
                    if (_InfosE != null)
                    {
                        if (_InfosE._bEreditaMan)
                        {
                            if (_InfosE.HasManutenzione)
                                return true;
                            else
                                return (_InfosT != null) ? _InfosT.HasManutenzione : false;
                        }
                        else
                            return _InfosE.HasManutenzione; // Quì sapendo che _InfosE._bEreditaMan == false
                    }
                    else
                        return (_InfosT != null) ? _InfosT.HasManutenzione : false;
                }
            }
            // END proprietà

            private readonly List<RevitPropInfo2> _ParamArray = new List<RevitPropInfo2>();
            /// <summary>
            /// Instance-level link data; starts as an empty object and is replaced only when the
            /// instance string is non-empty, so Has* properties never see it null unless a caller
            /// sets it so.
            /// </summary>
            public CSMosElemInfo _InfosE = new CSMosElemInfo();
            /// <summary>
            /// Type-level link data, filled from the parameters of the element's type (family
            /// symbol, wall type and so on) in the same way as _InfosE.
            /// </summary>
            public CSMosElemInfo _InfosT = new CSMosElemInfo();
            /// <summary>
            /// Element kind from CSGlobals.GetTipoElemento; only kinds that
            /// IsTipoElementoAssociable accepts go on to read link data.
            /// </summary>
            public CSGlobals.TipoElemento _ElemTipo;
            public ElementId _Id;
            /// <summary>
            /// An empty value marks the entry as unusable: SetCachedElem stores a freshly built
            /// entry only when this is non-empty.
            /// </summary>
            public String _UniqueId;
            /// <summary>
            /// UniqueId of the element's type, or empty when no type parameters were read;
            /// IsElementATypeinCache searches on it.
            /// </summary>
            public String _UniqueIdTipo;
            public String _strNomeFamiglia;
            /// <summary>
            /// Starts true on every newly built entry; SetRicalcolateElem(String, Boolean) is the
            /// only code here that changes it.
            /// </summary>
            public Boolean _bRicalcolateNeeded;
            public double _dImportoTotale;
            /// <summary>
            /// True when an instance parameter with Double storage carries the configured cost name
            /// (PCostoElem).
            /// </summary>
            public Boolean _bHasCostoE;
            /// <summary>
            /// Same test as _bHasCostoE, applied to the type's parameters instead of the
            /// instance's.
            /// </summary>
            public Boolean _bHasCostoF;

            /// <summary>
            /// Builds the entry in a fixed order: kind, then association data, then identity, then
            /// parsing. A null or non-associable element leaves _UniqueId empty, so the entry is
            /// never cached.
            /// </summary>
            public CSElemCache(Document doc, Element elem)
            {
                // Empty by default, so every early exit below leaves an entry that SetCachedElem
                // will reject.
                _UniqueId = "";
                _bRicalcolateNeeded = true;
                _dImportoTotale = 0.0;
                if (elem != null)
                {
                    _ElemTipo = CSGlobals.GetTipoElemento(elem);
                    if (CSGlobals.IsTipoElementoAssociable(_ElemTipo))
                    {
                        String strDatiMosaicoE = "", strDatiMosaicoT = "";
                        // The list behind ParametriMosaico collects converted numeric properties
                        // even when no link string is found; the method returns true only if an
                        // instance or type string came back.
                        if (CSCache.CSElemCache.GetMosaicoAssocData(doc, elem, _ElemTipo,
                            ParametriMosaico, ref _strNomeFamiglia, ref _UniqueIdTipo,
                            ref _bHasCostoE, ref _bHasCostoF, ref strDatiMosaicoE, ref strDatiMosaicoT))
                        {
                            // Identity is recorded only once link data exists; _Id is what
                            // RemoveCachedElem(ElementId) compares against.
                            _UniqueId = elem.UniqueId;
                            _Id = elem.Id;
                            if (!String.IsNullOrEmpty(strDatiMosaicoE))
                            {
                                _InfosE = new CSMosElemInfo();
                                // A parse failure clears _UniqueId, which turns the whole entry
                                // into a rejected one even if the type string parses.
                                if (!_InfosE.LoadFromString(strDatiMosaicoE, false))
                                    _UniqueId = "";
                            }
                            if (!String.IsNullOrEmpty(strDatiMosaicoT))
                            {
                                _InfosT = new CSMosElemInfo();
                                // The type string is parsed independently of the instance string,
                                // so either failure alone is enough to clear _UniqueId.
                                if (!_InfosT.LoadFromString(strDatiMosaicoT, false))
                                    _UniqueId = "";
                            }
                        }
                    }
                }
            }

            /// <summary>Interroga il parametro utilizzato per il collegamento a Mosaico</summary>
            public static Boolean GetMosaicoParameter(ParameterSet prmIter, out Parameter MosParameterE, Boolean? IsElement)
            {
                // Stays null whenever false is returned, whether because the set is null or
                // because no parameter matched.
                MosParameterE = null;
                Boolean bRet = false;
                if (prmIter != null)
                {
                    String strPName;
                    foreach (Parameter pr in prmIter)
                    {
                        if (pr.Definition != null)
                        {
                            strPName = pr.Definition.Name;
                            if (pr.StorageType == StorageType.String)
                            {
                                // IsElement true matches only the element name, false only the
                                // family name, and null either one; the break keeps the first
                                // match in iteration order.
                                if ((IsElement == true && strPName == CSCache.PNameElem) ||
                                    (IsElement == false && strPName == CSCache.PNameFam) ||
                                    (IsElement == null && (strPName == CSCache.PNameElem || strPName == CSCache.PNameFam)))
                                {
                                    MosParameterE = pr;
                                    bRet = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                return bRet;
            }

            /// <summary>Ottiene i dati da passare all'assegnazione costi a mosaico</summary>
            public static String GetMosaicoAttribData(ParameterSet prmIter, ref List<RevitPropInfo2> ParamArray, ref Boolean bHasCosto)
            {
                // Reset on entry, so a caller's earlier true never carries over into this set of
                // parameters.
                bHasCosto = false;

                // Every matching string parameter is appended in iteration order, so two matches
                // produce one concatenated string.
                String strDatiMosaico = "";
                String strPName;
                double dResult, dMeters;
                int iResult;
                String strTmp;
                RevitPropInfo2 prmInfo;
                foreach (Parameter pr in prmIter)
                {
                    strTmp = "";
                    if (pr.Definition != null)
                    {
                        strPName = pr.Definition.Name;
                        prmInfo = null;
                        // The cost check runs before and apart from the string branch, because the
                        // cost parameter has Double storage.
                        if (pr.StorageType == StorageType.Double && strPName == CSCache.PCostoElem)
                            bHasCosto = true;
                        if (pr.StorageType == StorageType.String)
                        {
                            // Only string parameters with a configured name contribute, and
                            // nothing else is done with other string parameters.
                            if (strPName == CSCache.PNameElem || strPName == CSCache.PNameFam)
                            {
                                strTmp = pr.AsString();
                                // Only values whose first character is '[' are kept; null, empty
                                // or other values are dropped.
                                if (strTmp != null && strTmp.Length > 0 && strTmp[0] == '[')
                                    strDatiMosaico += strTmp;
                            }
                        }
                        else
                        {
                            // Non-string parameters become named numeric properties according to
                            // their ParameterType; any type not listed adds nothing.
                            switch (pr.Definition.ParameterType)
                            {
                                case ParameterType.Area:
                                    switch (pr.StorageType)
                                    {
                                        case StorageType.Double:
                                            // Converts from Revit's internal square feet to square
                                            // meters (0.3048 squared): 10 ft² gives 0.9290304 m².
                                            dResult = pr.AsDouble() * 0.09290304;
                                            prmInfo = new RevitPropInfo2(strPName, dResult);
                                            break;
                                        case StorageType.Integer:
                                            dMeters = pr.AsInteger() * 0.09290304;
                                            prmInfo = new RevitPropInfo2(strPName, dMeters);
                                            break;
                                    }
                                    break;
                                case ParameterType.Integer:
                                    switch (pr.StorageType)
                                    {
                                        case StorageType.Double:
                                            // The cast truncates toward zero, so 2.7 becomes 2 and
                                            // -2.7 becomes -2.
                                            iResult = (int)pr.AsDouble();
                                            prmInfo = new RevitPropInfo2(strPName, iResult);
                                            break;
                                        case StorageType.Integer:
                                            iResult = pr.AsInteger();
                                            prmInfo = new RevitPropInfo2(strPName, iResult);
                                            break;
                                    }
                                    break;
                                case ParameterType.Length:
                                    switch (pr.StorageType)
                                    {
                                        case StorageType.Double:
                                            // Internal feet to meters: 10 ft gives 3.048 m.
                                            dResult = pr.AsDouble() * 0.3048;
                                            prmInfo = new RevitPropInfo2(strPName, dResult);
                                            break;
                                        case StorageType.Integer:
                                            dMeters = pr.AsInteger() * 0.3048;
                                            prmInfo = new RevitPropInfo2(strPName, dMeters);
                                            break;
                                    }
                                    break;
                                // Plain numbers are stored without conversion, keeping integer or
                                // double as stored.
                                case ParameterType.Number:
                                    switch (pr.StorageType)
                                    {
                                        case StorageType.Double:
                                            dResult = pr.AsDouble();
                                            prmInfo = new RevitPropInfo2(strPName, dResult);
                                            break;
                                        case StorageType.Integer:
                                            iResult = pr.AsInteger();
                                            prmInfo = new RevitPropInfo2(strPName, iResult);
                                            break;
                                    }
                                    break;
                                case ParameterType.Volume:
                                    switch (pr.StorageType)
                                    {
                                        case StorageType.Double:
                                            // Cubic feet to cubic meters (about 0.3048 cubed): 100
                                            // ft³ gives about 2.8317 m³.
                                            dResult = pr.AsDouble() * 0.02831685;
                                            prmInfo = new RevitPropInfo2(strPName, dResult);
                                            break;
                                        case StorageType.Integer:
                                            dMeters = pr.AsInteger() * 0.02831685;
                                            prmInfo = new RevitPropInfo2(strPName, dMeters);
                                            break;
                                    }
                                    break;
                            }
                            // prmInfo is reset for each parameter, so only parameters that hit a
                            // case above are added; ElementId storage and unlisted types are
                            // skipped.
                            if (prmInfo != null)
                                ParamArray.Add(prmInfo);
                        }
                    }
                }
                // Returns the concatenated link strings, possibly empty; converted properties
                // reach the caller through ParamArray.
                return strDatiMosaico;
            }
            /// <summary>
            /// Picks a path by element kind, reads type parameters into strDatiMosaicoT and
            /// instance parameters into strDatiMosaicoE, and adds kind-specific and material
            /// properties to ParamArray. Returns true when either string is non-empty.
            /// </summary>
            public static Boolean GetMosaicoAssocData(Document doc, Element Elem, CSGlobals.TipoElemento ElemTipo, List<RevitPropInfo2> ParamArray,
                ref String strNomeFamiglia, ref String strElemIdTipo, ref Boolean bHasCosto, ref Boolean bHasTipoCosto,
                ref String strDatiMosaicoE, ref String strDatiMosaicoT)
            {
                // All outputs except strNomeFamiglia are reset, so the family name keeps the
                // caller's value unless a branch assigns it.
                strDatiMosaicoE = strDatiMosaicoT = "";
                strElemIdTipo = "";
                bHasCosto = false;
                bHasTipoCosto = false;
                switch (ElemTipo)
                {
                    // Rooms: type data first, then instance data, then the boundary count and the
                    // material properties.
                    case CSGlobals.TipoElemento.TEER: // Stanze 
                        {
                            //  Ottiene il tipo della stanza
                            if (Elem.GetTypeId() != null && Elem.GetTypeId() != ElementId.InvalidElementId)
                            {
                                // The type is looked up in the same document; type parameters are
                                // read only when the element exists and has at least one
                                // parameter.
                                Element rmType = doc.get_Element(Elem.GetTypeId());
                                strNomeFamiglia = CSGlobals.GetFamilyName(rmType);
                                if (rmType != null && rmType.Parameters != null && rmType.Parameters.Size > 0)
                                {
                                    // Type parameters feed the type string and the type cost flag,
                                    // while their numeric properties go into the same shared
                                    // ParamArray.
                                    strDatiMosaicoT += GetMosaicoAttribData(rmType.Parameters, ref ParamArray, ref bHasTipoCosto);
                                    strElemIdTipo = rmType.UniqueId;
                                }
                            }
                            // Ottiene i parametri di istanza della stanza
                            if (Elem.Parameters != null && Elem.Parameters.Size > 0)
                                strDatiMosaicoE += GetMosaicoAttribData(Elem.Parameters, ref ParamArray, ref bHasCosto);
                            Autodesk.Revit.DB.Architecture.Room rm = (Autodesk.Revit.DB.Architecture.Room)Elem;
                            if (rm.Boundary != null)
                            {
                                // The value stored under "Numero lati" is the Size of the room's
                                // Boundary collection, added only when Boundary is not null.
                                RevitPropInfo2 prmInfo = new RevitPropInfo2("Numero lati", rm.Boundary.Size);
                                ParamArray.Add(prmInfo);
                            }
                            CSGlobals.GetMaterialsAreaVolumeAttribData(Elem, ref ParamArray);
                        }
                        break;
                    // Walls follow the room path; the type is read as a WallType.
                    case CSGlobals.TipoElemento.TEHOW: // Pareti
                        {
                            //  Ottiene il tipo della muratura
                            if (Elem.GetTypeId() != null && Elem.GetTypeId() != ElementId.InvalidElementId)
                            {
                                WallType wTData = (WallType)doc.get_Element(Elem.GetTypeId());
                                strNomeFamiglia = CSGlobals.GetFamilyName(wTData);
                                if (wTData != null && wTData.Parameters != null && wTData.Parameters.Size > 0)
                                {
                                    strDatiMosaicoT += GetMosaicoAttribData(wTData.Parameters, ref ParamArray, ref bHasTipoCosto);
                                    strElemIdTipo = wTData.UniqueId;
                                }
                            }
                            // Ottiene i parametri di istanza della parete
                            if (Elem.Parameters != null && Elem.Parameters.Size > 0)
                                strDatiMosaicoE += GetMosaicoAttribData(Elem.Parameters, ref ParamArray, ref bHasCosto);
                            Wall wd = (Wall)Elem;
                            // Thickness is added only when Width is non-zero and is converted from
                            // feet to meters: 1 ft gives 0.3048.
                            if (wd.Width != 0)
                            {
                                RevitPropInfo2 prmInfo = new RevitPropInfo2("Spessore", wd.Width * 0.3048);
                                ParamArray.Add(prmInfo);
                            }
                            CSGlobals.GetMaterialsAreaVolumeAttribData(Elem, ref ParamArray);
                        }
                        break;
                    // Groups: the member count is added before the instance parameters, so in
                    // ParamArray it comes ahead of them.
                    case CSGlobals.TipoElemento.TEGRP: // Raggruppamenti
                        {
                            //  Ottiene il tipo del raggruppamento
                            if (Elem.GetTypeId() != null && Elem.GetTypeId() != ElementId.InvalidElementId)
                            {
                                Element grTData = doc.get_Element(Elem.GetTypeId());
                                strNomeFamiglia = CSGlobals.GetFamilyName(grTData);
                                if (grTData != null && grTData.Parameters != null && grTData.Parameters.Size > 0)
                                {
                                    strDatiMosaicoT += GetMosaicoAttribData(grTData.Parameters, ref ParamArray, ref bHasTipoCosto);
                                    strElemIdTipo = grTData.UniqueId;
                                }
                            }
                            // Ottiene i parametri di istanza del raggruppamento
                            Group gr = (Group)Elem;
                            if (gr.Members != null)
                            {
                                // "Numero elementi" holds the size of the group's Members
                                // collection.
                                RevitPropInfo2 prmInfo = new RevitPropInfo2("Numero elementi", gr.Members.Size);
                                ParamArray.Add(prmInfo);
                            }
                            if (Elem.Parameters != null && Elem.Parameters.Size > 0)
                                strDatiMosaicoE += GetMosaicoAttribData(Elem.Parameters, ref ParamArray, ref bHasCosto);

                            CSGlobals.GetMaterialsAreaVolumeAttribData(Elem, ref ParamArray);
                        }
                        break;
                    // Family instances take their type from Symbol rather than GetTypeId, and also
                    // read the family's own parameters.
                    case CSGlobals.TipoElemento.TEIFI: // Elementi modello
                        {
                            //  Ottiene il tipo dell'istanza
                            FamilyInstance fmInstance = (FamilyInstance)Elem;
                            FamilySymbol fmSymb = fmInstance.Symbol;
                            strNomeFamiglia = CSGlobals.GetFamilyName(fmSymb);
                            Family fm = (fmSymb != null) ? fmSymb.Family : null;
                            if (fm != null)
                            {
                                Boolean _bHasCosto = false;
                                // The family's parameters only add numeric properties; their link
                                // string and cost flag are discarded.
                                GetMosaicoAttribData(fm.Parameters, ref ParamArray, ref _bHasCosto);
                            }
                            if (fmSymb != null && fmSymb.Parameters != null && fmSymb.Parameters.Size > 0)
                            {
                                strDatiMosaicoT += GetMosaicoAttribData(fmSymb.Parameters, ref ParamArray, ref bHasTipoCosto);
                                // The symbol's UniqueId becomes the type id, so
                                // IsElementATypeinCache matches on family symbols for these
                                // elements.
                                strElemIdTipo = fmSymb.UniqueId;
                            }
                            // Ottiene i parametri di istanza dell'elemento
                            if (Elem.Parameters != null && Elem.Parameters.Size > 0)
                                strDatiMosaicoE += GetMosaicoAttribData(Elem.Parameters, ref ParamArray, ref bHasCosto);

                            CSGlobals.GetMaterialsAreaVolumeAttribData(Elem, ref ParamArray);
                        }
                        break;
                    // Mullions: the type is read as a MullionType, otherwise the path is the same
                    // as for walls.
                    case CSGlobals.TipoElemento.TEIFIM: // Montanti
                        {
                            //  Ottiene il tipo dell'istanza
                            if (Elem.GetTypeId() != null && Elem.GetTypeId() != ElementId.InvalidElementId)
                            {
                                MullionType fmSymb = (MullionType)doc.get_Element(Elem.GetTypeId());
                                strNomeFamiglia = CSGlobals.GetFamilyName(fmSymb);
                                if (fmSymb != null && fmSymb.Parameters != null && fmSymb.Parameters.Size > 0)
                                {
                                    strDatiMosaicoT += GetMosaicoAttribData(fmSymb.Parameters, ref ParamArray, ref bHasTipoCosto);
                                    strElemIdTipo = fmSymb.UniqueId;
                                }
                            }
                            // Ottiene i parametri di istanza del montante
                            if (Elem.Parameters != null && Elem.Parameters.Size > 0)
                                strDatiMosaicoE += GetMosaicoAttribData(Elem.Parameters, ref ParamArray, ref bHasCosto);

                            CSGlobals.GetMaterialsAreaVolumeAttribData(Elem, ref ParamArray);
                        }
                            break;
                        // TEIFIAS and every kind not listed above share this generic path: type
                        // through GetTypeId, then instance parameters, then material properties.
                        case CSGlobals.TipoElemento.TEIFIAS:
                        default:
                    {
                        //  Ottiene il tipo dell'elemento
                        if (Elem.GetTypeId() != null && Elem.GetTypeId() != ElementId.InvalidElementId)
                        {
                            Element emInstance = doc.get_Element(Elem.GetTypeId());
                            strNomeFamiglia = CSGlobals.GetFamilyName(emInstance);
                            if (emInstance != null && emInstance.Parameters != null && emInstance.Parameters.Size > 0)
                            {
                                strDatiMosaicoT += GetMosaicoAttribData(emInstance.Parameters, ref ParamArray, ref bHasTipoCosto);
                                strElemIdTipo = emInstance.UniqueId;
                            }
                        }
                        // Ottiene i parametri di istanza
                        if (Elem.Parameters != null && Elem.Parameters.Size > 0)
                            strDatiMosaicoE += GetMosaicoAttribData(Elem.Parameters, ref ParamArray, ref bHasCosto);

                        CSGlobals.GetMaterialsAreaVolumeAttribData(Elem, ref ParamArray);
                        break;
                    }
                }
                // Converted properties alone do not count; at least one link string must be found
                // for the element to be cached.
                return (!String.IsNullOrEmpty(strDatiMosaicoE) || !String.IsNullOrEmpty(strDatiMosaicoT));
            }
            /// <summary>
            /// Looks the element up again by the stored UniqueId; a null document gives null, and
            /// an exception raises a trace assertion and then also gives null.
            /// </summary>
            public Element GetCachedElement(Document doc)
            {
                try
                {
                    if (doc != null)
                        return doc.get_Element(_UniqueId);
                }
                catch (Exception ex)
                {
                    Diag.Trace.Assert(false, ex.Message);
                }
                return null;
            }
        }
        /// <summary>
        /// Cache of one document: link entries keyed by element UniqueId, filled by
        /// LoadCacheFromDoc and kept current through SetCachedElem, SetRicalcolateElem and
        /// RemoveCachedElem.
        /// </summary>
        public class CSDocCache
        {
            private Dictionary<String, CSElemCache> _Elementi = new Dictionary<string, CSElemCache>();
            public Dictionary<String, CSElemCache> Elementi
            {
                get { return _Elementi; }
            }
            /// <summary>
            /// Lookup by the element's UniqueId; a null element or a missing key gives null.
            /// </summary>
            public CSElemCache GetCachedElem(Element Elm)
            {
                CSElemCache ret = null;
                if (Elm != null)
                    this._Elementi.TryGetValue(Elm.UniqueId, out ret);
                return ret;
            }
            /// <summary>
            /// Registra (con sovrascrittura) informazioni di cache su un elemento associabile a Mosaico
            /// </summary>
            public Boolean SetCachedElem(Document doc, Element Elm, CSElemCache ECache)
            {
                // Type-attribute objects (HostObjAttributes) and family symbols are never cached
                // as entries of their own.
                if (Elm != null && !(Elm is HostObjAttributes) && !(Elm is FamilySymbol))
                {
                    try
                    {
                        // A supplied entry is stored as given, overwriting any entry under the
                        // same key without checking its _UniqueId; with null, a new entry is built
                        // and kept only if it has link data.
                        if (ECache != null)
                        {
                            this._Elementi[Elm.UniqueId] = ECache;
                            return true;
                        }
                        else
                        {
                            ECache = new CSElemCache(doc, Elm);
                            if (!String.IsNullOrEmpty(ECache._UniqueId))
                            {
                                this._Elementi[Elm.UniqueId] = ECache;
                                return true;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                return false;
            }
            /// <summary>Ottiene informazioni sugli elementi di cache su un elemento associabile a Mosaico</summary>
            public CSElemCache GetCachedElem(String strElmId)
            {
                CSElemCache ret = null;
                if (!String.IsNullOrEmpty(strElmId))
                    this._Elementi.TryGetValue(strElmId, out ret);
                return ret;
            }
            public Boolean RemoveCachedElem(Element Elm)
            {
                // Delegates to the string overload using the element's UniqueId.
                return (Elm != null) ? RemoveCachedElem(Elm.UniqueId) : false;
            }
            /// <summary>
            /// Linear scan comparing the stored _Id; the return right after Remove leaves the
            /// enumeration at once, so the changed dictionary is never enumerated again.
            /// </summary>
            public Boolean RemoveCachedElem(ElementId IdElm)
            {
                if (IdElm != null)
                {
                    foreach (KeyValuePair<String, CSElemCache> entry in this._Elementi)
                    {
                        if (entry.Value != null && entry.Value._Id == IdElm)
                        {
                            try
                            {
                                this._Elementi.Remove(entry.Key);
                                return true;
                            }
                            catch (Exception ex)
                            {
                                Diag.Trace.Assert(false, ex.Message);
                            }
                        }
                    }
                }
                return false;
            }
            public Boolean RemoveCachedElem(String strElmId)
            {
                // Null or empty keys give false; Remove itself gives false when the key is absent.
                if (!String.IsNullOrEmpty(strElmId))
                {
                    try
                    {
                        return this.Elementi.Remove(strElmId);
                    }
                    catch (Exception)
                    {
                    }
                }
                return false;
            }
            public void SetRicalcolateElem(Document doc, Element Elm)
            {
                // Rebuilds the element's entry; if the element no longer has link data (or is an
                // excluded kind), the old entry is removed so it does not go stale.
                if (!SetCachedElem(doc, Elm, null))
                    RemoveCachedElem(Elm);
            }
            /// <summary>
            /// True when any cached entry names this element as its type, found by a linear scan
            /// over all entries.
            /// </summary>
            public Boolean IsElementATypeinCache(Element Elm)
            {
                if (Elm != null)
                {
                    foreach (KeyValuePair<String, CSElemCache> entry in this._Elementi)
                    {
                        if (entry.Value != null && entry.Value._UniqueIdTipo == Elm.UniqueId)
                            return true;
                    }
                }
                return false;
            }
            public void SetRicalcolateElem(String strElemId, Boolean bSet)
            {
                // Has no effect when the id is not cached.
                CSElemCache ch = GetCachedElem(strElemId);
                if (ch != null)
                    ch._bRicalcolateNeeded = bSet;
            }
            /// <summary>
            /// Fills the cache from every element of the document while showing a marquee progress
            /// dialog. Existing entries are cleared only when bClearBefore is true; null or false
            /// keeps them, and matching keys get overwritten.
            /// </summary>
            public Boolean LoadCacheFromDoc(Document doc, Boolean? bClearBefore)
            {
                ProgressDlg dlg = new ProgressDlg();
                try
                {
                    if (bClearBefore == true)
                        this._Elementi.Clear();

                    if (doc != null)
                    {
                        dlg.lblStatus.Text = "Aggiornamento cache elementi del disegno...";
                        dlg.progCtrl.Style = ProgressBarStyle.Marquee;
                        dlg.Show();

                        FilteredElementCollector dCollector = new FilteredElementCollector(doc);
                        ICollection<ElementId> idsToExclude = new List<ElementId>();
                        // The exclusion filter with a single id lets the collector pass every
                        // element except that id.
                        idsToExclude.Add(new ElementId(-999999999));
                        IList<Element> allElements = dCollector.WherePasses(new ExclusionFilter(idsToExclude)).ToElements();
                        // Lets Windows Forms process pending messages so the dialog can paint
                        // before the long loop.
                        Application.DoEvents();
                        foreach (Element iter in allElements)
                        {
                            // The result is ignored: elements without link data are simply left
                            // out.
                            if (iter != null)
                                SetCachedElem(doc, iter, null);
                        }
                        dlg.Close();
                        dlg.Dispose();
                        // True as soon as the loop finishes, even if no element was cached.
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Diag.Trace.Assert(false, ex.Message);
                }
                // Reached for a null document or after an exception; for a null document the
                // dialog was never shown but is still closed and disposed.
                dlg.Close();
                dlg.Dispose();

                return false;
            }
        }
        #endregion

        #region Statiche
        // BEGIN proprietà

        private static string _strFamPName = "";
        /// <summary>
        /// Element-parameter name, filled by CSGlobals.GetConfigParam and read through PNameElem.
        /// </summary>
        private static string _strElemPName = "";
        private static string _strElemPCosto = "";
        /// <summary>
        /// False until a load succeeds; while it is false every access to the name properties
        /// reloads from configuration.
        /// </summary>
        private static Boolean _bConfigParamsValids = false;
        /// <summary>
        /// Each getter forces a reload while the flag is false; if loading keeps failing, every
        /// access retries and returns the current field value.
        /// </summary>
        public static String PNameFam { get { if (!_bConfigParamsValids) RefreshConfigParam(true); return _strFamPName; } }
        public static String PNameElem { get { if (!_bConfigParamsValids) RefreshConfigParam(true); return _strElemPName; } }
        public static String PCostoElem { get { if (!_bConfigParamsValids) RefreshConfigParam(true); return _strElemPCosto; } }
        // END proprietà
        public static void InvalidatePNames()
        {
            // Only clears the flag; the next read of any name property triggers the reload.
            _bConfigParamsValids = false;
        }
        public static Boolean RefreshConfigParam(Boolean? bForce)
        {
            // A non-null bForce decides alone: true always reloads, false skips and returns true
            // even when the names are stale. Null reloads only when the flag is false.
            if (bForce != null ? (Boolean)bForce : _bConfigParamsValids == false)
            {
                // The three static fields are passed by ref, so GetConfigParam writes them
                // directly; the flag is set only on success.
                if (CSGlobals.GetConfigParam(ref _strFamPName, ref _strElemPName, ref _strElemPCosto) == true)
                {
                    _bConfigParamsValids = true;
                    return true;
                }
                else
                    return false;
            }
            else
                return true;
        }
        #endregion

        #region attributi privati istanza
        /// <summary>
        /// Document caches keyed by PathName, or by Title when PathName is empty; every
        /// Document-based overload uses this key.
        /// </summary>
        private Dictionary<String, CSDocCache> _CachedDocs = new Dictionary<string, CSDocCache>();
        #endregion

        #region metodi istanza
        /// <summary>
        /// Drops every document cache; the next GetOrCreateCachedDoc for any document triggers a
        /// full reload.
        /// </summary>
        public void ClearAllDocumentsCache()
        {
            this._CachedDocs.Clear();
        }
        public Dictionary<String, CSDocCache> AllDocElementsCached
        {
            get { return this._CachedDocs; }
        }
        /// <summary>Ottiene le informazioni di cache relative ad un disegno</summary>
        public CSDocCache GetCachedDoc(String strDocTitle)
        {
            CSDocCache ret = null;
            if (!String.IsNullOrEmpty(strDocTitle))
                this._CachedDocs.TryGetValue(strDocTitle, out ret);
            return ret;
        }
        /// <summary>Ottiene le informazioni di cache relative ad un disegno</summary>
        public CSDocCache GetCachedDoc(Document Doc)
        {
            CSDocCache ret = null;
            if (Doc != null)
            {
                // Documents with no PathName share the key space with titles, so two documents
                // with the same title and no path share one entry.
                String strDocPath = !String.IsNullOrEmpty(Doc.PathName) ? Doc.PathName : Doc.Title;
                this._CachedDocs.TryGetValue(strDocPath, out ret);
            }
            return ret;
        }
        /// <summary>Setta le informazioni di cache relative ad un disegno</summary>
        public Boolean SetCachedDoc(String strDoc, CSDocCache CacheValue)
        {
            if (!String.IsNullOrEmpty(strDoc))
            {
                try
                {
                    // Overwrites any existing entry; this overload accepts a null CacheValue and
                    // stores it.
                    this._CachedDocs[strDoc] = CacheValue;
                    return true;
                }
                catch (Exception ex)
                {
                    Diag.Trace.Assert(false, ex.Message);
                }
            }
            return false;
        }
        /// <summary>Setta le informazioni di cache relative ad un disegno</summary>
        public Boolean SetCachedDoc(Document Doc, CSDocCache CacheValue)
        {
            if (Doc != null)
            {
                String strDocPath = !String.IsNullOrEmpty(Doc.PathName) ? Doc.PathName : Doc.Title;
                // A null cache is replaced by a new empty CSDocCache, so this overload never
                // stores null.
                return SetCachedDoc(strDocPath, (CacheValue != null) ? CacheValue : new CSDocCache());
            }
            return false;
        }
        /// <summary>Ottiene le informazioni di cache relative ad un disegno, creando la struttura di cache se assente</summary>
        public CSDocCache GetOrCreateCachedDoc(Document Doc)
        {
            // On a miss, builds and loads a new cache with clearing, then registers it. If loading
            // fails, registration is skipped and null is returned with nothing stored.
            CSDocCache ret = GetCachedDoc(Doc);
            if (ret == null)
            {
                ret = new CSDocCache();
                if (ret.LoadCacheFromDoc(Doc, true) == false || SetCachedDoc(Doc, ret) == false)
                    ret = null;
            }
            return ret;
        }
        public Boolean RemoveCacheDoc(String strTitle)
        {
            // Null or empty titles give false; otherwise the result of Dictionary.Remove.
            return (!String.IsNullOrEmpty(strTitle)) ? this._CachedDocs.Remove(strTitle) : false;
        }
        public Boolean RemoveCacheDoc(Document Doc)
        {
            if (Doc != null)
            {
                // Uses the same path-or-title key as GetCachedDoc, so entries stored through a
                // Document can be removed through it.
                String strDocPath = !String.IsNullOrEmpty(Doc.PathName) ? Doc.PathName : Doc.Title;
                return RemoveCacheDoc(strDocPath);
            }
            return false;
        }
        #endregion
    }
}
