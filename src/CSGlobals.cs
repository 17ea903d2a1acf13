/*
 * Holds static state and helpers for code that runs with the Revit API. Static properties keep the
 * application, UI application, UI document, active document, selection and add-in object, so any
 * caller can reach them once they have been assigned. GetTipoElemento turns an element's exact
 * runtime type name into a TipoElemento code. That code drives IsTipoElementoAssociable and
 * decides whether GetMosaicoParameters consults the element cache. Other helpers read family and
 * category names, convert material areas and volumes to metric units, parse numbers without
 * throwing, and keep three parameter names in a registry key under LocalMachine, with fixed
 * defaults used when the key is missing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Winforms = System.Windows.Forms;

namespace ReviLink2k11n
{
    /// <summary>
    /// Every member is static, so the class works as one process-wide store plus a set of stateless
    /// helpers; the static fields below are its only shared state.
    /// </summary>
    public sealed class CSGlobals
    {
        /// <summary>
        /// These backing fields start as null and change only through the matching property
        /// setters, with no locking or checks; a getter read before its setter has run returns
        /// null.
        /// </summary>
        private static UIApplication _UIRevitApp = null;
        private static Autodesk.Revit.ApplicationServices.Application _RevitApp = null;
        private static Autodesk.Revit.UI.Selection.Selection _SelectedSet = null;
        private static UIDocument _UIDocument = null;
        private static CSReviLink _ReviLink = null;
        private static Document _DocumActive = null;
        private static UIControlledApplication _UIControlledApp = null;

        /// <summary>
        /// Members have no explicit values, so each one's integer follows declaration order. Adding
        /// or moving a member renumbers every later one, which matters wherever codes are stored or
        /// compared as integers.
        /// </summary>
        public enum TipoElemento
        {
            /// <summary>
            /// TEUnknow is the result GetTipoElemento falls back to when an element's runtime type
            /// name matches no case; the other members are chosen there by exact type name.
            /// </summary>
            TEUnknow, TEElement, TEAADL, TEAADS, TEASFM, TEAS, TEBA, TELINA, TERADA, TEBP, TEBS, TEBC, TECE, TECEGF, TECEGFB, TECEGFE, TECEGFF, TECEGFR, TECEGFS, 
            TECEGFSB, TECEGC, TECONE, TECONEEC, TECONEDC, TECONEPC, TEDC, TECURE, TECURECBP, TECUREDC, TECUREDCDA, TECUREDCDE, TECUREDCDL, TECUREDCDNS, TECUREMC, 
            TECUREMCMA, TECUREMCME, TECUREMCMHS, TECUREMCML, TECUREMCMNS, TECUREARC, TECURESC, TEDESO, TED, TEDSD, TEDIVS, TEECTCRB, TEECTCRBCTR, TEECTCRBCR, 
            TEEEDFD, TEEELC, TEEPSSI, TEEPST, TEET, TEETBST, TEETDT, TEETDTSDT, TEETDST, TEETIT, TEETTRT, TEETVT, TEETWMT, TEETWT, TEETGT, TEETHOA, TEETHOACFT, TEETHOACST, 
            TEETHOAFT, TEETHOAHST, TEETHOAHSTFT, TEETHOAHSTGT, TEETHOAHSTSET, TEETHOART, TEETHOAWT, TEETIO, TEETIOFS, TEETIOFSAST, TEETIOFSRTT, TEETIOFSATT, TEETIOFSSTT, TEETIOFSMT, 
            TEETIOFSPT, TEETIOFSTT, TEETLATAS, TEETLATASGT, TEETLATASLT, TEETLATASTET, TEETLATASTETTNT, TEETMEPBC, TEETMEPCT, TEETMEPCTCTT, TEETMEPCTCT, 
            TEETMEPCTDT, TEETMEPCTFDT, TEETMEPCTFPT, TEETMEPCTPT, TEETMTT, TEETFT, TEETPCT, TEETPMT, TEETPST, TEETSL, TEETART, TEETLTB, TEETLTBALT, TEETLTBLLT, TEETLTBPLT, 
            TEETPRT, TEETRBT, TEETRCT, TEETRHT, TEETRS, TEETSCT, TEETTP, TEE, TEER, TEEA, TEES, TEENCT, TEENCTRT, TEENCTAT, TEENCTST, TEFB, TEFBF, TEFP, TEFE, TEFEPFE, 
            TEGS, TEG, TEGRP, TEHO, TEHOCAF, TEHOCF, TEHOCGL, TEHOCSB, TEHOCSBCS, TEHOEW, TEHOFW, TEHOF, TEHOHS, TEHOHSF, TEHOHSG, TEHOHSSE, TEHOMEPC,
            TEHOMEPCCTCB, TEHOMEPCCTCBCT, TEHOMEPCCTCBC, TEHOMEPCD, TEHOMEPCFD, TEHOMEPCFP, TEHOMEPCP, TEHORB, TEHORBER, TEHORBFPR, TEHOW,
            TEII, TEIT, TEI, TEIFI, TEIFIAS, TEIFIM, TEIFIP, TEIPRJL, TEL, TELP, TEM, TEMMC, TEMMG, TEMMO, TEMMS, TEMMW, TEZ, TEMEPS, TEMEPSES, TEMEPSMS, TEMEPSPS,
            TEMT, TEO, TEP, TEPRNTS, TEPRJI, TEPRJU, TEPRJL, TEREFPL, TEREFPO, TESKTB, TESKTBP3D, TESKTBS, TESKTP, TESAR, TESL, TESLAL, TESLLL, TESLPL, TESLCA, TESLCO, 
            TESLN, TESLU, TESPR, TESR, TESTRU, TESASS, TETE, TETETN, TETS, TEV, TEVTV, TEVTVPSV, TEVV3D, TEVVD, TEVVP, TEVVSE, TEVVSH, TEVSS
        };

        /// <summary>
        /// These Italian labels mean element, category, level, construction phase and demolition
        /// phase. They are static fields that are neither const nor readonly, so an assignment
        /// anywhere changes them for the whole process.
        /// </summary>
        public static string PREFIX_ELE = "Elemento: ";
        public static string PREFIX_CAT = "Categoria: ";
        public static string PREFIX_LIV = "Livello: ";
        public static string PREFIX_FCO = "Fase costruzione: ";
        public static string PREFIX_FDE = "Fase demolizione: ";

        /// <summary>
        /// Each property only stores or returns its backing field with no validation, so assigning
        /// null is accepted and simply clears the stored reference.
        /// </summary>
        public static CSReviLink RL
        {
            set { _ReviLink = value; }
            get { return _ReviLink; }
        }
        public static UIControlledApplication UIControlledApp
        {
            set { _UIControlledApp = value; }
            get { return _UIControlledApp; }
        }
        public static UIApplication UIRevitApp
        {
            set { _UIRevitApp = value; }
            get { return _UIRevitApp; }
        }
        public static Document ActiveDocument
        {
            set { _DocumActive = value; }
            get { return _DocumActive; }
        }
        public static Autodesk.Revit.ApplicationServices.Application RevitApp
        {
            set { _RevitApp = value; }
            get { return _RevitApp; }
        }
        public static Autodesk.Revit.UI.Selection.Selection RevitSel
        {
            set { _SelectedSet = value; }
            get { return _SelectedSet; }
        }
        public static UIDocument UIRevitDoc
        {
            set { _UIDocument = value; }
            get { return _UIDocument; }
        }

        /// <summary>
        /// Returns the element's family built-in parameter as a string; a null element gives the
        /// empty string.
        /// </summary>
        public static string GetFamilyName(Element Elem)
        {
            string strRes = "";
            if (Elem != null)
            {
                // ELEM_FAMILY_PARAM is looked up by built-in id, so the result does not depend on
                // the display language of the parameter name.
                BuiltInParameter pFamObj = BuiltInParameter.ELEM_FAMILY_PARAM;
                try //provo se ok metodo 1.. verific a se oggetto ha elem famiglia-simbolo
                {
                    Parameter famParam;
                    // If the element has no such parameter, famParam is null and AsString throws;
                    // the empty catch then leaves strRes as "", so callers get "" rather than an
                    // exception.
                    famParam = Elem.get_Parameter(pFamObj);
                    strRes = famParam.AsString();
                }
                catch (System.Exception) 
                { 
                }
            }
            return strRes;
        }

        /// <summary>
        /// Builds the full category path from the outermost parent down to ctg, joined by " - ". A
        /// null category returns "".
        /// </summary>
        public static string GetCategoryName(Category ctg)
        {
            string strName = "";
            // Walks up through Parent until it is null. For example, a subcategory "Cut" whose
            // parent is "Walls" first gives "Cut", then "Walls - Cut".
            while (ctg != null)
            {
                // Each parent's name is inserted at the front, so the outermost ancestor ends up
                // first; the first pass has nothing to prefix, so no separator is added.
                if (strName.Length > 0)
                    strName = strName.Insert(0, ctg.Name + " - ");
                else
                    strName = ctg.Name;
                ctg = ctg.Parent;
            }
            return strName;
        }

        #region quelle di Mosaico
        /// <summary>
        /// Rewrites strArtInfo in place. Every occurrence of a parameter name in double quotes is
        /// replaced by that parameter's value, applied in list order.
        /// </summary>
        public static void ProcessArtsFormule(ref string strArtInfo, List<RevitPropInfo2> ParamArray)
        {
            System.Globalization.CultureInfo culInfo = new System.Globalization.CultureInfo("it-IT");
            string strReplace; string replaceWith;
            foreach (RevitPropInfo2 revParam in ParamArray)
            {
                // The search key includes the quotes. With strPName = Lunghezza, only the text
                // "Lunghezza" in quotes matches; the bare word Lunghezza is left alone.
                strReplace = string.Format("\"{0}\"", revParam.strPName);
                // A parameter with a null value still replaces its quoted name, with the empty
                // string, so the quoted name disappears from the text.
                replaceWith = "";
                if (revParam.objPValue != null)
                {
                    replaceWith = revParam.objPValue.ToString();
                    // ToString uses the current culture, so a decimal value may come out with a
                    // comma. Each comma becomes the two characters backslash and d; for example
                    // 2,5 becomes 2\d5.
                    replaceWith = replaceWith.Replace(",", "\\d");
                }
                // Replacements run one after another on the updated text, so a value that itself
                // contains a later parameter's quoted name would also be replaced.
                strArtInfo = strArtInfo.Replace(strReplace, replaceWith);
            }
        }

        /// <summary>
        /// Converts a string to int, returning 0 instead of throwing on bad input.
        /// </summary>
        public static int ParseStringToInt(string strVal)
        {
            int iVal = 0;
            try
            {
                // Convert.ToInt32 returns 0 for null and throws for text such as "abc", "3.5" or
                // values beyond the int range. The catch turns all of those into 0, so a real 0
                // cannot be told apart from a failed parse.
                iVal = Convert.ToInt32(strVal);
            }
            catch (System.Exception)
            { 
            }
            return iVal;
        }
        /// <summary>
        /// Converts a string to double using en-US number rules and returns 0.0 on null or
        /// unparsable input.
        /// </summary>
        public static double ParseStringToDouble(string strVal)
        {
            double dVal = 0.0;
            // The fixed en-US format means the period is always the decimal separator, whatever
            // the machine's culture. A comma is read as a group separator, so "1,234.5" gives
            // 1234.5.
            System.Globalization.CultureInfo culInfo = new System.Globalization.CultureInfo("en-US", false);
            System.Globalization.NumberFormatInfo numInfo = culInfo.NumberFormat;
            try
            {
                // Values that fail to parse, such as "abc", throw here and are swallowed, leaving
                // dVal at 0.0.
                dVal = Convert.ToDouble(strVal, numInfo);
            }
            catch (System.Exception) 
            { 
            }
            return dVal;
        }

        /// <summary>
        /// Opens the named subkey; opened for writing, it is created if it does not exist. A
        /// created key is always writable. The method returns null when the parent is null, the
        /// name is empty, or the key is missing and only to be read. strKey must not be null.
        /// </summary>
        private static Microsoft.Win32.RegistryKey OpenOrCreateRegKey(Microsoft.Win32.RegistryKey Parent, string strKey, bool bToWrite)
        {
            Microsoft.Win32.RegistryKey Child = null;
            if (Parent != null && strKey.Length > 0)
            {
                Child = Parent.OpenSubKey(strKey, bToWrite);
                if (Child == null && bToWrite)
                {
                    Child = Parent.CreateSubKey(strKey);
                }
            }
            return Child;
        }

        //registry item name
        private const string _RegOpzFName = "ParamFamilyName";
        private const string _RegOpzEName = "ParamElementName";
        private const string _RegOpzECosto = "ParamElementCosto";

        /// <summary>
        /// Fills the three ref strings with parameter names read from the registry. They are first
        /// set to the defaults Descrizione, Commenti and Costo.
        /// </summary>
        public static bool GetConfigParam(ref string strFamilyName, ref string strElementName, ref string strCosto)
        {
            // The defaults are assigned before any registry access, so every early exit and every
            // exception leaves these values (or whichever ones were overwritten before the
            // exception) in the caller's variables.
            strFamilyName = "Descrizione";
            strElementName = "Commenti";
            strCosto = "Costo";
            try
            {
                // The keys under LocalMachine are only opened for reading, so no rights beyond
                // a user's are needed; a missing key is not created and leaves the defaults.
                using (Microsoft.Win32.RegistryKey sk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software", false))
                {
                    if (sk != null)
                    {
                        // Each level is opened read-only through OpenOrCreateRegKey, which returns
                        // null for a missing key instead of creating it; any missing level skips
                        // the rest and the method returns false with the defaults.
                        using (Microsoft.Win32.RegistryKey sk1 = OpenOrCreateRegKey(sk, @"Fentetor Corp", false))
                        if (sk1 != null)
                        {
                            using (Microsoft.Win32.RegistryKey sk2 = OpenOrCreateRegKey(sk1, @"ReviLink", false))
                            if (sk2 != null)
                            {
                                using (Microsoft.Win32.RegistryKey sk3 = OpenOrCreateRegKey(sk2, @"Opzioni", false))
                                if (sk3 != null)
                                {
                                    // Each value is read separately, so a single missing name
                                    // keeps its default while the others are still taken from the
                                    // registry.
                                    object objVal = sk3.GetValue(_RegOpzFName);
                                    if (objVal != null && objVal is string)
                                        strFamilyName = (string) objVal;
                                    
                                    objVal = sk3.GetValue(_RegOpzEName);
                                    // These two values are cast directly to string. A value stored
                                    // with another registry type throws here and ends up in the
                                    // catch below.
                                    if (objVal != null)
                                        strElementName = (string)objVal;
                                    objVal = sk3.GetValue(_RegOpzECosto);
                                    if (objVal != null)
                                        strCosto = (string)objVal;
                                    // The method returns true once the deepest key has been
                                    // opened, even if none of the three values was present; the
                                    // using blocks close all opened keys on the way out.
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception during the read shows a task dialog with its message, then falls
                // through to return false.
                TaskDialog tskDlg = new TaskDialog("Configurazione Mosaico");
                tskDlg.MainInstruction = "Configurazione Mosaico";
                tskDlg.MainContent = "Si è verificato un errore durante il salvataggio nel registro:\r\n" + ex.Message;
                tskDlg.Show();
            }
            return false;
        }

        /// <summary>
        /// Stores the three names as string values under the same key chain that GetConfigParam
        /// reads.
        /// </summary>
        public static bool SetConfigParam(string strFamilyName, string strElementName, string strCosto)
        {
            try
            {
                // Opening LocalMachine Software for writing needs write access to that hive. When
                // access is denied the call throws and the catch shows the dialog and returns
                // false.
                using (Microsoft.Win32.RegistryKey sk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software", true))
                {
                    if (sk != null)
                    {
                        // With bToWrite true, OpenOrCreateRegKey creates any missing level, so the
                        // first successful save builds the whole key path.
                        using (Microsoft.Win32.RegistryKey sk1 = OpenOrCreateRegKey(sk, @"Fentetor Corp", true))
                        if (sk1 != null)
                        {
                            using (Microsoft.Win32.RegistryKey sk2 = OpenOrCreateRegKey(sk1, @"ReviLink", true))
                            if (sk2 != null)
                            {
                                using (Microsoft.Win32.RegistryKey sk3 = OpenOrCreateRegKey(sk2, @"Opzioni", true))
                                if (sk3 != null)
                                {
                                    // The values are written one at a time. If a later SetValue
                                    // throws, for example on a null argument, the earlier values
                                    // stay written and the method still returns false.
                                    sk3.SetValue(_RegOpzFName, strFamilyName);
                                    sk3.SetValue(_RegOpzEName, strElementName);
                                    sk3.SetValue(_RegOpzECosto, strCosto);
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                TaskDialog tskDlg = new TaskDialog("Configurazione Mosaico");
                tskDlg.MainInstruction = "Configurazione Mosaico";
                tskDlg.MainContent = "Si è verificato un errore durante il salvataggio nel registro:\r\n" + ex.Message;
                tskDlg.Show();
            }
            return false;
        }

        /// <summary>
        /// Appends strToAdd to strResult on a new CRLF line, except that a null or empty strResult
        /// is replaced outright, so no leading blank line appears.
        /// </summary>
        public static void AppendCrFfString(ref string strResult, string strToAdd)
        {
            // For example, "" plus "a" gives "a", and then "a" plus "b" gives "a" CR LF "b". An
            // empty strToAdd still adds the line break.
            if (string.IsNullOrEmpty(strResult))
                strResult = strToAdd;
            else
                strResult = strResult + "\r\n" + strToAdd;
        }

        /// <summary>
        /// Looks up a cached parameter for an element, but only for certain host type codes. In
        /// every other case it returns false and MosParam stays null.
        /// </summary>
        public static bool GetMosaicoParameters(Element Elm, out Parameter MosParam, bool? IsElement)
        {
            bool res = false;
            MosParam = null;
            if (Elm != null)
            {
                // The code comes from an exact runtime type name match, so a subclass gets its own
                // code. A FasciaType, for example, yields TEETHOAHSTFT and not TEETHOAHST.
                TipoElemento tElm = GetTipoElemento(Elm);
                // Only these seven codes go on to the cache lookup: the base host-attributes type
                // plus the continuous footing, curtain system, floor, hosted sweep, roof and wall
                // type codes.
                if (tElm == TipoElemento.TEETHOACFT || tElm == TipoElemento.TEETHOACST || tElm == TipoElemento.TEETHOAFT ||
                    tElm == TipoElemento.TEETHOAHST || tElm == TipoElemento.TEETHOART || tElm == TipoElemento.TEETHOAWT || tElm == TipoElemento.TEETHOA)
                {
                    // The element's parameter set and the IsElement flag are passed unchanged to
                    // the cache, whose result becomes this method's return value together with
                    // MosParam.
                    res = CSCache.CSElemCache.GetMosaicoParameter(Elm.Parameters, out MosParam, IsElement);
                }
            }
            return res;
        }
        #endregion

        /// <summary>
        /// Reports whether elements with the given code may be associated. It returns false for the
        /// 53 codes listed in the switch and true for every other code, including TEUnknow and
        /// TEElement.
        /// </summary>
        public static bool IsTipoElementoAssociable(TipoElemento ElemTipo)
        {
            // There is no default case, so an unlisted code falls out of the switch to the final
            // return true. A new enum member is treated as associable unless a case is added here.
            switch (ElemTipo)
            {
                case TipoElemento.TEAS:
                case TipoElemento.TEEEDFD:
                case TipoElemento.TEEELC:
                case TipoElemento.TEEPST:
                case TipoElemento.TEET:
                case TipoElemento.TEETBST:
                case TipoElemento.TEETDT:
                case TipoElemento.TEETDTSDT:
                case TipoElemento.TEETDST:
                case TipoElemento.TEETIT:
                case TipoElemento.TEETTRT:
                case TipoElemento.TEETVT:
                case TipoElemento.TEETWMT:
                case TipoElemento.TEETWT:
                case TipoElemento.TEETHOACFT:
                case TipoElemento.TEETHOACST:
                case TipoElemento.TEETHOAFT:
                case TipoElemento.TEETLATAS:
                case TipoElemento.TEETLATASGT:
                case TipoElemento.TEETLATASLT:
                case TipoElemento.TEETLATASTET:
                case TipoElemento.TEETLATASTETTNT:
                case TipoElemento.TEETMEPBC:
                case TipoElemento.TEETMTT:
                case TipoElemento.TEETFT:
                case TipoElemento.TEETPCT:
                case TipoElemento.TEETPMT:
                case TipoElemento.TEETPST:
                case TipoElemento.TEETSL:
                case TipoElemento.TEETRCT:
                case TipoElemento.TEETSCT:
                case TipoElemento.TEETTP:
                case TipoElemento.TEFBF:
                case TipoElemento.TEFP:
                case TipoElemento.TEFEPFE:
                case TipoElemento.TEGS:
                case TipoElemento.TEIPRJL:
                case TipoElemento.TEL:
                case TipoElemento.TELP:
                case TipoElemento.TEMMO:
                case TipoElemento.TEZ:
                case TipoElemento.TEP:
                case TipoElemento.TEPRJI:
                case TipoElemento.TEPRJU:
                case TipoElemento.TESKTBS:
                case TipoElemento.TESKTP:
                case TipoElemento.TESLCA:
                case TipoElemento.TESLN:
                case TipoElemento.TESASS:
                case TipoElemento.TEV:
                case TipoElemento.TEVV3D:
                case TipoElemento.TEVVP:
                case TipoElemento.TEVVSE:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Maps an element to a TipoElemento by comparing the full name of its runtime type with
        /// fixed strings. Elmm must not be null, because GetType on a null reference throws.
        /// </summary>
        public static TipoElemento GetTipoElemento(Element Elmm)
        {
            TipoElemento TpElmm = TipoElemento.TEUnknow;

            // The full name includes the namespace, so types are matched by namespace as well. For
            // example, a Room is reported as "Autodesk.Revit.DB.Architecture.Room" and maps to
            // TEER.
            String sTpElmm = Elmm.GetType().FullName;
            // The match is exact and ignores inheritance. A type whose name is not listed,
            // including a class derived from a listed one, leaves the result at TEUnknow rather
            // than the code of its base type.
            switch (sTpElmm)
            {
                // Only an object whose runtime type is exactly Element lands here; every derived
                // element type has to match its own case.
                case "Autodesk.Revit.DB.Element":
                    TpElmm = TipoElemento.TEElement;
                    break;
                case "Autodesk.Revit.DB.Analysis.AnalysisDisplayLegend":
                    TpElmm = TipoElemento.TEAADL;
                    break;
                case "Autodesk.Revit.DB.Analysis.AnalysisDisplayStyle":
                    TpElmm = TipoElemento.TEAADS;
                    break;
                case "Autodesk.Revit.DB.Analysis.SpatialFieldManager":
                    TpElmm = TipoElemento.TEASFM;
                    break;
                case "Autodesk.Revit.DB.AreaScheme":
                    TpElmm = TipoElemento.TEAS;
                    break;
                case "Autodesk.Revit.DB.BaseArray":
                    TpElmm = TipoElemento.TEBA;
                    break;
                case "Autodesk.Revit.DB.LinearArray":
                    TpElmm = TipoElemento.TELINA;
                    break;
                case "Autodesk.Revit.DB.RadialArray":
                    TpElmm = TipoElemento.TERADA;
                    break;
                case "Autodesk.Revit.DB.BasePoint":
                    TpElmm = TipoElemento.TEBP;
                    break;
                case "Autodesk.Revit.DB.BeamSystem":
                    TpElmm = TipoElemento.TEBS;
                    break;
                case "Autodesk.Revit.DB.BoundaryConditions":
                    TpElmm = TipoElemento.TEBC;
                    break;
                case "Autodesk.Revit.DB.CombinableElement":
                    TpElmm = TipoElemento.TECE;
                    break;
                case "Autodesk.Revit.DB.GenericForm":
                    TpElmm = TipoElemento.TECEGF;
                    break;
                case "Autodesk.Revit.DB.Blend":
                    TpElmm = TipoElemento.TECEGFB;
                    break;
                case "Autodesk.Revit.DB.Extrusion":
                    TpElmm = TipoElemento.TECEGFE;
                    break;
                case "Autodesk.Revit.DB.Form":
                    TpElmm = TipoElemento.TECEGFF;
                    break;
                case "Autodesk.Revit.DB.Revolution":
                    TpElmm = TipoElemento.TECEGFR;
                    break;
                case "Autodesk.Revit.DB.Sweep":
                    TpElmm = TipoElemento.TECEGFS;
                    break;
                case "Autodesk.Revit.DB.SweptBlend":
                    TpElmm = TipoElemento.TECEGFSB;
                    break;
                case "Autodesk.Revit.DB.GeomCombination":
                    TpElmm = TipoElemento.TECEGC;
                    break;
                case "Autodesk.Revit.DB.ConnectorElement":
                    TpElmm = TipoElemento.TECONE;
                    break;
                case "Autodesk.Revit.DB.Electrical.ElectricalConnector":
                    TpElmm = TipoElemento.TECONEEC;
                    break;
                case "Autodesk.Revit.DB.Mechanical.DuctConnector":
                    TpElmm = TipoElemento.TECONEDC;
                    break;
                case "Autodesk.Revit.DB.Plumbing.PipeConnector":
                    TpElmm = TipoElemento.TECONEPC;
                    break;
                case "Autodesk.Revit.DB.Control":
                    TpElmm = TipoElemento.TEDC;
                    break;
                case "Autodesk.Revit.DB.CurveElement":
                    TpElmm = TipoElemento.TECURE;
                    break;
                case "Autodesk.Revit.DB.CurveByPoints":
                    TpElmm = TipoElemento.TECURECBP;
                    break;
                case "Autodesk.Revit.DB.DetailCurve":
                    TpElmm = TipoElemento.TECUREDC;
                    break;
                case "Autodesk.Revit.DB.DetailArc":
                    TpElmm = TipoElemento.TECUREDCDA;
                    break;
                case "Autodesk.Revit.DB.DetailEllipse":
                    TpElmm = TipoElemento.TECUREDCDE;
                    break;
                case "Autodesk.Revit.DB.DetailLine":
                    TpElmm = TipoElemento.TECUREDCDL;
                    break;
                case "Autodesk.Revit.DB.DetailNurbSpline":
                    TpElmm = TipoElemento.TECUREDCDNS;
                    break;
                case "Autodesk.Revit.DB.ModelCurve":
                    TpElmm = TipoElemento.TECUREMC;
                    break;
                case "Autodesk.Revit.DB.ModelArc":
                    TpElmm = TipoElemento.TECUREMCMA;
                    break;
                case "Autodesk.Revit.DB.ModelEllipse":
                    TpElmm = TipoElemento.TECUREMCME;
                    break;
                case "Autodesk.Revit.DB.ModelHermiteSpline":
                    TpElmm = TipoElemento.TECUREMCMHS;
                    break;
                case "Autodesk.Revit.DB.ModelLine":
                    TpElmm = TipoElemento.TECUREMCML;
                    break;
                case "Autodesk.Revit.DB.ModelNurbSpline":
                    TpElmm = TipoElemento.TECUREMCMNS;
                    break;
                case "Autodesk.Revit.DB.Structure.AreaReinforcementCurve":
                    TpElmm = TipoElemento.TECUREARC;
                    break;
                case "Autodesk.Revit.DB.SymbolicCurve":
                    TpElmm = TipoElemento.TECURESC;
                    break;
                case "Autodesk.Revit.DB.DesignOption":
                    TpElmm = TipoElemento.TEDESO;
                    break;
                case "Autodesk.Revit.DB.Dimension":
                    TpElmm = TipoElemento.TED;
                    break;
                case "Autodesk.Revit.DB.SpotDimension":
                    TpElmm = TipoElemento.TEDSD;
                    break;
                case "Autodesk.Revit.DB.DividedSurface":
                    TpElmm = TipoElemento.TEDIVS;
                    break;
                case "Autodesk.Revit.DB.Electrical.CableTrayConduitRunBase":
                    TpElmm = TipoElemento.TEECTCRB;
                    break;
                case "Autodesk.Revit.DB.Electrical.CableTrayRun":
                    TpElmm = TipoElemento.TEECTCRBCTR;
                    break;
                case "Autodesk.Revit.DB.Electrical.ConduitRun":
                    TpElmm = TipoElemento.TEECTCRBCR;
                    break;
                case "Autodesk.Revit.DB.Electrical.ElectricalDemandFactorDefinition":
                    TpElmm = TipoElemento.TEEEDFD;
                    break;
                case "Autodesk.Revit.DB.Electrical.ElectricalLoadClassification":
                    TpElmm = TipoElemento.TEEELC;
                    break;
                case "Autodesk.Revit.DB.Electrical.PanelScheduleSheetInstance":
                    TpElmm = TipoElemento.TEEPSSI;
                    break;
                case "Autodesk.Revit.DB.Electrical.PanelScheduleTemplate":
                    TpElmm = TipoElemento.TEEPST;
                    break;
                // Base classes such as ElementType, HostObjAttributes and FamilySymbol have their
                // own cases. They match only when the object's runtime type is that exact class,
                // not for its subclasses.
                case "Autodesk.Revit.DB.ElementType":
                    TpElmm = TipoElemento.TEET;
                    break;
                case "Autodesk.Revit.DB.BeamSystemType":
                    TpElmm = TipoElemento.TEETBST;
                    break;
                case "Autodesk.Revit.DB.DimensionType":
                    TpElmm = TipoElemento.TEETDT;
                    break;
                case "Autodesk.Revit.DB.SpotDimensionType":
                    TpElmm = TipoElemento.TEETDTSDT;
                    break;
                case "Autodesk.Revit.DB.Electrical.DistributionSysType":
                    TpElmm = TipoElemento.TEETDST;
                    break;
                case "Autodesk.Revit.DB.Electrical.InsulationType":
                    TpElmm = TipoElemento.TEETIT;
                    break;
                case "Autodesk.Revit.DB.Electrical.TemperatureRatingType":
                    TpElmm = TipoElemento.TEETTRT;
                    break;
                case "Autodesk.Revit.DB.Electrical.VoltageType":
                    TpElmm = TipoElemento.TEETVT;
                    break;
                case "Autodesk.Revit.DB.Electrical.WireMaterialType":
                    TpElmm = TipoElemento.TEETWMT;
                    break;
                case "Autodesk.Revit.DB.Electrical.WireType":
                    TpElmm = TipoElemento.TEETWT;
                    break;
                case "Autodesk.Revit.DB.GroupType":
                    TpElmm = TipoElemento.TEETGT;
                    break;
                // The host-attributes codes from here to WallType are the ones
                // GetMosaicoParameters compares against. Changing their mapping changes which
                // elements reach the cache lookup.
                case "Autodesk.Revit.DB.HostObjAttributes":
                    TpElmm = TipoElemento.TEETHOA;
                    break;
                case "Autodesk.Revit.DB.ContFootingType":
                    TpElmm = TipoElemento.TEETHOACFT;
                    break;
                case "Autodesk.Revit.DB.CurtainSystemType":
                    TpElmm = TipoElemento.TEETHOACST;
                    break;
                case "Autodesk.Revit.DB.FloorType":
                    TpElmm = TipoElemento.TEETHOAFT;
                    break;
                case "Autodesk.Revit.DB.HostedSweepType":
                    TpElmm = TipoElemento.TEETHOAHST;
                    break;
                case "Autodesk.Revit.DB.Architecture.FasciaType":
                    TpElmm = TipoElemento.TEETHOAHSTFT;
                    break;
                case "Autodesk.Revit.DB.Architecture.GutterType":
                    TpElmm = TipoElemento.TEETHOAHSTGT;
                    break;
                case "Autodesk.Revit.DB.SlabEdgeType":
                    TpElmm = TipoElemento.TEETHOAHSTSET;
                    break;
                case "Autodesk.Revit.DB.RoofType":
                    TpElmm = TipoElemento.TEETHOART;
                    break;
                case "Autodesk.Revit.DB.WallType":
                    TpElmm = TipoElemento.TEETHOAWT;
                    break;
                case "Autodesk.Revit.DB.InsertableObject":
                    TpElmm = TipoElemento.TEETIO;
                    break;
                case "Autodesk.Revit.DB.FamilySymbol":
                    TpElmm = TipoElemento.TEETIOFS;
                    break;
                case "Autodesk.Revit.DB.AnnotationSymbolType":
                    TpElmm = TipoElemento.TEETIOFSAST;
                    break;
                case "Autodesk.Revit.DB.Architecture.RoomTagType":
                    TpElmm = TipoElemento.TEETIOFSRTT;
                    break;
                case "Autodesk.Revit.DB.AreaTagType":
                    TpElmm = TipoElemento.TEETIOFSATT;
                    break;
                case "Autodesk.Revit.DB.Mechanical.SpaceTagType":
                    TpElmm = TipoElemento.TEETIOFSSTT;
                    break;
                case "Autodesk.Revit.DB.MullionType":
                    TpElmm = TipoElemento.TEETIOFSMT;
                    break;
                case "Autodesk.Revit.DB.PanelType":
                    TpElmm = TipoElemento.TEETIOFSPT;
                    break;
                case "Autodesk.Revit.DB.Structure.TrussType":
                    TpElmm = TipoElemento.TEETIOFSTT;
                    break;
                case "Autodesk.Revit.DB.LineAndTextAttrSymbol":
                    TpElmm = TipoElemento.TEETLATAS;
                    break;
                case "Autodesk.Revit.DB.GridType":
                    TpElmm = TipoElemento.TEETLATASGT;
                    break;
                case "Autodesk.Revit.DB.LevelType":
                    TpElmm = TipoElemento.TEETLATASLT;
                    break;
                case "Autodesk.Revit.DB.TextElementType":
                    TpElmm = TipoElemento.TEETLATASTET;
                    break;
                case "Autodesk.Revit.DB.TextNoteType":
                    TpElmm = TipoElemento.TEETLATASTETTNT;
                    break;
                case "Autodesk.Revit.DB.Mechanical.MEPBuildingConstruction":
                    TpElmm = TipoElemento.TEETMEPBC;
                    break;
                case "Autodesk.Revit.DB.MEPCurveType":
                    TpElmm = TipoElemento.TEETMEPCT;
                    break;
                case "Autodesk.Revit.DB.Electrical.CableTrayType":
                    TpElmm = TipoElemento.TEETMEPCTCTT;
                    break;
                case "Autodesk.Revit.DB.Electrical.ConduitType":
                    TpElmm = TipoElemento.TEETMEPCTCT;
                    break;
                case "Autodesk.Revit.DB.Mechanical.DuctType":
                    TpElmm = TipoElemento.TEETMEPCTDT;
                    break;
                case "Autodesk.Revit.DB.Mechanical.FlexDuctType":
                    TpElmm = TipoElemento.TEETMEPCTFDT;
                    break;
                case "Autodesk.Revit.DB.Plumbing.FlexPipeType":
                    TpElmm = TipoElemento.TEETMEPCTFPT;
                    break;
                case "Autodesk.Revit.DB.Plumbing.PipeType":
                    TpElmm = TipoElemento.TEETMEPCTPT;
                    break;
                case "Autodesk.Revit.DB.ModelTextType":
                    TpElmm = TipoElemento.TEETMTT;
                    break;
                case "Autodesk.Revit.DB.Plumbing.FluidType":
                    TpElmm = TipoElemento.TEETFT;
                    break;
                case "Autodesk.Revit.DB.Plumbing.PipeConnectionType":
                    TpElmm = TipoElemento.TEETPCT;
                    break;
                case "Autodesk.Revit.DB.Plumbing.PipeMaterialType":
                    TpElmm = TipoElemento.TEETPMT;
                    break;
                case "Autodesk.Revit.DB.Plumbing.PipeScheduleType":
                    TpElmm = TipoElemento.TEETPST;
                    break;
                case "Autodesk.Revit.DB.SiteLocation":
                    TpElmm = TipoElemento.TEETSL;
                    break;
                case "Autodesk.Revit.DB.Structure.AreaReinforcementType":
                    TpElmm = TipoElemento.TEETART;
                    break;
                case "Autodesk.Revit.DB.Structure.LoadTypeBase":
                    TpElmm = TipoElemento.TEETLTB;
                    break;
                case "Autodesk.Revit.DB.Structure.AreaLoadType":
                    TpElmm = TipoElemento.TEETLTBALT;
                    break;
                case "Autodesk.Revit.DB.Structure.LineLoadType":
                    TpElmm = TipoElemento.TEETLTBLLT;
                    break;
                case "Autodesk.Revit.DB.Structure.PointLoadType":
                    TpElmm = TipoElemento.TEETLTBPLT;
                    break;
                case "Autodesk.Revit.DB.Structure.PathReinforcementType":
                    TpElmm = TipoElemento.TEETPRT;
                    break;
                case "Autodesk.Revit.DB.Structure.RebarBarType":
                    TpElmm = TipoElemento.TEETRBT;
                    break;
                case "Autodesk.Revit.DB.Structure.RebarCoverType":
                    TpElmm = TipoElemento.TEETRCT;
                    break;
                case "Autodesk.Revit.DB.Structure.RebarHookType":
                    TpElmm = TipoElemento.TEETRHT;
                    break;
                case "Autodesk.Revit.DB.Structure.RebarShape":
                    TpElmm = TipoElemento.TEETRS;
                    break;
                case "Autodesk.Revit.DB.Structure.StructuralConnectionType":
                    TpElmm = TipoElemento.TEETSCT;
                    break;
                case "Autodesk.Revit.DB.TilePattern":
                    TpElmm = TipoElemento.TEETTP;
                    break;
                case "Autodesk.Revit.DB.Enclosure":
                    TpElmm = TipoElemento.TEE;
                    break;
                case "Autodesk.Revit.DB.Architecture.Room":
                    TpElmm = TipoElemento.TEER;
                    break;
                case "Autodesk.Revit.DB.Area":
                    TpElmm = TipoElemento.TEEA;
                    break;
                case "Autodesk.Revit.DB.Mechanical.Space":
                    TpElmm = TipoElemento.TEES;
                    break;
                case "Autodesk.Revit.DB.EnclosureTag":
                    TpElmm = TipoElemento.TEENCT;
                    break;
                case "Autodesk.Revit.DB.Architecture.RoomTag":
                    TpElmm = TipoElemento.TEENCTRT;
                    break;
                case "Autodesk.Revit.DB.AreaTag":
                    TpElmm = TipoElemento.TEENCTAT;
                    break;
                case "Autodesk.Revit.DB.Mechanical.SpaceTag":
                    TpElmm = TipoElemento.TEENCTST;
                    break;
                case "Autodesk.Revit.DB.FamilyBase":
                    TpElmm = TipoElemento.TEFB;
                    break;
                case "Autodesk.Revit.DB.Family":
                    TpElmm = TipoElemento.TEFBF;
                    break;
                case "Autodesk.Revit.DB.FillPattern":
                    TpElmm = TipoElemento.TEFP;
                    break;
                case "Autodesk.Revit.DB.FilterElement":
                    TpElmm = TipoElemento.TEFE;
                    break;
                case "Autodesk.Revit.DB.ParameterFilterElement":
                    TpElmm = TipoElemento.TEFEPFE;
                    break;
                case "Autodesk.Revit.DB.GraphicsStyle":
                    TpElmm = TipoElemento.TEGS;
                    break;
                case "Autodesk.Revit.DB.Grid":
                    TpElmm = TipoElemento.TEG;
                    break;
                case "Autodesk.Revit.DB.Group":
                    TpElmm = TipoElemento.TEGRP;
                    break;
                case "Autodesk.Revit.DB.HostObject":
                    TpElmm = TipoElemento.TEHO;
                    break;
                case "Autodesk.Revit.DB.CeilingAndFloor":
                    TpElmm = TipoElemento.TEHOCAF;
                    break;
                case "Autodesk.Revit.DB.ContFooting":
                    TpElmm = TipoElemento.TEHOCF;
                    break;
                case "Autodesk.Revit.DB.CurtainGridLine":
                    TpElmm = TipoElemento.TEHOCGL;
                    break;
                case "Autodesk.Revit.DB.CurtainSystemBase":
                    TpElmm = TipoElemento.TEHOCSB;
                    break;
                case "Autodesk.Revit.DB.CurtainSystem":
                    TpElmm = TipoElemento.TEHOCSBCS;
                    break;
                case "Autodesk.Revit.DB.Electrical.Wire":
                    TpElmm = TipoElemento.TEHOEW;
                    break;
                case "Autodesk.Revit.DB.FaceWall":
                    TpElmm = TipoElemento.TEHOFW;
                    break;
                case "Autodesk.Revit.DB.Floor":
                    TpElmm = TipoElemento.TEHOF;
                    break;
                case "Autodesk.Revit.DB.HostedSweep":
                    TpElmm = TipoElemento.TEHOHS;
                    break;
                case "Autodesk.Revit.DB.Architecture.Fascia":
                    TpElmm = TipoElemento.TEHOHSF;
                    break;
                case "Autodesk.Revit.DB.Architecture.Gutter":
                    TpElmm = TipoElemento.TEHOHSG;
                    break;
                case "Autodesk.Revit.DB.SlabEdge":
                    TpElmm = TipoElemento.TEHOHSSE;
                    break;
                case "Autodesk.Revit.DB.MEPCurve":
                    TpElmm = TipoElemento.TEHOMEPC;
                    break;
                case "Autodesk.Revit.DB.Electrical.CableTrayConduitBase":
                    TpElmm = TipoElemento.TEHOMEPCCTCB;
                    break;
                case "Autodesk.Revit.DB.Electrical.CableTray":
                    TpElmm = TipoElemento.TEHOMEPCCTCBCT;
                    break;
                case "Autodesk.Revit.DB.Electrical.Conduit":
                    TpElmm = TipoElemento.TEHOMEPCCTCBC;
                    break;
                case "Autodesk.Revit.DB.Mechanical.Duct":
                    TpElmm = TipoElemento.TEHOMEPCD;
                    break;
                case "Autodesk.Revit.DB.Mechanical.FlexDuct":
                    TpElmm = TipoElemento.TEHOMEPCFD;
                    break;
                case "Autodesk.Revit.DB.Plumbing.FlexPipe":
                    TpElmm = TipoElemento.TEHOMEPCFP;
                    break;
                case "Autodesk.Revit.DB.Plumbing.Pipe":
                    TpElmm = TipoElemento.TEHOMEPCP;
                    break;
                case "Autodesk.Revit.DB.RoofBase":
                    TpElmm = TipoElemento.TEHORB;
                    break;
                case "Autodesk.Revit.DB.ExtrusionRoof":
                    TpElmm = TipoElemento.TEHORBER;
                    break;
                case "Autodesk.Revit.DB.FootPrintRoof":
                    TpElmm = TipoElemento.TEHORBFPR;
                    break;
                case "Autodesk.Revit.DB.Wall":
                    TpElmm = TipoElemento.TEHOW;
                    break;
                case "Autodesk.Revit.DB.ImportInstance":
                    TpElmm = TipoElemento.TEII;
                    break;
                case "Autodesk.Revit.DB.IndependentTag":
                    TpElmm = TipoElemento.TEIT;
                    break;
                case "Autodesk.Revit.DB.Instance":
                    TpElmm = TipoElemento.TEI;
                    break;
                // A FamilyInstance maps to TEIFI; GetRootFamily below works on the same kind of
                // object.
                case "Autodesk.Revit.DB.FamilyInstance":
                    TpElmm = TipoElemento.TEIFI;
                    break;
                case "Autodesk.Revit.DB.AnnotationSymbol":
                    TpElmm = TipoElemento.TEIFIAS;
                    break;
                case "Autodesk.Revit.DB.Mullion":
                    TpElmm = TipoElemento.TEIFIM;
                    break;
                case "Autodesk.Revit.DB.Panel":
                    TpElmm = TipoElemento.TEIFIP;
                    break;
                case "Autodesk.Revit.DB.ProjectLocation":
                    TpElmm = TipoElemento.TEIPRJL;
                    break;
                case "Autodesk.Revit.DB.Level":
                    TpElmm = TipoElemento.TEL;
                    break;
                case "Autodesk.Revit.DB.LinePattern":
                    TpElmm = TipoElemento.TELP;
                    break;
                case "Autodesk.Revit.DB.Material":
                    TpElmm = TipoElemento.TEM;
                    break;
                case "Autodesk.Revit.DB.MaterialConcrete":
                    TpElmm = TipoElemento.TEMMC;
                    break;
                case "Autodesk.Revit.DB.MaterialGeneric":
                    TpElmm = TipoElemento.TEMMG;
                    break;
                case "Autodesk.Revit.DB.MaterialOther":
                    TpElmm = TipoElemento.TEMMO;
                    break;
                case "Autodesk.Revit.DB.MaterialSteel":
                    TpElmm = TipoElemento.TEMMS;
                    break;
                case "Autodesk.Revit.DB.MaterialWood":
                    TpElmm = TipoElemento.TEMMW;
                    break;
                case "Autodesk.Revit.DB.Mechanical.Zone":
                    TpElmm = TipoElemento.TEZ;
                    break;
                case "Autodesk.Revit.DB.MEPSystem":
                    TpElmm = TipoElemento.TEMEPS;
                    break;
                case "Autodesk.Revit.DB.Electrical.ElectricalSystem":
                    TpElmm = TipoElemento.TEMEPSES;
                    break;
                case "Autodesk.Revit.DB.Mechanical.MechanicalSystem":
                    TpElmm = TipoElemento.TEMEPSMS;
                    break;
                case "Autodesk.Revit.DB.Plumbing.PipingSystem":
                    TpElmm = TipoElemento.TEMEPSPS;
                    break;
                case "Autodesk.Revit.DB.ModelText":
                    TpElmm = TipoElemento.TEMT;
                    break;
                case "Autodesk.Revit.DB.Opening":
                    TpElmm = TipoElemento.TEO;
                    break;
                case "Autodesk.Revit.DB.Phase":
                    TpElmm = TipoElemento.TEP;
                    break;
                case "Autodesk.Revit.DB.PrintSetting":
                    TpElmm = TipoElemento.TEPRNTS;
                    break;
                case "Autodesk.Revit.DB.ProjectInfo":
                    TpElmm = TipoElemento.TEPRJI;
                    break;
                case "Autodesk.Revit.DB.ProjectUnit":
                    TpElmm = TipoElemento.TEPRJU;
                    break;
                case "Autodesk.Revit.DB.PropertyLine":
                    TpElmm = TipoElemento.TEPRJL;
                    break;
                case "Autodesk.Revit.DB.ReferencePlane":
                    TpElmm = TipoElemento.TEREFPL;
                    break;
                case "Autodesk.Revit.DB.ReferencePoint":
                    TpElmm = TipoElemento.TEREFPO;
                    break;
                case "Autodesk.Revit.DB.SketchBase":
                    TpElmm = TipoElemento.TESKTB;
                    break;
                case "Autodesk.Revit.DB.Path3d":
                    TpElmm = TipoElemento.TESKTBP3D;
                    break;
                case "Autodesk.Revit.DB.Sketch":
                    TpElmm = TipoElemento.TESKTBS;
                    break;
                case "Autodesk.Revit.DB.SketchPlane":
                    TpElmm = TipoElemento.TESKTP;
                    break;
                case "Autodesk.Revit.DB.Structure.AreaReinforcement":
                    TpElmm = TipoElemento.TESAR;
                    break;
                case "Autodesk.Revit.DB.Structure.LoadBase":
                    TpElmm = TipoElemento.TESL;
                    break;
                case "Autodesk.Revit.DB.Structure.AreaLoad":
                    TpElmm = TipoElemento.TESLAL;
                    break;
                case "Autodesk.Revit.DB.Structure.LineLoad":
                    TpElmm = TipoElemento.TESLLL;
                    break;
                case "Autodesk.Revit.DB.Structure.PointLoad":
                    TpElmm = TipoElemento.TESLPL;
                    break;
                case "Autodesk.Revit.DB.Structure.LoadCase":
                    TpElmm = TipoElemento.TESLCA;
                    break;
                case "Autodesk.Revit.DB.Structure.LoadCombination":
                    TpElmm = TipoElemento.TESLCO;
                    break;
                case "Autodesk.Revit.DB.Structure.LoadNature":
                    TpElmm = TipoElemento.TESLN;
                    break;
                case "Autodesk.Revit.DB.Structure.LoadUsage":
                    TpElmm = TipoElemento.TESLU;
                    break;
                case "Autodesk.Revit.DB.Structure.PathReinforcement":
                    TpElmm = TipoElemento.TESPR;
                    break;
                case "Autodesk.Revit.DB.Structure.Rebar":
                    TpElmm = TipoElemento.TESR;
                    break;
                case "Autodesk.Revit.DB.Structure.Truss":
                    TpElmm = TipoElemento.TESTRU;
                    break;
                case "Autodesk.Revit.DB.SunAndShadowSettings":
                    TpElmm = TipoElemento.TESASS;
                    break;
                case "Autodesk.Revit.DB.TextElement":
                    TpElmm = TipoElemento.TETE;
                    break;
                case "Autodesk.Revit.DB.TextNote":
                    TpElmm = TipoElemento.TETETN;
                    break;
                case "Autodesk.Revit.DB.TopographySurface":
                    TpElmm = TipoElemento.TETS;
                    break;
                // A plain View maps to TEV, while ViewPlan, ViewSection and View3D get their own
                // codes; IsTipoElementoAssociable treats several of these separately.
                case "Autodesk.Revit.DB.View":
                    TpElmm = TipoElemento.TEV;
                    break;
                case "Autodesk.Revit.DB.TableView":
                    TpElmm = TipoElemento.TEVTV;
                    break;
                case "Autodesk.Revit.DB.Electrical.PanelScheduleView":
                    TpElmm = TipoElemento.TEVTVPSV;
                    break;
                case "Autodesk.Revit.DB.View3D":
                    TpElmm = TipoElemento.TEVV3D;
                    break;
                case "Autodesk.Revit.DB.ViewDrafting":
                    TpElmm = TipoElemento.TEVVD;
                    break;
                case "Autodesk.Revit.DB.ViewPlan":
                    TpElmm = TipoElemento.TEVVP;
                    break;
                case "Autodesk.Revit.DB.ViewSection":
                    TpElmm = TipoElemento.TEVVSE;
                    break;
                case "Autodesk.Revit.DB.ViewSheet":
                    TpElmm = TipoElemento.TEVVSH;
                    break;
                case "Autodesk.Revit.DB.ViewSheetSet":
                    TpElmm = TipoElemento.TEVSS;
                    break;
            }

            // The value defaults to TEUnknow, so an unmatched type still returns a valid enum
            // member and never throws.
            return TpElmm;
        }

        //ritorna tipo famiglia d istanza caricata non a progetto
        public static FamilySymbol GetRootFamily (ref FamilyInstance FInst)
        {
            // This stays null when the instance has no symbol or an empty name, and also when an
            // exception occurs before the symbol is assigned.
            FamilySymbol FSym = null;
            try
            {
                // The instance's name is the key for the search. The ref parameter is only read
                // here and is never reassigned.
                String strIstName = FInst.Name;
                if (FInst.Symbol != null && strIstName != string.Empty)
                {
                    // The instance's own symbol is the fallback result. It is returned unchanged
                    // if no sibling symbol has a matching name.
                    FSym = FInst.Symbol;
                    if (FSym.Family != null && FSym.Family.Symbols != null)
                    {
                        // Iterates the symbols of the symbol's family and picks the first one
                        // whose Name equals the instance name. The break ends the search at the
                        // first match.
                        FamilySymbolSetIterator sym_iter = FSym.Family.Symbols.ForwardIterator();
                        while (sym_iter.MoveNext())
                        {
                            Element symEl = sym_iter.Current as Element;
                            if (symEl != null && symEl.Name == strIstName)
                            {
                                // The match is converted with as, so an element of another type
                                // would set FSym to null rather than throw.
                                FSym = symEl as FamilySymbol;
                                break; 
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {}
            return FSym;
        }

        /// <summary>
        /// Adds one area entry and one volume entry per material of the element to the caller's
        /// list, converted to metric units. The list is only appended to, never cleared.
        /// </summary>
        public static void GetMaterialsAreaVolumeAttribData(Element Elem, ref List<RevitPropInfo2> ParamElemArray)
        {
            // Elem and ParamElemArray must not be null. The ref modifier is not needed to append,
            // since the list object itself is changed.
            foreach (Material mat in Elem.Materials)
            {
                double dA = Elem.GetMaterialArea(mat);
                double dV = Elem.GetMaterialVolume(mat);

                // Zero values are skipped, so a material with no area or no volume produces no
                // entry for that quantity rather than a 0 entry.
                if (dA != 0)
                {
                    // Revit returns areas in square feet; multiplying by 0.3048 squared gives
                    // square metres. For example, 10 sq ft becomes about 0.929 m².
                    dA *= 0.0929030400;//pow (0.3048, 2);
                    // Entries are named after the material with the suffix ".Area" or ".Volume",
                    // so two materials with the same name produce entries with the same name.
                    RevitPropInfo2 pArea = new RevitPropInfo2(mat.Name + ".Area", dA);
                    ParamElemArray.Add(pArea);
                }
                if (dV != 0)
                {
                    // Volumes come in cubic feet; multiplying by 0.3048 cubed gives cubic metres.
                    // For example, 100 cu ft becomes about 2.83 m³.
                    dV *= 0.028316846592;//pow (0.3048, 3);
                    RevitPropInfo2 pVolume = new RevitPropInfo2(mat.Name + ".Volume", dV);
                    ParamElemArray.Add(pVolume);
                }
            }
        }
    }
}
