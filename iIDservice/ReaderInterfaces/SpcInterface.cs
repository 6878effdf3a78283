/*
 * Wraps one shared control for a reader that streams heartbeats and raw data, held in a lazily
 * created singleton. Its connection settings live in the same ReaderConnectionXML store that
 * DocInterface uses. Initialize builds the control from those settings plus protocol parameters
 * given per call, and Terminate discards it. Incoming events are relayed through private events
 * the wrapper owns, while the latest heartbeat and data are read from the control on demand.
 */
using System;
using quaviVan;
using quaviVan.Utils;
using System.Threading.Tasks;
using iIDservice.Helpers;
using iIDservice.Models;

namespace iIDservice.ReaderInterfaces
{
    public class SpcInterface
    {
        private static readonly object _lockObj = new object();
        private static SpcInterface _instance;
        private SpcInterfaceControl mSpcInterface;
        /// <summary>
        /// Subscribers are kept here rather than on the control, so they outlive each control that
        /// Initialize creates.
        /// </summary>
        private event SpcInterfaceControl.ReaderHeartbeatEventHandler mReaderHeartbeatReceived;
        private event SpcInterfaceControl.RawDataReceivedEventHandler mRawDataReceived;

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static SpcInterface Instance
        {
            get
            {
                lock (_lockObj)
                {
                    if (_instance == null)
                    {
                        _instance = new SpcInterface();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="SpcInterface"/> class from being created.
        /// </summary>
        private SpcInterface()
        {
            // Loads the shared store so PortPath and PortType can be read before any setter runs.
            ReaderConnectionXML.LoadXmlContents();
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
                // Changes only the in-memory store; nothing is written to file here.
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
        /// Gets or sets the interface parameters.
        /// </summary>
        public SpcInterfaceParameters InterfaceParameters
        {
            get
            {
                // Keys missing from the store keep the class defaults, and a stored null path is
                // reported as "/".
                SpcInterfaceParameters interfaceParams = new SpcInterfaceParameters();
                if (ReaderConnectionXML.ReaderConnectionParams.ContainsKey("PortPath"))
                {
                    var path = ReaderConnectionXML.ReaderConnectionParams["PortPath"];
                    interfaceParams.PortName = path != null ? (string)path : "/";
                }
                if (ReaderConnectionXML.ReaderConnectionParams.ContainsKey("PortType"))
                {
                    interfaceParams.PortType = (int)ReaderConnectionXML.ReaderConnectionParams["PortType"];
                }
                return interfaceParams;
            }
            set
            {
                // Records the platform name alongside the port. InterfaceType and ProtocolType
                // entries are left untouched, so values stored through DocInterface remain.
                ReaderConnectionXML.ReaderConnectionParams["OS"] = PlatformInfo.GetCurrentPlatformName();
                ReaderConnectionXML.ReaderConnectionParams["PortPath"] = value.PortName ?? string.Empty;
                ReaderConnectionXML.ReaderConnectionParams["PortType"] = value.PortType;

                // Persisted now, but the settings only apply at the next Initialize after
                // Terminate.
                ReaderConnectionXML.WriteXmlContents();
            }
        }

        /// <summary>
        /// Initializes the specified spc protocol parameters.
        /// </summary>
        /// <param name="_spcProtocolParams">The spc protocol parameters.</param>
        /// <returns></returns>
        public async Task<bool> Initialize(SpcProtocolParameters _spcProtocolParams)
        {
            // Returns false without changes when a control already exists.
            if (mSpcInterface == null)
            {
                try
                {
                    var commSettings = InterfaceCommunicationSettings.GetForSerialDevice(PortType, PortPath, 57600);
                    // A null prefix or suffix is passed as an empty string.
                    mSpcInterface = new SpcInterfaceControl(commSettings, _spcProtocolParams.SpcDataPrefix ?? "", _spcProtocolParams.SpcDataSufix ?? "", _spcProtocolParams.UseMssProtocol);
                    // The lambdas read the private events each time they are raised, so handlers
                    // added or removed later take effect without resubscribing to the control.
                    mSpcInterface.ReaderHeartbeatReceived += (_sender, _heartbeat) => mReaderHeartbeatReceived?.Invoke(_sender, _heartbeat);
                    mSpcInterface.RawDataReceived += (_sender, _rawData) => mRawDataReceived?.Invoke(_sender, _rawData);
                    if (!await mSpcInterface.InitializeAsync())
                    {
                        // The failed control is dropped, so a later call builds a new one.
                        mSpcInterface = null;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    mSpcInterface = null;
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
            // Always returns true. The field is cleared even when the control's Terminate throws.
            if (mSpcInterface != null)
            {
                try
                {
                    mSpcInterface.Terminate();
                }
                catch (Exception e)
                {
                    Tracer.Instance.LogMessage(Tracer.Log_Type.INFORMATION, "Terminate: " + e.Message);
                }
                mSpcInterface = null;
            }
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </value>
        public bool IsInitialized
        {
            get
            {
                // Reflects only the control's flag, with no exchange with the reader, unlike
                // DocInterface.IsConnected.
                if (mSpcInterface != null && mSpcInterface.IsInitialized)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Sends the SPC command.
        /// </summary>
        /// <param name="_spcRequestBytes">The spc request bytes.</param>
        public void SendCommandSPC(byte[] _spcRequestBytes)
        {
            // When the control is missing or not initialized the request is dropped, and the
            // caller gets no indication.
            if (mSpcInterface != null && mSpcInterface.IsInitialized)
            {
               mSpcInterface.SendSpcRequest(_spcRequestBytes);
            }
        }

        /// <summary>
        /// Gets the last heartbeat.
        /// </summary>
        public ReaderHeartbeat LastHeartbeat
        {
            get
            {
                if (mSpcInterface != null)
                {
                    // Returns the value the control last stored. It is null once Terminate has
                    // dropped the control.
                    return mSpcInterface.Heartbeat;
                }
                return null;
            }
        }
        /// <summary>
        /// Gets the last spc message.
        /// </summary>
        public RawDataReceived Data
        {
            get
            {
                if (mSpcInterface != null)
                {
                    return mSpcInterface.DataReceived;
                }
                return null;
            }
        }
        /// <summary>
        /// Event occurs when [reader heartbeat received].
        /// A handler stays subscribed over Terminate and Initialize (also one subscribed before Initialize).
        /// </summary>
        public event SpcInterfaceControl.ReaderHeartbeatEventHandler ReaderHeartbeatReceived
        {
            add
            {
                mReaderHeartbeatReceived += value;
            }
            remove
            {
                mReaderHeartbeatReceived -= value;
            }
        }

        /// <summary>
        /// Uses the same forwarding pattern as ReaderHeartbeatReceived, so raw-data handlers also
        /// survive Terminate and Initialize.
        /// </summary>
        public event SpcInterfaceControl.RawDataReceivedEventHandler RawDataReceived
        {
            add
            {
                mRawDataReceived += value;
            }
            remove
            {
                mRawDataReceived -= value;
            }
        }
    }
}
