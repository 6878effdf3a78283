/*
 * Wraps one shared document-reader control in a lazily created singleton that holds the control
 * and exposes its connection settings. Those settings live in the ReaderConnectionXML parameter
 * store, which SpcInterface also reads and writes. Settings must be stored before Initialize,
 * because Initialize builds the control from them. Terminate drops the control so a later
 * Initialize can rebuild it with new settings. The reader operations catch and log exceptions and
 * report failure as null or false. Read, write and sensor calls first probe the reader through
 * IsConnected, which costs one extra reader-ID exchange each.
 */
using System;
using quaviVan;
using quaviVan.Utils;
using iIDservice.Helpers;
using iIDservice.Models;
using System.Threading.Tasks;

namespace iIDservice.ReaderInterfaces
{
    public class DocInterface
    {
        /// <summary>
        /// The lock makes the lazy creation in Instance happen once, even when requests arrive
        /// concurrently.
        /// </summary>
        private static readonly object _lockObj = new object();
        private static DocInterface _instance;
        /// <summary>
        /// Null means not initialized. Initialize keeps an instance here only when its
        /// initialization succeeded.
        /// </summary>
        private DocInterfaceControl mDocInstance;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static DocInterface Instance
        {
            get
            {
                lock (_lockObj)
                {
                    if (_instance == null)
                    {
                        _instance = new DocInterface();
                    }
                    return _instance;
                }
            }
        }
        /// <summary>
        /// Passed unchanged to every reader call; the value is not validated.
        /// </summary>
        public int Timeout { get; set; } = 1000;

        /// <summary>
        /// Prevents a default instance of the <see cref="DocInterface"/> class from being created.
        /// </summary>
        private DocInterface()
        {
            // Runs once, when the singleton is first requested, so the stored settings and the
            // RSSI scan flag are in place before any property is read.
            ReaderConnectionXML.LoadXmlContents();
            DocGlobalParameters.UHF_ScanRSSIEnabled = true;
        }

        /// <summary>
        /// Gets or sets the port path.
        /// </summary>
        public string PortPath
        {
            get
            {
                return (string)ReaderConnectionXML.ReaderConnectionParams["PortPath"];
            }
            set
            {
                // These individual setters change only the in-memory store. Only the
                // InterfaceParameters setter writes the store back to file.
                ReaderConnectionXML.ReaderConnectionParams["PortPath"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the port.
        /// </summary>
        public int PortType
        {
            get
            {
                return (int)ReaderConnectionXML.ReaderConnectionParams["PortType"];
            }
            set
            {
                ReaderConnectionXML.ReaderConnectionParams["PortType"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the interface.
        /// </summary>
        public int InterfaceType
        {
            get
            {
                return (int)ReaderConnectionXML.ReaderConnectionParams["InterfaceType"];
            }
            set
            {
                ReaderConnectionXML.ReaderConnectionParams["InterfaceType"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the interface parameters.
        /// </summary>
        public DocInterfaceParameters InterfaceParameters
        {
            get
            {
                // Starts from the class defaults, so any key missing from the store keeps COM1,
                // port type 4, HF and protocol -1. A stored null path is reported as "/".
                DocInterfaceParameters interfaceParams = new DocInterfaceParameters();
                if (ReaderConnectionXML.ReaderConnectionParams.ContainsKey("PortPath"))
                {
                    var path = ReaderConnectionXML.ReaderConnectionParams["PortPath"];
                    interfaceParams.PortName = path != null ? (string)path : "/";
                }
                if (ReaderConnectionXML.ReaderConnectionParams.ContainsKey("PortType"))
                {
                    interfaceParams.PortType = (int)ReaderConnectionXML.ReaderConnectionParams["PortType"];
                }
                if (ReaderConnectionXML.ReaderConnectionParams.ContainsKey("InterfaceType"))
                {
                    interfaceParams.InterfaceType = (int)ReaderConnectionXML.ReaderConnectionParams["InterfaceType"];
                }
                if (ReaderConnectionXML.ReaderConnectionParams.ContainsKey("ProtocolType"))
                {
                    interfaceParams.ProtocolType = (int)ReaderConnectionXML.ReaderConnectionParams["ProtocolType"];
                }
                return interfaceParams;
            }
            set
            {
                // A null name is stored as an empty string.
                ReaderConnectionXML.ReaderConnectionParams["PortPath"] = value.PortName ?? string.Empty;
                ReaderConnectionXML.ReaderConnectionParams["PortType"] = value.PortType;
                ReaderConnectionXML.ReaderConnectionParams["InterfaceType"] = value.InterfaceType;

                // A value of -1 makes the protocol follow the interface: HF gets Protocol_3000,
                // UHF gets Protocol_v4, and any other interface code gets 0. Any other
                // ProtocolType is stored as given.
                switch (value.ProtocolType == -1)
                {
                    case true:
                        switch (value.InterfaceType == SystemFamilyConstants.Interface_1356)
                        {
                            case true:
                                ReaderConnectionXML.ReaderConnectionParams["ProtocolType"] = SystemFamilyConstants.Protocol_3000;
                                break;
                            case false:
                                switch (value.InterfaceType == SystemFamilyConstants.Interface_868)
                                {
                                    case true:
                                        ReaderConnectionXML.ReaderConnectionParams["ProtocolType"] = SystemFamilyConstants.Protocol_v4;
                                        break;

                                    default:
                                        ReaderConnectionXML.ReaderConnectionParams["ProtocolType"] = 0;
                                        break;
                                }
                                break;
                        }
                        break;

                    default:
                        ReaderConnectionXML.ReaderConnectionParams["ProtocolType"] = value.ProtocolType;
                        break;
                }

                // Persists the settings. An existing control is kept, so they only take effect
                // after Terminate followed by Initialize.
                ReaderConnectionXML.WriteXmlContents();
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> Initialize()
        {
            // A second call while a control exists returns false without touching it. Callers who
            // want new settings must call Terminate first.
            if (mDocInstance == null)
            {
                try
                {
                    // Port type and path come from the shared store and 57600 is fixed.
                    // ProtocolType comes from InterfaceParameters, so it is -1 when the store has
                    // no entry.
                    var commSettings = InterfaceCommunicationSettings.GetForSerialDevice(PortType, PortPath, 57600);
                    mDocInstance = new DocInterfaceControl(commSettings, InterfaceType, InterfaceParameters.ProtocolType);
                    // If initialization fails or throws, the field is reset so the next call
                    // retries from scratch.
                    if (!await mDocInstance.InitializeAsync())
                    {
                        mDocInstance = null;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    mDocInstance = null;
                    Tracer.Instance.LogMessage(Tracer.Log_Type.INFORMATION, "Initialize: " + e.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Terminates this instance.
        /// </summary>
        /// <returns></returns>
        public bool Terminate()
        {
            // Always returns true. The field is cleared even when the control's own Terminate
            // throws.
            if (mDocInstance != null)
            {
                try
                {
                    mDocInstance.Terminate();
                }
                catch (Exception e)
                {
                    Tracer.Instance.LogMessage(Tracer.Log_Type.INFORMATION, "Terminate: " + e.Message);
                }
                mDocInstance = null;
            }
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public bool IsConnected
        {
            get
            {
                if (mDocInstance != null)
                {
                    try
                    {
			// Connection is judged by actually reading the reader ID within Timeout. The caller
			// therefore waits for that exchange, and any exception or null reply counts as not
			// connected.
			if (mDocInstance.IsInitialized)
			{
                        	ReaderIDInfo rid = mDocInstance.ReadReaderID(Timeout);
                        	if (rid != null)
                        	{
                            		return true;
                        	}
			}
                    }
                    catch (Exception e)
                    {
                        Tracer.Instance.LogMessage(Tracer.Log_Type.INFORMATION, "IsConnected: " + e.Message);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Reads the reader ID async.
        /// </summary>
        /// <returns></returns>
        public async Task<ReaderIDInfo> ReaderID()
        {
            // ReaderID and Identify only check that the control is initialized, without the extra
            // reader-ID probe that IsConnected makes.
            if (mDocInstance != null && mDocInstance.IsInitialized)
            {
                try
                {
                    return await mDocInstance.ReadReaderIDAsync(Timeout);
                }
                catch (Exception e)
                {
                    Tracer.Instance.LogMessage(Tracer.Log_Type.INFORMATION, "ReaderID: " + e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Identifies this instance.
        /// </summary>
        /// <returns></returns>
        public async Task<object> Identify()
        {
            if (mDocInstance != null && mDocInstance.IsInitialized)
            {
                try
                {
                    var result = await mDocInstance.IdentifyAsync(Timeout);
                    // For UHF, tags are sorted in place by RSSI from strongest to weakest. For
                    // example, -70, -40, -55 becomes -40, -55, -70. A failure while sorting is
                    // swallowed, and the same result object is then returned.
                    if (InterfaceType == SystemFamilyConstants.Interface_868)
                    {
                        try
                        {
                            if (result is UhfScanResultInfo)
                            {
                                UhfScanResultInfo data = result as UhfScanResultInfo;
                                data.TagInfoList.Sort((x, y) => y.RSSI.CompareTo(x.RSSI));
                                return data;
                            }
                        }
                        catch { }
                    }
                    return result;
                }
                catch (Exception e)
                {
                    Tracer.Instance.LogMessage(Tracer.Log_Type.INFORMATION, "Identify: " + e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the bytes asynchronuous.
        /// </summary>
        /// <param name="_readParams">The read parameters.</param>
        /// <returns></returns>
        public async Task<byte[]> ReadBytes(ReadBytesParameters _readParams)
        {
            // A true result here also guarantees mDocInstance is non-null for the call below.
            if (IsConnected)
            {
                try
                {
                    // The hex tag ID is converted inside the try, so a malformed ID is logged and
                    // the method returns null.
                    return await mDocInstance.ReadBytesAsync(_readParams.GetTagID_Bytes(), _readParams.PageNum, _readParams.FromByte, _readParams.LengthBytes, Timeout);
                }
                catch (Exception e)
                {
                    Tracer.Instance.LogMessage(Tracer.Log_Type.INFORMATION, "ReadBytes: " + e.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the bytes asynchronuous.
        /// </summary>
        /// <param name="_writeParams">The write parameters.</param>
        /// <returns></returns>
        public async Task<bool> WriteBytes(WriteBytesParameters _writeParams)
        {
            if (IsConnected)
            {
                try
                {
                    // Every failure, whether not connected, bad input or a reader error, returns
                    // false, so callers cannot tell them apart.
                    return await mDocInstance.WriteBytesAsync(_writeParams.GetTagID_Bytes(), _writeParams.PageNum, _writeParams.FromByte, _writeParams.GetData_Bytes(), false, Timeout);
                }
                catch (Exception e)
                {
                    Tracer.Instance.LogMessage(Tracer.Log_Type.INFORMATION, "WriteBytes: " + e.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the sensor data asynchronuous.
        /// </summary>
        /// <returns></returns>
        public async Task<TELIDSensorResultInfo> GetSensor()
        {
            if (IsConnected)
            {
                try
                {
                    return await mDocInstance.GetSensorDataAsync(0xFC, Timeout);
                }
                catch (Exception e)
                {
                    Tracer.Instance.LogMessage(Tracer.Log_Type.INFORMATION, "GetSensor: " + e.Message);
                }
            }
            return null;
        }
    }
}
