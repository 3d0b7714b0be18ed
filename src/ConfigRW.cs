using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using System.Xml;

namespace EBL
{
    /// <summary>
    /// Static helpers for the registry key HKEY_LOCAL_MACHINE\Software\EBL, for config.xml beside
    /// the executable, and for shortcut files.
    /// </summary>
    class ConfigRW
    {
        internal const string userRoot = "HKEY_LOCAL_MACHINE\\Software";
        internal const string subkey = "EBL";

        /// <summary>
        /// Fixed once when the type loads: config.xml in the folder of the running module.
        /// </summary>
        private static string xmlpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + @"config.xml";
        internal const string keyName = userRoot + "\\" + subkey;
        private const int MaxPath = 260;
        /// <summary>
        /// Set only on failure by writeValue and writeValueXML and never cleared, so it can hold an
        /// older error after a later success.
        /// </summary>
        public static string lastError;

        [DllImport("coredll")]
        internal static extern int SHGetSpecialFolderPath(IntPtr hwndOwner, StringBuilder lpszPath, int nFolder, int fCreate); 
        /// <summary>
        /// Gets the executed directory of the program 
        /// </summary>
        public static string getAppPath()
        {
            return System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        }
        public static string GetFolderPath(Environment.SpecialFolder folder)
        {
            StringBuilder builder = new StringBuilder(MaxPath);

            // A zero return means failure and is turned into an exception.
            if (!Convert.ToBoolean(SHGetSpecialFolderPath(IntPtr.Zero, builder, (int)folder, 0)))
                throw new Exception("Cannot get folder path!");

            return builder.ToString();
        }
      
        /// <summary>
        /// Writes a shortcut as one text line: a length, then '#', then the command. Returns false
        /// on any failure, including a null destination or shortCut.
        /// </summary>
        public static bool CreateLink(string destination, string shortCut, string parameters)
        {

            try
            {

                bool IsDestinationHasSpaces = false;
                destination = destination.Trim();
                if (destination.IndexOf(' ') > -1)
                    IsDestinationHasSpaces = true;



                string linkContents = destination;

                // The length is counted before quoting and always includes one for the separating
                // space. For example, "\Storage Card\EBL.exe" (21) with "-q" (2) gives 24, and the
                // line reads 24#"\Storage Card\EBL.exe" -q.
                int length = destination.Length + (parameters != null ? parameters.Length : 0) + 1;


                // Paths containing a space are quoted so the parameters stay separate from the
                // path.
                if (IsDestinationHasSpaces)
                {
                    linkContents = "\"" + linkContents + "\"";
                }
                if (parameters != null && parameters.Length > 0)
                {
                    linkContents = linkContents + " " + parameters;
                }

                // FileMode.Create replaces an existing shortcut.
                FileStream fs = new FileStream(shortCut, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                StreamWriter sw = new StreamWriter(fs);

                sw.WriteLine(length.ToString() + "#" + linkContents);
                sw.Close();
                fs.Close();
            }
            catch
            {
                return false;
            }
            return true;
        }
        public static void deleteShortcut(String path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        /// <summary>
        /// Writes a registery value.
        /// </summary>
        /// <param name="key">name of the key to read/write</param>
        /// <param name="value">value to store in the key</param>
        /// <returns>true on success false otherwise </returns>
        public static bool writeValue(String key, String value)
        {
            try
            {
                // SetValue creates the key if needed and stores the value as a string.
                Registry.SetValue(keyName, key, value);
                return true;
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Reads the value in the registry key
        /// </summary>
        /// <param name="val">name of the storage key</param>
        /// <returns>value stored in the key</returns>
        public static string readValue(String val)
        {
            // Returns null when the key or value is missing. A non-string value makes the cast
            // throw.
            return (String)Registry.GetValue(keyName, val, null);
        }

        #region XML
        /// <summary>
        /// Write a value to the XML store. 
        /// </summary>
        /// <param name="key">key name</param>
        /// <param name="value">value</param>
        /// <returns></returns>
        public static bool writeValueXML(string key, String value)
        {
            // Any failure, such as a missing file or element, is reported as false with the
            // message in lastError.
            try
            {
                SetXmlConfigValue(key, value);
                return true;
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Unlike writeValueXML, failures here reach the caller as exceptions.
        /// </summary>
        public static String readValueXML(String val)
        {
            return GetXmlConfigValue(val);
        }



        public static String GetXmlConfigValue(string sNodeName)
        {
            String sResult = "";

            XmlDocument xDoc = null;
            XmlNodeList xNodeList = null;
            XmlNode xNode = null;
            XmlNode xChildNode = null;

            xDoc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched.
            xDoc.XmlResolver = null;

            try
            {
                // Open the XML file
                xDoc.Load(xmlpath);

                // Get the node list matching the name
                xNodeList = xDoc.GetElementsByTagName(sNodeName);

                // Get the FIRST element in the node list collection
                xNode = xNodeList.Item(0);

                // Get the first child node of the requested node
                // My XML config files only have one child node but this could be modified
                // to recursively build a semi-colon delimited list if more than one child node exists
                xChildNode = xNode.ChildNodes[0];

                // Retrieve the actual value we are looking for
                sResult = xChildNode.InnerText;

            }
            catch (Exception Ex)
            {
                throw Ex;
            }

            return sResult;
        }

        /// <summary>
        /// Rewrites the text of the first child of the first matching element and saves the whole
        /// file. It never creates a missing element and always returns "".
        /// </summary>
        public static String SetXmlConfigValue(string sNodeName, String sValue)
        {
            String sResult = "";

            XmlDocument xDoc = null;
            XmlNodeList xNodeList = null;
            XmlNode xNode = null;
            XmlNode xChildNode = null;

            xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            try
            {
                // Open the XML file
                xDoc.Load(xmlpath);

                // Get the node list matching the name
                xNodeList = xDoc.GetElementsByTagName(sNodeName);

                // Get the FIRST element in the node list collection
                xNode = xNodeList.Item(0);

                // Get the first child node of the requested node
                xChildNode = xNode.ChildNodes[0];

                // Replace this inner text with the new value
                xChildNode.InnerText = sValue;

                // Save the file with the new data in it
                xDoc.Save(xmlpath);
            }
            catch (Exception Ex)
            {
                throw Ex;
            }

            return sResult;
        }
        #endregion
    }
}
