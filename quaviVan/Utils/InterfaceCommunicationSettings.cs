using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using quaviVan.Communication;
using quaviVan.Interfaces;

namespace quaviVan.Utils
{
    /// <summary>
    /// Stores all values to configurate a device to a host PC
    /// </summary>
    public class InterfaceCommunicationSettings
    {
        /// <summary>
        /// Holds a ReaderV5.PortType value or one of the LAN types 10 and 11. Which fields are set
        /// depends on the factory used; the others keep null, 0 or false.
        /// </summary>
        internal readonly int PortType;
        internal readonly string Serial_PortName;
        internal readonly int Serial_Baudrate;
        internal readonly uint PCAN_LocalAddr;
        internal readonly uint PCAN_RemoteAddr;
        /// <summary>
        /// Only the PCAN constructor sets this to true. For serial types, InitCommHandler uses it
        /// to choose CommHandler_PCAN over CommHandler.
        /// </summary>
        internal readonly bool PCAN_Protocol;
        internal readonly IPEndPoint LAN_LocalEndPoint;
        internal readonly IPEndPoint LAN_RemoteEndPoint;

        /// <summary>
        /// Plain serial settings: the PCAN fields stay 0 and false, and the LAN endpoints stay
        /// null.
        /// </summary>
        private InterfaceCommunicationSettings(int _portType, string _portName, int _baudrate = 57600)
        {
            PortType = _portType;
            Serial_PortName = _portName;
            Serial_Baudrate = _baudrate;
        }

        /// <summary>
        /// PCAN over a serial port. The baudrate is always 57600, and PCAN_Protocol makes
        /// InitCommHandler create a CommHandler_PCAN.
        /// </summary>
        private InterfaceCommunicationSettings(int _portType, string _portName, uint _pcanLocalAddr, uint _pcanRemoteAddr)
        {
            PortType = _portType;
            Serial_PortName = _portName;
            Serial_Baudrate = 57600;
            PCAN_LocalAddr = _pcanLocalAddr;
            PCAN_RemoteAddr = _pcanRemoteAddr;
            PCAN_Protocol = true;
        }

        /// <summary>
        /// LAN settings: the port name stays null and the baudrate 0. PCAN_Protocol stays false,
        /// yet the PCAN addresses are still passed to CommHandler_LAN.
        /// </summary>
        private InterfaceCommunicationSettings(int _portType, IPEndPoint _localEndPoint, IPEndPoint _remoteEndPoint, uint _pcanLocalAddr, uint _pcanRemoteAddr)
        {
            PortType = _portType;
            LAN_LocalEndPoint = _localEndPoint;
            LAN_RemoteEndPoint = _remoteEndPoint;
            PCAN_LocalAddr = _pcanLocalAddr;
            PCAN_RemoteAddr = _pcanRemoteAddr;
        }

        /// <summary>
        /// Return a list of all available and used serial ports on the PC
        /// </summary>
        /// <returns>List of all available and used serial ports</returns>
        public static string[] GetAvailablePortNames()
        {
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// Initializes a new instance of the stored interface.
        /// </summary>
        /// <returns>Object to communicate the defined interface</returns>
        /// <exception cref="System.NotImplementedException">Interface not implemented.</exception>
        public ICommunicationHandler InitCommHandler()
        {
            // Every call creates a new handler; this object only holds the settings.
            switch (PortType)
            {
                case (int)ReaderV5.PortType.SerialPort:
                case (int)ReaderV5.PortType.Bluetooth:
                case (int)ReaderV5.PortType.USB:
                    // Serial, Bluetooth and USB share this path. Only settings from
                    // GetForPcanDevice take the PCAN handler, so Bluetooth never does.
                    if (PCAN_Protocol)
                        return new CommHandler_PCAN(PortType, Serial_PortName, PCAN_LocalAddr, PCAN_RemoteAddr);
                    return new CommHandler(PortType, Serial_PortName) { Baudrate = Serial_Baudrate };

                // 10 and 11 are the port types GetForLanDevice accepts, and both go to the same
                // LAN handler.
                case 10:
                case 11:  //LAN
                    return new CommHandler_LAN(PortType, LAN_LocalEndPoint, LAN_RemoteEndPoint, PCAN_LocalAddr, PCAN_RemoteAddr);

                // Not reached through the factories, because they only accept the types handled
                // above.
                default:
                    throw new NotImplementedException("PortType not implemented");
            }
        }

        /// <summary>
        /// Configurates a USB port to connect the device to the HOST PC
        /// </summary>
        /// <param name="_baudrate">Baudrate of the port</param>
        /// <returns>Set of interface settings which can be used to connect a device with the defined serial port</returns>
        public static InterfaceCommunicationSettings GetForUsbDevice(int _baudrate = 57600)
        {
            // USB with an empty port name and the given baudrate, without PCAN protocol.
            return new InterfaceCommunicationSettings((int)ReaderV5.PortType.USB, "", _baudrate);
        }

        /// <summary>
        /// Configurates a seial port to connect the device to the HOST PC
        /// </summary>
        /// <param name="_portType">Type of the port</param>
        /// <param name="_portName">Name of the port as string</param>
        /// <returns>Set of interface settings which can be used to connect a device with the defined serial port</returns>
        public static InterfaceCommunicationSettings GetForSerialDevice(int _portType, string _portName, int _baudrate = 57600)
        {
            // Bluetooth is accepted here but not by GetForPcanDevice.
            if (_portType != (int)ReaderV5.PortType.SerialPort && _portType != (int)ReaderV5.PortType.Bluetooth && _portType != (int)ReaderV5.PortType.USB)
                throw new ArgumentException("PortType not supported");

            return new InterfaceCommunicationSettings(_portType, _portName, _baudrate);
        }

        /// <summary>
        /// Configurates a serial port with Caltatra PCAN protocol to connect the device to the HOST PC
        /// </summary>
        /// <param name="_portType">Type of the port</param>
        /// <param name="_portName">Name of the port as string</param>
        /// <param name="_pcanLocalAddr">Address of the HOST PC</param>
        /// <param name="_pcanRemoteAddr">Address of the device</param>
        /// <returns>Set of interface settings which can be used to connect a device with the defined serial port and protocol</returns>
        public static InterfaceCommunicationSettings GetForPcanDevice(int _portType, string _portName, uint _pcanLocalAddr, uint _pcanRemoteAddr)
        {
            // Only SerialPort and USB may carry PCAN; Bluetooth and the LAN types throw.
            switch (_portType)
            {
                case (int)ReaderV5.PortType.SerialPort:
                case (int)ReaderV5.PortType.USB:
                    return new InterfaceCommunicationSettings(_portType, _portName, _pcanLocalAddr, _pcanRemoteAddr);
                default:
                    throw new ArgumentException("PortType not supported");
            }
        }

        /// <summary>
        /// Configurates a LAN connection with Caltatra PCAN protocol to connect the device to the HOST PC
        /// </summary>
        /// <param name="_portType">Type of the port</param>
        /// <param name="_localEndPoint">Local IP endpoint to reach the HOST PC</param>
        /// <param name="_remoteEndPoint">Remote IP endoind to reach the reader</param>
        /// <param name="_pcanLocalAddr">Address of the HOST PC</param>
        /// <param name="_pcanRemoteAddr">Address of the device</param>
        /// <returns>Set of interface settings which can be used to connect a device with the defined serial port and protocol</returns>
        public static InterfaceCommunicationSettings GetForLanDevice(int _portType, IPEndPoint _localEndPoint, IPEndPoint _remoteEndPoint, uint _pcanLocalAddr, uint _pcanRemoteAddr)
        {
            // Only the LAN types 10 and 11 are accepted; the endpoints are not checked for null.
            if (_portType != 10 && _portType != 11)
                throw new ArgumentException("PortType not supported");

            return new InterfaceCommunicationSettings(_portType, _localEndPoint, _remoteEndPoint, _pcanLocalAddr, _pcanRemoteAddr);
        }
    }
}
