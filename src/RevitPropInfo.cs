using System;
/**
 * RevitPropInfo - Class for storing information on one property
 */
namespace ReviLink2k11n
{
    /// <summary>
    /// Holds one named value whose runtime type decides whether it can be summed.
    /// </summary>
    public class RevitPropInfo
    {
        public string strPName;   //Property Name
        public object objPValue;   //Property value
        /**
     * default constructor
     */
        public RevitPropInfo()
        {
            objPValue = null;
            strPName = "";
        }
        /**
     * Sets the prop info
     */
        public void SetPropInfo(string sPName)
        {
            strPName = sPName;
        }
        /**
     * Constructor. Sets the property data
     */
        public RevitPropInfo(string sPName, string sVal)
        {
            SetPropInfo(sPName);
            objPValue = sVal;
        }
        /**
     * Constructor. Sets the property data
     */
        public RevitPropInfo(string sPName, double dVal)
        {
            SetPropInfo(sPName);
            objPValue = dVal;
        }
        /**
     * Constructor. Sets the property data
     */
        public RevitPropInfo(string sPName, int nVal)
        {
            SetPropInfo(sPName);
            objPValue = nVal;
        }
        /**
     * Constructor. Sets the property data
     */
        public RevitPropInfo(string sPName, bool bVal)
        {
            SetPropInfo(sPName);
            objPValue = bVal;
        }

        /**
     * Checks if the property can be added to another property (actually means is the Revit Info an integer or a number)
     */
        public bool CanAggregate()
        {
            if (objPValue != null)
            {
                // Only boxed double and int values count as numeric, so a float, long or decimal
                // value is left out of any total.
                if (objPValue is Double || objPValue is Int32)
                {
                    return true;
                }
            }
            return false;
        }
        /**
     * Increse property by a certain value
     */
        public void IncreaseWith(double objVal)
        {
            // Strings, flags and null values are left unchanged without any error, so callers can
            // sum across mixed properties.
            if (CanAggregate())
            {
                if (objPValue is Double)
                {
                    // The boxed value is unboxed, added to and boxed again because a boxed value
                    // cannot be changed in place.
                    Double d = (Double)objPValue;
                    d += objVal;
                    objPValue = d;
                    return;
                }
                else if (objPValue is Int32)
                {
                    Int32 n = (Int32)objPValue;
                    // Convert.ToInt32 rounds to the nearest even integer, so 2.5 adds 2 and 3.5
                    // adds 4, and an int property never becomes a double.
                    n += Convert.ToInt32(objVal);
                    objPValue = n;
                    return;
                }
            }
            return;
        }
        /**
     * Add an amount
     */
        public void Add(Int32 objVal)
        {
            if (CanAggregate())
            {
                if (objPValue is Double)
                {
                    Double d = (Double)objPValue;
                    d += objVal;
                    objPValue = d;
                    return;
                }
                else if (objPValue is Int32)
                {
                    Int32 n = (Int32)objPValue;
                    // Int32 addition wraps on overflow in an unchecked context, for example
                    // int.MaxValue plus 1 gives int.MinValue.
                    n += objVal;
                    objPValue = n;
                    return;
                }
            }
            return;
        }
    }
}
