// Stand-in for the reader hardware: console program that answers like a reader on one end of a pseudo-terminal pair.
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace ReaderSimulator
{
    /// <summary>
    /// Reader stand-in. Start a pseudo-terminal pair first:
    /// socat pty,raw,echo=0,link=/tmp/iid-reader pty,raw,echo=0,link=/tmp/iid-sim
    /// then run this program on /tmp/iid-sim and let the service use /tmp/iid-reader as its serial port.
    /// </summary>
    internal class Program
    {
        private const string DEFAULT_PORT = "/tmp/iid-sim";
        private const int BAUDRATE = 57600;

        /// <summary>
        /// Reads the command line, opens the port and answers requests until the program is stopped
        /// </summary>
        /// <param name="_args">Command line arguments</param>
        /// <returns>Exit code: 1 if the port cannot be opened, 2 on wrong arguments</returns>
        private static int Main(string[] _args)
        {
            string readerName = null;
            string portPath = DEFAULT_PORT;
            bool noTags = false;
            TelidSensorTag sensorTag = null;

            for (int i = 0; i < _args.Length; i++)
            {
                if (_args[i] == "--reader" && i + 1 < _args.Length)
                {
                    readerName = _args[++i];
                }
                else if (_args[i] == "--port" && i + 1 < _args.Length)
                {
                    portPath = _args[++i];
                }
                else if (_args[i] == "--no-tags")
                {
                    noTags = true;
                }
                else if (_args[i] == "--temperature" && i + 1 < _args.Length)
                {
                    sensorTag = new TelidSensorTag(double.Parse(_args[++i], System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    return Usage();
                }
            }

            IReaderStandIn reader = CreateReader(readerName, noTags, sensorTag);
            if (reader == null)
            {
                return Usage();
            }

            using (SerialPort port = new SerialPort(portPath, readerName == "zendenix" ? ReaderZendenix.BAUDRATE : BAUDRATE, Parity.None, 8, StopBits.One))
            {
                port.ReadTimeout = 50;
                try
                {
                    port.Open();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Cannot open " + portPath + " (" + e.Message + "). Start the socat pseudo-terminal pair first.");
                    return 1;
                }
                Console.WriteLine("Reader stand-in '" + readerName + "' on " + portPath + (noTags ? ", no tags in the field" : ""));
                RunPortLoop(port, reader);
            }
            return 0;
        }

        /// <summary>
        /// Creates the simulated reader named on the command line. New reader modes are added here.
        /// </summary>
        /// <param name="_readerName">Name given with --reader</param>
        /// <param name="_noTags">True for an empty field</param>
        /// <param name="_sensorTag">TELID sensor tag in the field of the hf and uhf readers, null for none</param>
        /// <returns>The reader, null for an unknown name</returns>
        private static IReaderStandIn CreateReader(string _readerName, bool _noTags, TelidSensorTag _sensorTag)
        {
            switch (_readerName)
            {
                case "hf":
                    return new Reader3000(_noTags ? null : Iso15693Tag.CreateDefault(), _sensorTag);
                case "uhf":
                    return new ReaderV4(_noTags ? new List<EpcTag>() : EpcTag.CreateDefaults(), _sensorTag);
                case "spc":
                case "spc-mss":
                    return new ReaderSpc(_readerName == "spc-mss", _noTags ? null : Iso15693Tag.CreateDefault());
                case "zendenix":
                    return new ReaderZendenix(!_noTags);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads from the port, hands the bytes to the reader and writes its answers back.
        /// Bytes of an incomplete request are dropped when nothing more arrives for one read timeout.
        /// </summary>
        /// <param name="_port">Open port</param>
        /// <param name="_reader">Simulated reader</param>
        private static void RunPortLoop(SerialPort _port, IReaderStandIn _reader)
        {
            List<byte> received = new List<byte>();
            byte[] buffer = new byte[4096];
            while (true)
            {
                int count = 0;
                try
                {
                    count = _port.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                }
                for (int i = 0; i < count; i++)
                {
                    received.Add(buffer[i]);
                }

                byte[] answer = _reader.Process(received);
                if (answer.Length > 0)
                {
                    _port.Write(answer, 0, answer.Length);
                }
                if (count == 0)
                {
                    received.Clear();
                }
            }
        }

        /// <summary>
        /// Prints how to call the program
        /// </summary>
        /// <returns>Exit code 2</returns>
        private static int Usage()
        {
            Console.Error.WriteLine("Usage: ReaderSimulator --reader hf|uhf|spc|spc-mss|zendenix [--port PATH] [--no-tags] [--temperature DEGREES]");
            Console.Error.WriteLine("  --reader hf   HF reader, 3000 protocol (InterfaceType 1356), one ISO15693 tag and one ISO14443A tag (transparent and selected block access) in the field");
            Console.Error.WriteLine("  --reader uhf  UHF reader, v4 protocol (InterfaceType 868), three EPC tags in the field");
            Console.Error.WriteLine("  --reader zendenix  HF reader of the ZENDENIX family, ZENDENIX protocol (InterfaceType 1356, ProtocolType 5), 115200 baud, one ISO15693 tag with a personal badge segment");
            Console.Error.WriteLine("  --reader spc|spc-mss  reader running a script: heartbeat every second, data on a trigger (':' and '@' around the text); spc-mss in v4 frames (UseMssProtocol)");
            Console.Error.WriteLine("  --port PATH   serial port to answer on (default " + DEFAULT_PORT + ")");
            Console.Error.WriteLine("  --no-tags     no tag in the field");
            Console.Error.WriteLine("  --temperature DEGREES  hf|uhf: a TELID temperature sensor tag measuring DEGREES (e.g. 23.5) is in the field too");
            return 2;
        }
    }
}
