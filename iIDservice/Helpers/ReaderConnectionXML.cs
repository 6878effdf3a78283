/*
 * Keeps the reader connection settings in an XML file inside a fixed subfolder of the user's
 * application-data folder, shared through the static ReaderConnectionParams dictionary. The static
 * constructor resolves the paths and creates the folder. GetDocument writes a file of defaults
 * when none exists and then loads it. LoadXmlContents rebuilds the dictionary from the file,
 * joining PortPrefix and PortNumber into one PortPath entry. WriteXmlContents copies the
 * dictionary back onto the matching elements and saves the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace iIDservice.Helpers
{
    /// <summary>
    /// Defines an interface to the XML file that holds the last used interface settings to connect to the reader.
    /// This means that when the app is used within the runtime, it retreives the last used connection configuration from this class.
    /// When the app is terminated, it serializes the currently used configuration.
    /// When the app starts up, it attempts to initialize the reader based on this serialized file.
    /// </summary>
    public class ReaderConnectionXML
    {
        private static readonly string _AppDataPath;
        private static readonly string _AppDataPathMss;
        private static readonly string _filePathAndName;

        /// <summary>
        /// Serializes the necessary connection parameters to initialize a connection to an sydaRel reader.
        /// </summary>
        internal static Dictionary<string, object> ReaderConnectionParams { get; set; } = new Dictionary<string, object>();

        static ReaderConnectionXML()
        {
            // DoNotVerify returns the folder path without checking that it exists, so the
            // subfolder is created explicitly below.
            _AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            _AppDataPathMss = Path.Combine(_AppDataPath, "CALTATRA");
            _filePathAndName = Path.Combine(_AppDataPathMss, "ReaderConnection.xml");
            try
            {
                // A failure here is only logged; later file access then fails, and GetDocument
                // returns an empty document.
                Directory.CreateDirectory(_AppDataPathMss);
            }
            catch
            {
                Tracer.Instance.LogMessage(Tracer.Log_Type.WARNING, "Exception creating APPDATA directory");
                Console.WriteLine("\tException creating directory!...");
            }
        }

        /// <summary>
        /// Reads the connection settings from the previously saved configuration.
        /// </summary>
        internal static void LoadXmlContents()
        {
            // Clearing first lets the method run again: Dictionary.Add throws on a key that is
            // already present, including "PortPath" below.
            ReaderConnectionParams.Clear();
            XmlDocument doc = GetDocument();
            XmlNodeList xmlNodeList = doc.SelectNodes("/ReaderConnectionSettings/*");

            string fullPortPath = "";
            foreach (XmlNode node in xmlNodeList)
            {
                try
                {
                    switch (node.Name)
                    {
                        case "PortPrefix":
                            // The prefix is put in front of whatever is already collected, so the
                            // element order does not matter; the defaults "COM" and "1" give
                            // "COM1" either way.
                            fullPortPath = node.InnerXml + fullPortPath;
                            continue;
                        case "PortNumber":
                            int portNumberInt = Convert.ToInt32(node.InnerXml);
                            // A negative number adds nothing, so the -1 written by
                            // WriteXmlContents makes the stored prefix the whole path, e.g.
                            // "/dev/ttyUSB0".
                            if (portNumberInt >= 0)
                                fullPortPath += portNumberInt.ToString();
                            continue;
                        case "PortType":
                        case "InterfaceType":
                        case "ProtocolType":
                            // A non-numeric value or a repeated element name throws here; the
                            // empty catch skips that element, so its key is simply missing.
                            int propertyIntValue = Convert.ToInt32(node.InnerXml);
                            ReaderConnectionParams.Add(node.Name, propertyIntValue);
                            continue;
                        // Every other element, such as Baudrate or RemotePort, is left out of the
                        // dictionary.
                        default: continue;
                    }
                }
                catch
                {
                }
            }
            // PortPath is always added, and is an empty string when the file gives neither prefix
            // nor number.
            ReaderConnectionParams.Add("PortPath", fullPortPath);
        }

        /// <summary>
        /// Saves the connection settings on application shutdown for the next initialization
        /// </summary>
        internal static void WriteXmlContents()
        {
            // With nothing loaded the file is left as it is rather than being overwritten.
            if (ReaderConnectionParams.Count <= 0)
                return;

            XmlDocument doc = GetDocument();
            XmlNodeList xmlNodeList = doc.SelectNodes("/ReaderConnectionSettings/*");
            foreach (KeyValuePair<string, object> parameter in ReaderConnectionParams)
            {
                if (parameter.Key == "PortPath")
                {
                    // The whole path goes into PortPrefix, and PortNumber is set to -1 so that the
                    // next load uses the prefix alone; an empty path is stored as "COM1".
                    var portPrefixNode = GetNode(xmlNodeList, "PortPrefix");
                    if(string.IsNullOrEmpty(parameter.Value.ToString()))
                        portPrefixNode.InnerXml = "COM1";
                    else
                        portPrefixNode.InnerXml = parameter.Value.ToString();
                    var portNumberNode = GetNode(xmlNodeList, "PortNumber");
                    portNumberNode.InnerXml = "-1";
                }
                else
                {
                    // Keys with no element of the same name in the file are skipped, so only
                    // existing elements are updated.
                    var node = GetNode(xmlNodeList, parameter.Key);
                    if (node != null)
                    {
                        node.InnerXml = parameter.Value.ToString();
                    }
                }
            }
            doc.Save(_filePathAndName);
        }

        /// <summary>
        /// Reads or creates an XML document that is to hold the current configuration.
        /// </summary>
        /// <returns></returns>
        private static XmlDocument GetDocument()
        {
            var doc = new XmlDocument();

            try
            {
                // Only a missing file is replaced with defaults; an existing file is never
                // rewritten here, and errors while creating it are swallowed so that the load
                // below reports them.
                if (!File.Exists(_filePathAndName))
                {
                    var readerConnectionXml = new XDocument(new XElement("ReaderConnectionSettings"));
                    readerConnectionXml.Root.Add(new XElement("ExtendedView") { Value = "false" });
                    readerConnectionXml.Root.Add(new XElement("PortPrefix") { Value = "COM" });
                    readerConnectionXml.Root.Add(new XElement("PortNumber") { Value = "1" });
                    readerConnectionXml.Root.Add(new XElement("PortType") { Value = "4" });
                    readerConnectionXml.Root.Add(new XElement("InterfaceType") { Value = "1356" });
                    readerConnectionXml.Root.Add(new XElement("ProtocolType") { Value = "3" });
                    readerConnectionXml.Root.Add(new XElement("AntiCollisionEnable") { Value = "false" });
                    readerConnectionXml.Root.Add(new XElement("AutoOff") { Value = "7" });
                    readerConnectionXml.Root.Add(new XElement("TagSystem") { Value = "1" });
                    readerConnectionXml.Root.Add(new XElement("Baudrate") { Value = "57600" });
                    readerConnectionXml.Root.Add(new XElement("DriverTimeOut") { Value = "500" });
                    readerConnectionXml.Root.Add(new XElement("ProfileName") { Value = "" });
                    readerConnectionXml.Root.Add(new XElement("IsPCanReader") { Value = "false" });
                    readerConnectionXml.Root.Add(new XElement("LocalPCanAddr") { Value = "17825792" });
                    readerConnectionXml.Root.Add(new XElement("RemotePCanAddr") { Value = "17891072" });
                    readerConnectionXml.Root.Add(new XElement("IsUdpReader") { Value = "false" });
                    readerConnectionXml.Root.Add(new XElement("IsTcpReader") { Value = "false" });
                    readerConnectionXml.Root.Add(new XElement("LocalIpAddr") { Value = "" });
                    readerConnectionXml.Root.Add(new XElement("LocalPort") { Value = "52416" });
                    readerConnectionXml.Root.Add(new XElement("RemoteIpAddr") { Value = "172.20.220.100" });
                    readerConnectionXml.Root.Add(new XElement("RemotePort") { Value = "52415" });
                    readerConnectionXml.Root.Add(new XElement("I2C_Address") { Value = "192" });

                    readerConnectionXml.Save(_filePathAndName);
                }
            }
            catch
            {
            }

            try
            {
                using (StreamReader sr = File.OpenText(_filePathAndName))
                {
                    // The document is returned as soon as it loads; if opening or parsing fails,
                    // the warning is logged and the blank XmlDocument is returned instead.
                    doc.Load(sr);
                    return doc;
                }
            }
            catch (Exception e)
            {
                Tracer.Instance.LogMessage(Tracer.Log_Type.WARNING, "Exception reading " + _filePathAndName + ": " + e.Message);
            }

            return doc;
        }

        private static XmlNode GetNode(XmlNodeList _xmlNodes, string _nodeName)
        {
            List<XmlNode> nodes = new List<XmlNode>();
            foreach (XmlNode node in _xmlNodes)
            {
                nodes.Add(node);
            }
            // The node list is copied into a List to use Find, which returns the first element
            // whose name matches exactly, or null when none does.
            return nodes.Find(c => c.Name == _nodeName);
        }
    }
}
