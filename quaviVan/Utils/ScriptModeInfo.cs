/*
 * Turns a stored script image into reader-mode and script-name details, taking the image either
 * from an XML file holding it as Base64 text or from raw bytes. Both of those paths go through
 * InitClassUsingMemoryContents. It checks a CRC-16 kept in the first two bytes against the next
 * 638 bytes, keeps the whole image, and reads the name from its last 16 bytes. A separate internal
 * constructor builds an instance from just a mode byte and name bytes, with no image and no CRC
 * check.
 */
using quaviVan.Utils.Definitions;
using quaviVan.Utils.HelperFunctions;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace quaviVan.Utils
{
    public class ScriptModeInfo
    {
        /// <summary>
        /// XML-serialized form of a script image, where DataString is the image as Base64 text;
        /// XmlSerializer needs the parameterless constructor.
        /// </summary>
        public class ScriptSave
        {
            public string DataString;
            public int StartAddress;

            public ScriptSave()
            {
                DataString = "";
                StartAddress = 0;
            }

            internal byte[] GetBytes()
            {
                // Invalid Base64 throws FormatException, which the file-path constructor lets
                // through unwrapped.
                return Convert.FromBase64String(DataString);
            }
        }

        public ReaderModesEnum ReaderMode { get; set; }
        public string ScriptName { get; private set; }
        internal byte[] ScriptMemoryContents;
        internal int StartEepromAddress;

        public ScriptModeInfo(string _scriptFilePath)
        {
            ScriptSave _fileData = LoadFromXml(_scriptFilePath);
            // LoadFromXml wraps its own failures, so this branch covers a deserializer that
            // returns null.
            if (_fileData != null)
            {
                byte[] _memContents = _fileData.GetBytes();
                InitClassUsingMemoryContents(_memContents);
            }
            else
                throw new ArgumentException("Error loading file");
        }

        public ScriptModeInfo(byte[] _scriptMemContents)
        {
            InitClassUsingMemoryContents(_scriptMemContents);
        }

        internal ScriptModeInfo(byte _readerModeByte, byte[] _scriptNameBytes)
        {
            // Mode byte 0 gives DOC and every other value gives SPC.
            if (_readerModeByte == 0)
                ReaderMode = ReaderModesEnum.DOC;
            else
                ReaderMode = ReaderModesEnum.SPC;

            // With null name bytes ScriptName stays null; a failed conversion sets it to empty
            // instead.
            if (_scriptNameBytes != null)
            {
                try
                {
                    ScriptName = AsciiConverter.FromByteArray(_scriptNameBytes).Trim();
                }
                catch
                {
                    ScriptName = "";
                }
            }
        }

        private void InitClassUsingMemoryContents(byte[] _scriptMemContents)
        {
            // First ensure the CRC is correct.
            byte[] _loadedCRC = new byte[2];
            // The image must hold at least 640 bytes (2 CRC plus 638 checked), or Array.Copy
            // throws.
            Array.Copy(_scriptMemContents, _loadedCRC, _loadedCRC.Length);

            byte[] _contentsForCRC = new byte[638];
            Array.Copy(_scriptMemContents, 2, _contentsForCRC, 0, _contentsForCRC.Length);

            byte[] _calCRC = CRC16.GetCRC16(_contentsForCRC, false);

            // The stored bytes must match the computed CRC byte for byte at indexes 0 and 1.
            if (_calCRC[0] == _scriptMemContents[0] && _calCRC[1] == _scriptMemContents[1])
            {
                byte[] _nameBytes = new byte[16];
                ScriptMemoryContents = _scriptMemContents;                                  // Required for flashing the scripts back
                // Offset 624 plus 16 ends at byte 639, so the name lies inside the CRC-checked
                // area.
                Array.Copy(_scriptMemContents, 624, _nameBytes, 0, _nameBytes.Length);      // Copy the 16 byte ScriptName field
                ScriptName = AsciiConverter.FromByteArray(_nameBytes).Trim();               // Convert it back to an ASCII string, cleaned up to remove excess nulls and spaces

                StartEepromAddress = 4096;
                ReaderMode = ReaderModesEnum.SPC;                                            // Initialized to only write to EEPROM
            }
            else
                throw new ArgumentException("CRC check failed");
        }

        public override string ToString()
        {
            string _out = "";
            _out += "Mode: " + ReaderMode.ToString() + Environment.NewLine;
            _out += "ScriptName: " + ScriptName;

            return _out;
        }

        private static ScriptSave LoadFromXml(String _xmlFilePath)
        {
            //Read  the existing XML file
            Stream _stream = null;
            XmlTextReader _textReader = null;
            ScriptSave _return = null;

            try
            {
                XmlSerializer xmlFormat = new XmlSerializer(typeof(ScriptSave));
                _stream = new FileStream(_xmlFilePath, FileMode.Open);
                _textReader = new XmlTextReader(_stream);
                // With no resolver the reader does not fetch external DTDs or entities named in
                // the file.
                _textReader.XmlResolver = null;
                _return = (ScriptSave)xmlFormat.Deserialize(_textReader);
            }
            catch (Exception e)
            {
                // Any failure, such as a missing file or bad XML, becomes an ArgumentException
                // with the cause kept as inner exception.
                throw new ArgumentException("Error loading file", e);
            }
            finally
            {
                if (_stream != null) _stream.Close();
            }

            return _return;
        }
    }
}
