/**
 * RevitPropInfo2 - Class for storing a property name and its value
 */
namespace ReviLink2k11n
{
    /// <summary>
    /// Keeps a name with any value; unlike RevitPropInfo it offers no summing, so the value type is
    /// never checked.
    /// </summary>
    public class RevitPropInfo2
    {
        public string strPName;   //Property Name
        public object objPValue;   //Property value
        /**
     * default constructor
     */
        public RevitPropInfo2()
        {
            strPName = "";
            objPValue = null;
        }
        /**
     * Constructor that sets the values
     */
        public RevitPropInfo2(string strName, object obj)
        {
            strPName = strName;
            objPValue = obj;
        }

    }
}
