using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using iIDservice.Models;
using iIDservice.ReaderInterfaces;

namespace iIDservice.Tests
{
    /// <summary>
    /// Starts the reader stand-in (stubs/ReaderSimulator) on one end of a socat pseudo-terminal pair
    /// and points the service's reader connection at the other end
    /// </summary>
    public sealed class ReaderStandIn : IDisposable
    {
        private static int mCount;

        private readonly Process mSocat;
        private readonly Process mSimulator;
        private readonly string mSimPort;

        /// <summary>
        /// Path of the pseudo-terminal the service uses as its serial port
        /// </summary>
        public string ReaderPort { get; }

        public ReaderStandIn(params string[] _simulatorArgs)
        {
            string name = Path.Combine(Path.GetTempPath(), "iid-" + Environment.ProcessId + "-" + Interlocked.Increment(ref mCount));
            ReaderPort = name + "-reader";
            mSimPort = name + "-sim";
            // socat links two pseudo-terminals, so what one side writes the other reads: the
            // service uses ReaderPort, the simulator mSimPort.
            mSocat = Process.Start("socat", "pty,raw,echo=0,link=" + ReaderPort + " pty,raw,echo=0,link=" + mSimPort);
            // Waits at most 100 × 50 ms = 5 s for socat to create both links, then goes on
            // regardless.
            for (int i = 0; i < 100 && !(File.Exists(ReaderPort) && File.Exists(mSimPort)); i++)
            {
                Thread.Sleep(50);
            }
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ReaderSimulator.dll"));
            start.ArgumentList.Add("--port");
            start.ArgumentList.Add(mSimPort);
            foreach (string arg in _simulatorArgs)
            {
                start.ArgumentList.Add(arg);
            }
            mSimulator = Process.Start(start);
            // Blocks until the simulator prints its first line.
            mSimulator.StandardOutput.ReadLine(); // the stand-in's start line: its port is open
            _ = mSimulator.StandardOutput.BaseStream.CopyToAsync(Stream.Null); // the frames it prints after it, so its output never blocks
        }

        /// <summary>
        /// Sets the service's reader connection to the stand-in: serial port type, the pty path
        /// </summary>
        /// <param name="_interfaceType">1356 (HF) or 868 (UHF)</param>
        /// <param name="_protocolType">Protocol number, -1 for the interface's default</param>
        public void ConnectDocInterface(int _interfaceType, int _protocolType = -1)
        {
            // Closes any open reader connection before the parameters change.
            DocInterface.Instance.Terminate();
            DocInterface.Instance.InterfaceParameters = new DocInterfaceParameters
            {
                PortName = ReaderPort,
                PortType = 0,
                InterfaceType = _interfaceType,
                ProtocolType = _protocolType
            };
        }

        /// <summary>
        /// Sets the service's SPC reader connection to the stand-in: serial port type, the pty path
        /// </summary>
        public void ConnectSpcInterface()
        {
            SpcInterface.Instance.Terminate();
            SpcInterface.Instance.InterfaceParameters = new SpcInterfaceParameters
            {
                PortName = ReaderPort,
                PortType = 0
            };
        }

        public void Dispose()
        {
            // The service lets go of the port before the pty behind it goes away.
            DocInterface.Instance.Terminate();
            // Both processes are killed before waiting, so neither wait depends on the other
            // process.
            mSimulator.Kill();
            mSocat.Kill();
            mSimulator.WaitForExit();
            mSocat.WaitForExit();
            // File.Delete doesn't throw on a missing file, so links socat already removed don't
            // matter.
            File.Delete(ReaderPort);
            File.Delete(mSimPort);
        }
    }
}
