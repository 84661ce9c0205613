using System;
using System.IO;
using System.Xml;

namespace DataBaseManager.Dataset
{
    /// <summary>
    /// Reads and writes the XML config file (WrenchConfig.xml): sections under the root, each
    /// holding its keys as elements whose text is the value.
    /// </summary>
    public static class Manager
    {
        /// <summary>
        /// Reads a key of a section. A missing file, section or key leaves rsValue as it was.
        /// </summary>
        /// <returns>int: 1 Success -1 Failure</returns>
        public static int ReadData(string vsSection, string vsKey, ref string rsValue, string vsPath, ref string rsErr)
        {
            try
            {
                XmlDocument oDoc = new XmlDocument();
                oDoc.Load(vsPath);
                XmlNode oKey = oDoc.DocumentElement.SelectSingleNode(vsSection + "/" + vsKey);
                if (oKey == null)
                {
                    rsErr = "Key " + vsSection + "/" + vsKey + " not found in " + vsPath;
                    return -1;
                }
                rsValue = oKey.InnerText;
                return 1;
            }
            catch (Exception oEx)
            {
                rsErr = oEx.Message;
                return -1;
            }
        }

        /// <summary>
        /// Writes a key of a section, creating the file, the section and the key where they are
        /// missing and keeping the rest.
        /// </summary>
        /// <returns>int: 1 Success -1 Failure</returns>
        public static int WriteData(string vsSection, string vsKey, string vsValue, string vsPath, ref string rsErr)
        {
            try
            {
                XmlDocument oDoc = new XmlDocument();
                if (File.Exists(vsPath))
                    oDoc.Load(vsPath);
                else
                    oDoc.AppendChild(oDoc.CreateElement("CONFIGURATION"));
                XmlNode oSection = oDoc.DocumentElement.SelectSingleNode(vsSection);
                if (oSection == null)
                    oSection = oDoc.DocumentElement.AppendChild(oDoc.CreateElement(vsSection));
                XmlNode oKey = oSection.SelectSingleNode(vsKey);
                if (oKey == null)
                    oKey = oSection.AppendChild(oDoc.CreateElement(vsKey));
                oKey.InnerText = vsValue;
                oDoc.Save(vsPath);
                return 1;
            }
            catch (Exception oEx)
            {
                rsErr = oEx.Message;
                return -1;
            }
        }
    }
}
