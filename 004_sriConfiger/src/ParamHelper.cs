namespace sriConfiger
{
    /// <summary>
    /// Read access to a module's XML parameter file by path ("A/B/C", each segment a child's Name
    /// attribute or element name below the Configuration root), on top of XMLHelper.
    /// </summary>
    public class ParamHelper
    {
        private XMLHelper mXMLHelper = new XMLHelper();

        public bool OnLoadConfig(string configFilePathName)
        {
            return mXMLHelper.LoadConfig(configFilePathName);
        }

        public bool GetParam(string paramPath, string paramName, out string paramValue)
        {
            paramValue = "";
            if (!mXMLHelper.IsHasAttribute(paramPath, paramName))
            {
                return false;
            }
            return mXMLHelper.GetAttribute(paramPath, paramName, out paramValue);
        }

        public bool GetParamAsInt(string paramPath, string paramName, out int paramValue)
        {
            paramValue = 0;
            return GetParam(paramPath, paramName, out string value) && int.TryParse(value, out paramValue);
        }

        public bool GetParamSubCount(string paramPath, out int subCount)
        {
            return mXMLHelper.GetSubNodeCount(paramPath, out subCount);
        }

        public bool GetParamSubName(string paramPath, int index, out string subName)
        {
            return mXMLHelper.GetSubNodeName(paramPath, index, out subName);
        }

        public bool GetParamSubParam(string paramPath, int index, string paramName, out string paramValue)
        {
            return mXMLHelper.GetSubNodeParam(paramPath, index, paramName, out paramValue);
        }
    }
}
