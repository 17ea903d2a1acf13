using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI.Events;
using A = Autodesk.Revit.DB.Architecture;
using System.Collections;
using System.Drawing;
using Autodesk.Revit;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using Revit = Autodesk.Revit;

namespace ReviLink2k11n
{
    [TransactionAttribute(TransactionMode.Automatic)]
    [RegenerationAttribute(RegenerationOption.Manual)]

    class CSCmdAssocia : IExternalCommand, IExternalCommandAvailability
    {
        /// <summary>
        /// For each material with a non-zero area or volume, this adds "&lt;material&gt;.Area" and
        /// "&lt;material&gt;.Volume" entries converted to metric. For example, 10 ft² × 0.09290304
        /// = 0.929 m², and 10 ft³ × 0.0283168466 = 0.283 m³.
        /// </summary>
        private void GetMaterialsAreaVolumeParameters(Autodesk.Revit.DB.Element Elem, ref System.Collections.ArrayList ParamArray)
        {
            double AreaM2;
            double VolumeM3;

            foreach (Autodesk.Revit.DB.Material Material in Elem.Materials)
            {
                AreaM2 = Elem.GetMaterialArea(Material);
                VolumeM3 = Elem.GetMaterialVolume(Material);

                if (AreaM2 != 0)
                {
                    RevitPropInfo pinfo;
                    pinfo = new RevitPropInfo();
                    pinfo.strPName = Material.Name + ".Area";
                    AreaM2 = AreaM2 * 0.09290304;
                    pinfo.objPValue = AreaM2;
                    ParamArray.Add(pinfo);
                }

                if (VolumeM3 != 0)
                {
                    RevitPropInfo pinfo;
                    pinfo = new RevitPropInfo();
                    pinfo.strPName = Material.Name + ".Volume";
                    VolumeM3 = VolumeM3 * 0.0283168465920000;
                    pinfo.objPValue = VolumeM3;
                    ParamArray.Add(pinfo);
                }
            }
        }

        /// <summary>
        /// The string parameter whose name matches strFieldArts (compared ignoring case) is
        /// returned through ArtsParam and is not added to the list. ArtsParam is null if no such
        /// parameter exists. Area, length and volume values are converted from feet to metric.
        /// Integer and number values are passed on as they are, except that a double stored in an
        /// Integer type is truncated toward zero. Parameters of any other type are left out.
        /// </summary>
        private void GetQtaParameters(Autodesk.Revit.DB.ParameterSet ElemParams, ref System.Collections.ArrayList ParamArray,
                                        string strFieldArts, ref Parameter ArtsParam)
        {
            ArtsParam = null;

            foreach (Autodesk.Revit.DB.Parameter Param in ElemParams)
            {
                string strPName = Param.Definition.Name;
                RevitPropInfo pinfo = null;

                if ((string.Compare(strPName, strFieldArts, true) == 0) && (Param.StorageType == StorageType.String))
                {
                    ArtsParam = Param;
                }
                else
                {
                    switch (Param.Definition.ParameterType)
                    {
                        case Autodesk.Revit.DB.ParameterType.Area:
                            switch (Param.StorageType)
                            {
                                case Autodesk.Revit.DB.StorageType.Double:
                                    double dAreaM2 = Param.AsDouble();
                                    dAreaM2 = dAreaM2 * 0.09290304;
                                    pinfo = new RevitPropInfo();
                                    pinfo.strPName = strPName;
                                    pinfo.objPValue = dAreaM2;
                                    break;

                                case Autodesk.Revit.DB.StorageType.Integer:
                                    double nAreaM2 = Param.AsInteger();
                                    nAreaM2 = nAreaM2 * 0.09290304;
                                    pinfo = new RevitPropInfo();
                                    pinfo.objPValue = nAreaM2;
                                    pinfo.strPName = strPName;
                                    break;
                            }
                            break;

                        case Autodesk.Revit.DB.ParameterType.Integer:
                            switch (Param.StorageType)
                            {
                                case Autodesk.Revit.DB.StorageType.Double:
                                    int nInteger = (int)Param.AsDouble();
                                    pinfo = new RevitPropInfo();
                                    pinfo.objPValue = nInteger;
                                    pinfo.strPName = strPName;
                                    break;

                                case Autodesk.Revit.DB.StorageType.Integer:
                                    int nInteger1 = Param.AsInteger();
                                    pinfo = new RevitPropInfo();
                                    pinfo.objPValue = nInteger1;
                                    pinfo.strPName = strPName;
                                    break;
                            }
                            break;

                        case Autodesk.Revit.DB.ParameterType.Length:
                            switch (Param.StorageType)
                            {
                                case Autodesk.Revit.DB.StorageType.Double:
                                    double dLength = Param.AsDouble();
                                    // 1 ft = 0.3048 m, so 10 ft becomes 3.048 m.
                                    dLength = dLength * 0.3048;
                                    pinfo = new RevitPropInfo();
                                    pinfo.objPValue = dLength;
                                    pinfo.strPName = strPName;
                                    break;

                                case Autodesk.Revit.DB.StorageType.Integer:
                                    double nLength = Param.AsInteger();
                                    nLength = nLength * 0.3048;
                                    pinfo = new RevitPropInfo();
                                    pinfo.objPValue = nLength;
                                    pinfo.strPName = strPName;
                                    break;
                            }
                            break;

                        case Autodesk.Revit.DB.ParameterType.Number:
                            switch (Param.StorageType)
                            {
                                case Autodesk.Revit.DB.StorageType.Double:
                                    double dNumero = Param.AsDouble();
                                    pinfo = new RevitPropInfo();
                                    pinfo.objPValue = dNumero;
                                    pinfo.strPName = strPName;
                                    break;

                                case Autodesk.Revit.DB.StorageType.Integer:
                                    int nNumero = Param.AsInteger();
                                    pinfo = new RevitPropInfo();
                                    pinfo.objPValue = nNumero;
                                    pinfo.strPName = strPName;
                                    break;
                            }
                            break;

                        case ParameterType.Volume:
                            switch (Param.StorageType)
                            {
                                case Autodesk.Revit.DB.StorageType.Double:
                                    double dVolume = Param.AsDouble();
                                    // This volume factor is rounded to 8 digits, while the
                                    // material volume above uses 0.0283168465920000, so the two
                                    // can differ slightly in the last digits.
                                    dVolume = dVolume * 0.02831685;
                                    pinfo = new RevitPropInfo();
                                    pinfo.objPValue = dVolume;
                                    pinfo.strPName = strPName;
                                    break;

                                case Autodesk.Revit.DB.StorageType.Integer:
                                    double nVolume = Param.AsInteger();
                                    nVolume = nVolume * 0.02831685;
                                    pinfo = new RevitPropInfo();
                                    pinfo.objPValue = nVolume;
                                    pinfo.strPName = strPName;
                                    break;
                            }
                            break;
                    }

                    if (pinfo != null)
                        ParamArray.Add(pinfo);
                }
            }
        }

        /// <summary>
        /// One temp file per process, created when the class is first used. Every run overwrites
        /// it, and the server reads it from and writes it back to this same path.
        /// </summary>
        internal static string _strFileName = System.IO.Path.GetTempFileName();
        public Result Execute(ExternalCommandData commandData, ref String message, ElementSet elements)
        {
            Result retCode = Result.Succeeded;
            try
            {
                CSGlobals.UIRevitApp = commandData.Application;
                CSGlobals.RevitApp = CSGlobals.UIRevitApp.Application;

                CSGlobals.UIRevitDoc = commandData.Application.ActiveUIDocument;
                CSGlobals.RevitSel = CSGlobals.UIRevitDoc.Selection;

                if ((CSGlobals.ActiveDocument != null) && (CSGlobals.RevitSel != null) && (CSGlobals.RevitSel.Elements != null))
                {
                    CSCache.CSDocCache Cache;
                    Cache = CSGlobals.RL._Cache.GetOrCreateCachedDoc(CSGlobals.ActiveDocument);
                    

                    CSCache.CSElemCache CachedElem;
                    CSMosDocLivInfos LivInfos = new CSMosDocLivInfos();
                    LivInfos.LoadListaLivelli(CSGlobals.ActiveDocument);
                    CSMosDocFaseInfos FasInfos = new CSMosDocFaseInfos();
                    FasInfos.LoadListaFasi(CSGlobals.ActiveDocument);

                    UnicodeEncodingWithoutPreamble uniEncoding = new UnicodeEncodingWithoutPreamble();
                    // Encoding.Default is the system ANSI code page, so names that fall outside it
                    // are changed when written. The reader on the way back uses the same encoding
                    // to match, and uniEncoding is never used.
                    StreamWriter MyStm = new StreamWriter(CSCmdAssocia._strFileName, false, Encoding.Default);
                    try
                    {
                        // Levels and phases are written before any element so that the ids written
                        // later for each element can be resolved against them.
                        LivInfos.SerializeTo(MyStm);
                        FasInfos.SerializeTo(MyStm);

                        Boolean WriteTitle = false;
                        foreach (Autodesk.Revit.DB.Element Elem in CSGlobals.RevitSel.Elements)
                        {
                            CachedElem = null;
                            if (Cache != null)
                            {
                                CachedElem = Cache.GetCachedElem(Elem);
                            }

                            if (CachedElem != null)
                            {
                                WriteTitle = true;

                                // A record is a fixed sequence of lines in this order: "1", unique
                                // id, name, family or address, categories, level or host, phase
                                // created, phase demolished, parameter triplets ending in "0",
                                // four instance lines, type id, type name, four type lines. Both
                                // branches must write the same number of lines.
                                MyStm.WriteLine("1");
                                MyStm.WriteLine(Elem.UniqueId);

                                string element_name = Elem.Name;
                                // A name that is empty or "???" becomes a fixed placeholder, so
                                // the name line is never blank.
                                if ((element_name.Length <= 0) || (element_name.CompareTo("???") == 0))
                                    element_name = "Elemento senza nome";
                                MyStm.WriteLine(element_name);

                                MyStm.WriteLine(CachedElem._strNomeFamiglia == null ? "" : CachedElem._strNomeFamiglia);

                                //Categorie elemento
                                CSMosElmCatInfos ElmCatInfos = new CSMosElmCatInfos();
                                ElmCatInfos.LoadElmListaCategorie(Elem);
                                ElmCatInfos.SerializeTo(MyStm);

                                // An element with no level falls back to its host's unique id, but
                                // only for TEIFI instances hosted by a TEL element. Otherwise an
                                // empty line keeps the record aligned.
                                if ((Elem.Level != null) && !string.IsNullOrEmpty(Elem.Level.UniqueId))
                                {
                                    MyStm.WriteLine(Elem.Level.UniqueId);
                                }
                                else
                                {
                                    bool bTrovatoHost = false;
                                    if (CachedElem._ElemTipo == CSGlobals.TipoElemento.TEIFI)
                                    {
                                        FamilyInstance Fi = (FamilyInstance)Elem;

                                        if ((Fi.Host != null) && (CSGlobals.GetTipoElemento(Fi.Host) == CSGlobals.TipoElemento.TEL))
                                        {
                                            MyStm.WriteLine(Fi.Host.UniqueId);
                                            bTrovatoHost = true;
                                        }
                                    }

                                    if (!bTrovatoHost)
                                        MyStm.WriteLine("");
                                }

                                if ((Elem.PhaseCreated != null) && !string.IsNullOrEmpty(Elem.PhaseCreated.UniqueId))
                                {
                                    MyStm.WriteLine(Elem.PhaseCreated.UniqueId);
                                }
                                else MyStm.WriteLine("");

                                if ((Elem.PhaseDemolished != null) && !string.IsNullOrEmpty(Elem.PhaseDemolished.UniqueId))
                                {
                                    MyStm.WriteLine(Elem.PhaseDemolished.UniqueId);
                                }
                                else MyStm.WriteLine("");

                                foreach (RevitPropInfo2 Param in CachedElem.ParametriMosaico)
                                {
                                    MyStm.WriteLine("1");
                                    MyStm.WriteLine(Param.strPName);
                                    string strValore = Convert.ToString(Param.objPValue);
                                    // Commas are replaced with dots so that values written under a
                                    // comma-decimal culture parse the same way. This also changes
                                    // any comma inside a text value. A null value becomes an empty
                                    // line.
                                    strValore = strValore.Replace(",", ".");
                                    MyStm.WriteLine((Param.objPValue == null) ? "" : strValore);
                                }

                                MyStm.WriteLine("0");

                                // Istanza
                                MyStm.WriteLine(CachedElem._InfosE.ArtsToString());
                                MyStm.WriteLine(CachedElem._InfosE.CapsToString());
                                MyStm.WriteLine(CachedElem._InfosE.SicsToString());
                                MyStm.WriteLine(CachedElem._InfosE.MansToString());

                                // Tipo
                                MyStm.WriteLine(CachedElem._UniqueIdTipo);

                                // Rende la segnalazione indipendente dalla lingua....
                                string element_name2 = "";
                                // The type name is looked up by its id at export time rather than
                                // taken from the cache, so the name sent matches the document's
                                // current state.
                                if (!string.IsNullOrEmpty(CachedElem._UniqueIdTipo))
                                {
                                    Autodesk.Revit.DB.Element etype = CSGlobals.ActiveDocument.get_Element(CachedElem._UniqueIdTipo);

                                    if (etype != null)
                                    {
                                        element_name2 = etype.Name;
                                        if ((element_name2.Length <= 0) || (element_name2.CompareTo("???") == 0))
                                            element_name2 = "";
                                    }
                                }

                                MyStm.WriteLine(element_name2);

                                MyStm.WriteLine(CachedElem._InfosT.ArtsToString());
                                MyStm.WriteLine(CachedElem._InfosT.CapsToString());
                                MyStm.WriteLine(CachedElem._InfosT.SicsToString());
                                MyStm.WriteLine(CachedElem._InfosT.MansToString());
                            }
                            else
                            {
                                // Elements not in the cache are exported only when their type is
                                // one of the TEETHO* kinds listed below. Any other uncached
                                // element is skipped and writes no lines.
                                CSGlobals.TipoElemento TipoElem = CSGlobals.GetTipoElemento(Elem);

                                // Se l'elemento non è gestito da MOSAICO....
                                if ((TipoElem == CSGlobals.TipoElemento.TEETHOACFT) ||
                                   (TipoElem == CSGlobals.TipoElemento.TEETHOACST) ||
                                   (TipoElem == CSGlobals.TipoElemento.TEETHOAFT) ||
                                   (TipoElem == CSGlobals.TipoElemento.TEETHOAHST) ||
                                   (TipoElem == CSGlobals.TipoElemento.TEETHOART) ||
                                   (TipoElem == CSGlobals.TipoElemento.TEETHOAWT) ||
                                   (TipoElem == CSGlobals.TipoElemento.TEETHOA))
                                {
                                    WriteTitle = true;

                                    List<RevitPropInfo2> ParametriMosaico = new List<RevitPropInfo2>();
                                    string Address = "";
                                    string IdVal_Phase = "";
                                    string IdVal_Work = "";
                                    string IdVal_Level = "";
                                    bool bHasLevel = false;
                                    bool bHasPhase = false;

                                    CSCache.CSElemCache.GetMosaicoAssocData(CSGlobals.ActiveDocument, Elem, TipoElem, ParametriMosaico, ref Address, ref IdVal_Work, ref bHasLevel, ref bHasPhase, ref IdVal_Phase, ref IdVal_Level);
                                    MyStm.WriteLine("1");

                                    MyStm.WriteLine(Elem.UniqueId);

                                    string element_name = Elem.Name;
                                    if ((element_name.Length <= 0) || (element_name.CompareTo("???") == 0))
                                        element_name = "Elemento senza nome";
                                    MyStm.WriteLine(element_name);

                                    // For uncached elements, the family line carries the Address
                                    // returned by GetMosaicoAssocData.
                                    MyStm.WriteLine(Address == null ? "" : Address);

                                    //Categorie elemento
                                    CSMosElmCatInfos ElmCatInfos = new CSMosElmCatInfos();
                                    ElmCatInfos.LoadElmListaCategorie(Elem);
                                    ElmCatInfos.SerializeTo(MyStm);

                                    // Unlike the cached branch, here a level is used even when its
                                    // UniqueId is empty.
                                    if (Elem.Level != null)
                                        MyStm.WriteLine(Elem.Level.UniqueId);
                                    else
                                    {
                                        bool bTrovatoHost = false;
                                        if (TipoElem == CSGlobals.TipoElemento.TEIFI)
                                        {
                                            FamilyInstance Fi = (FamilyInstance)Elem;

                                            if ((Fi.Host != null) && (CSGlobals.GetTipoElemento(Fi.Host) == CSGlobals.TipoElemento.TEL))
                                            {
                                                MyStm.WriteLine(Fi.Host.UniqueId);
                                                bTrovatoHost = true;
                                            }
                                        }

                                        if (!bTrovatoHost)
                                            MyStm.WriteLine("");
                                    }

                                    if ((Elem.PhaseCreated != null) && !string.IsNullOrEmpty(Elem.PhaseCreated.UniqueId))
                                    {
                                        MyStm.WriteLine(Elem.PhaseCreated.UniqueId);
                                    }
                                    else MyStm.WriteLine("");

                                    if ((Elem.PhaseDemolished != null) && !string.IsNullOrEmpty(Elem.PhaseDemolished.UniqueId))
                                    {
                                        MyStm.WriteLine(Elem.PhaseDemolished.UniqueId);
                                    }
                                    else MyStm.WriteLine("");

                                    foreach (RevitPropInfo2 Param in ParametriMosaico)
                                    {
                                        MyStm.WriteLine("1");
                                        MyStm.WriteLine(Param.strPName);
                                        string strValore = Convert.ToString(Param.objPValue);
                                        strValore = strValore.Replace(",", ".");
                                        MyStm.WriteLine((Param.objPValue == null) ? "" : strValore);
                                    }
                                    MyStm.WriteLine("0");

                                    // Istanza
                                    MyStm.WriteLine("");
                                    MyStm.WriteLine("");
                                    MyStm.WriteLine("");
                                    MyStm.WriteLine("");

                                    // Tipo
                                    MyStm.WriteLine(IdVal_Work);

                                    // Rende la segnalazione indipendente dalla lingua....
                                    string element_name2 = "";
                                    if (!string.IsNullOrEmpty(IdVal_Work))
                                    {
                                        Autodesk.Revit.DB.Element etype = CSGlobals.ActiveDocument.get_Element(IdVal_Work);

                                        if (etype != null)
                                        {
                                            element_name2 = etype.Name;
                                            if ((element_name2.Length <= 0) || (element_name2.CompareTo("???") == 0))
                                                element_name2 = "";
                                        }
                                    }

                                    MyStm.WriteLine(element_name2);

                                    // Four empty lines stand in for the type data to keep the
                                    // record aligned.
                                    MyStm.WriteLine("");
                                    MyStm.WriteLine("");
                                    MyStm.WriteLine("");
                                    MyStm.WriteLine("");
                                }
                            }
                        }
                        // This "0" ends the list of element records. Each record begins with "1".
                        MyStm.WriteLine("0");
                        // The writer must be closed before the server opens the same file. The
                        // Dispose in the finally block runs again after this, and a second Dispose
                        // on the writer does nothing.
                        MyStm.Close();

                        // The server is called only when at least one element was written. A file
                        // holding only levels, phases and the closing "0" is never sent.
                        if (WriteTitle)
                        {
                            uint nErrorFP = 0;

                            try
                            {
                                CSGlobals.RL._ReviServer.AssignDataToElems(CSCmdAssocia._strFileName, ref nErrorFP);
                            }
                            catch (Exception e)
                            {
                                // If the server call throws, nothing is read back and the command
                                // fails with its message.
                                System.Diagnostics.Trace.Assert(false, e.Message);
                                throw;
                            }

                            // Only code 1 means the server rewrote the file with type ids to
                            // apply. Codes 0, 2 and 3 skip the read-back, and any other value is
                            // ignored as well.
                            switch (nErrorFP)
                            {
                                case 0:
                                    break;

                                case 2:
                                    break;

                                case 3:
                                    break;

                                case 1:
                                    StreamReader MyStmRead = new StreamReader(CSCmdAssocia._strFileName, System.Text.Encoding.Default);
                                    try
                                    {
                                        bool __doreset = false;
                                        while (!MyStmRead.EndOfStream)
                                        {
                                            string strLine = MyStmRead.ReadLine();

                                            // Each record that starts with "1" is read as four
                                            // lines: the element unique id, the type id to write
                                            // into it, then the id to write into the paired
                                            // element and that element's unique id. The record
                                            // format must stay in step with what the server writes
                                            // back after it rewrites the file.
                                            if (strLine == "1")
                                            {
                                                strLine = MyStmRead.ReadLine();
                                                string ElmIdVal = strLine;
                                                strLine = MyStmRead.ReadLine();
                                                string ElmIdType = strLine;
                                                strLine = MyStmRead.ReadLine();
                                                string IdVal_L = strLine;
                                                strLine = MyStmRead.ReadLine();
                                                string IdVal_P = strLine;
                                                Dictionary<string, Boolean> _DocUniqueId_IdTypeDone = new Dictionary<string, Boolean>();
                                                // Pass 0 handles the paired element (IdVal_P gets
                                                // IdVal_L) and pass 1 handles the element itself
                                                // (ElmIdVal gets ElmIdType). The dictionary stops
                                                // the same unique id from being written twice when
                                                // both ids in a record point to one element.
                                                for (int i = 0; i < 2; i++)
                                                {
                                                    string _DocUniqueId_Id;
                                                    string docIdType;
                                                    if (i == 0)
                                                    {
                                                        _DocUniqueId_Id = IdVal_P;
                                                        docIdType = IdVal_L;
                                                    }
                                                    else
                                                    {
                                                        _DocUniqueId_Id = ElmIdVal;
                                                        docIdType = ElmIdType;
                                                    }

                                                    if (!string.IsNullOrEmpty(_DocUniqueId_Id))
                                                    {
                                                        if (!_DocUniqueId_IdTypeDone.ContainsKey(_DocUniqueId_Id))
                                                        {
                                                            Autodesk.Revit.DB.Element _RevitElem = CSGlobals.ActiveDocument.get_Element(_DocUniqueId_Id);
                                                            if (_RevitElem != null)
                                                            {
                                                                Autodesk.Revit.DB.Parameter _TipoPar;

                                                                // The bool tells GetMosaicoParameters which of the
                                                                // two passes is running (true on pass 0), so that it
                                                                // returns the matching parameter.
                                                                if (CSGlobals.GetMosaicoParameters(_RevitElem, out _TipoPar, new bool?(i == 0)))
                                                                {
                                                                    string A_s = _TipoPar.AsString();
                                                                    // A null or empty current value counts as "", so an
                                                                    // empty id sent back for an unset parameter does not
                                                                    // trigger a write.
                                                                    bool _DoSet = (string.IsNullOrEmpty(A_s) ? "" : A_s) != docIdType;
                                                                    if (_DoSet)
                                                                    {
                                                                        _TipoPar.Set(docIdType);
                                                                        // Once a full reset is pending, dropping single
                                                                        // entries from the cache is pointless, because the
                                                                        // whole document cache is rebuilt after the loop.
                                                                        if (!__doreset)
                                                                        {
                                                                            // A change on pass 0 drops only that element from
                                                                            // the cache. A change on pass 1 marks the whole
                                                                            // document cache for a rebuild.
                                                                            if(i < 1)
                                                                                Cache.SetCachedElem(CSGlobals.ActiveDocument, _RevitElem, null);
                                                                            else
                                                                                __doreset = true;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            _DocUniqueId_IdTypeDone.Add(_DocUniqueId_Id, true);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        MyStmRead.Close();

                                        // The cache is rebuilt only after the reader has finished,
                                        // so that no cache lookup in the loop sees a half-cleared
                                        // cache.
                                        if (__doreset)
                                        {
                                            CSGlobals.RL._Cache.RemoveCacheDoc(CSGlobals.ActiveDocument);
                                            Cache = CSGlobals.RL._Cache.GetOrCreateCachedDoc(CSGlobals.ActiveDocument);
                                        }

                                        retCode = Result.Succeeded;
                                    }
                                    finally
                                    {
                                        if (MyStmRead != null)
                                            ((IDisposable)MyStmRead).Dispose();
                                    }
                                    break;
                            }
                        }
                    }
                    finally
                    {
                        if (MyStm != null)
                            ((IDisposable)MyStm).Dispose();
                    }
                }
            }
            catch (System.Exception e)
            {
                message = e.Message;
                retCode = Result.Failed;
            }

            // The document is regenerated and auto-joined after every run that was not cancelled,
            // including failed runs, because the automatic transaction commits whatever parameter
            // writes were made.
            if ((retCode != Result.Cancelled) && (CSGlobals.ActiveDocument != null))
            {
                CSGlobals.ActiveDocument.Regenerate();
                CSGlobals.ActiveDocument.AutoJoinElements();
            }

            return retCode;
        }

        public bool IsCommandAvailable(UIApplication applicationData,Autodesk.Revit.DB.CategorySet selectedCategories)
        {
            // The command is enabled only when a document is open and at least one element is selected.
            if (applicationData.ActiveUIDocument == null)
                return false;
            Autodesk.Revit.UI.Selection.Selection selectedElements = applicationData.ActiveUIDocument.Selection;

            return (selectedElements.Elements.Size >= 1);
        }
    }
}
