using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using quaviVan;
using quaviVan.Interfaces;
using quaviVan.Utils;
using Xunit;

namespace iIDservice.Tests
{
    /// <summary>
    /// The library's LAN ports (UDP, TCP) and communication handlers on loopback only, without a reader: closing while a port
    /// is being opened or read, and commands sent one after the other without an answer (also on a serial port: a socat pty pair). Where an opening has to be still
    /// pending when the port is closed, the test holds the port's lock (the opening thread waits for it in OpenPort).
    /// </summary>
    public class CommunicationTests
    {
        private const int WAIT_MS = 2000;
        private static readonly IPEndPoint DISCARD = new IPEndPoint(IPAddress.Loopback, 9);

        private static IPEndPoint FreeUdpEndPoint()
        {
            using var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return (IPEndPoint)probe.Client.LocalEndPoint;
        }

        private static object Field(object _target, string _name)
        {
            return _target.GetType().GetField(_name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_target);
        }

        private static object PortLock(object _port)
        {
            return _port.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).First(_field => _field.Name.EndsWith("Lock")).GetValue(_port);
        }

        private static object Call(object _target, string _member, params object[] _args)
        {
            MethodInfo method = _target.GetType().GetMethod(_member) ?? _target.GetType().GetProperty(_member).GetMethod;
            return method.Invoke(_target, _args);
        }

        /// <summary>
        /// UdpComPort bound to _udpEndPoint, or TcpComPort connecting to _listener
        /// </summary>
        private static object NewPort(string _portClass, IPEndPoint _udpEndPoint, TcpListener _listener)
        {
            object[] args = _portClass == "UdpComPort" ? new object[] { _udpEndPoint, DISCARD } : new object[] { (IPEndPoint)_listener.LocalEndpoint, null };
            return Activator.CreateInstance(typeof(DocInterfaceControl).Assembly.GetType("quaviVan.Communication." + _portClass),
                BindingFlags.Instance | BindingFlags.NonPublic, null, args, null);
        }

        [Theory]
        [InlineData("UdpComPort")]
        [InlineData("TcpComPort")]
        public void ClosePort_WhileOpeningPending_PortStaysClosed(string _portClass)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                object port = NewPort(_portClass, FreeUdpEndPoint(), listener);
                lock (PortLock(port))
                {
                    Call(port, "OpenPortStart");
                    Call(port, "ClosePort");
                }
                ((Thread)Field(Field(port, "mOpeningThread"), "mOP_ThreadObject")).Join(WAIT_MS);

                Assert.True((bool)Call(port, "IsClosing"));
                Assert.False((bool)Call(port, "IsOpen"));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Theory]
        [InlineData("UdpComPort")]
        [InlineData("TcpComPort")]
        public void ClosePort_WhileReadWaitsForData_Returns(string _portClass)
        {
            IPEndPoint udpEndPoint = FreeUdpEndPoint();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Socket accepted = null;
            try
            {
                object port = NewPort(_portClass, udpEndPoint, listener);
                Call(port, "OpenPort");
                Assert.True((bool)Call(port, "IsOpen"));
                if (_portClass == "TcpComPort")
                    accepted = listener.AcceptSocket();

                var read = new Thread(() => Call(port, "ReadBytes", 16)) { IsBackground = true };
                read.Start();
                Thread.Sleep(200);
                var close = new Thread(() => Call(port, "ClosePort")) { IsBackground = true };
                close.Start();

                Assert.True(close.Join(WAIT_MS));
                Assert.True(read.Join(WAIT_MS));
            }
            finally
            {
                // release a read that still waits
                using (var sender = new UdpClient())
                    sender.Send(new byte[] { 0 }, 1, udpEndPoint);
                accepted?.Dispose();
                listener.Stop();
            }
        }

        [Theory]
        [InlineData(10)]
        [InlineData(0)]
        public void TerminateWhileOpening_EndsCommunicationThread(int _portType)
        {
            InterfaceCommunicationSettings settings = _portType == 10
                ? InterfaceCommunicationSettings.GetForLanDevice(10, FreeUdpEndPoint(), DISCARD, 1, 2)
                : InterfaceCommunicationSettings.GetForPcanDevice(0, "/tmp/iid-no-such-port", 1, 2);
            var control = new DocInterfaceControl(settings, 1356);
            ICommunicationHandler handler = control.CommunicationHandler;

            Thread worker;
            lock (PortLock(Field(handler, "mComPort")))
            {
                control.StartInitialize();
                worker = (Thread)Field(Field(handler, "mCommThread"), "mC_ThreadObject");
                SpinWait.SpinUntil(() => worker.ThreadState.HasFlag(ThreadState.WaitSleepJoin), WAIT_MS); // waits for the opening
                control.Terminate();
            }

            Assert.True(worker.Join(WAIT_MS));
        }

        /// <summary>
        /// Opens the control's port and sends five 2-byte commands one after the other without waiting for an answer
        /// </summary>
        private static void OpenAndSendFiveCommands(DocInterfaceControl _control)
        {
            ICommunicationHandler handler = _control.CommunicationHandler;
            handler.OpenPort();
            Assert.True(SpinWait.SpinUntil(() => handler.IsOpen, WAIT_MS));

            for (byte i = 0; i < 5; i++)
                handler.SendOnly(new byte[] { 0x7E, i });
        }

        [Fact]
        public void Lan_SendOnlyInQuickSuccession_SendsEveryCommand()
        {
            using var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            receiver.Client.ReceiveTimeout = WAIT_MS;
            var control = new DocInterfaceControl(InterfaceCommunicationSettings.GetForLanDevice(10, FreeUdpEndPoint(), (IPEndPoint)receiver.Client.LocalEndPoint, 1, 2), 1356);
            OpenAndSendFiveCommands(control);

            int received = 0;
            try
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                for (; received < 5; received++)
                    receiver.Receive(ref from);
            }
            catch (SocketException) { }
            control.Terminate();

            Assert.Equal(5, received);
        }

        [Fact]
        public void Serial_SendOnlyInQuickSuccession_SendsEveryCommand()
        {
            string name = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "iid-" + Environment.ProcessId + "-send");
            using var socat = System.Diagnostics.Process.Start("socat", "pty,raw,echo=0,link=" + name + "-a pty,raw,echo=0,link=" + name + "-b");
            SpinWait.SpinUntil(() => System.IO.File.Exists(name + "-a") && System.IO.File.Exists(name + "-b"), WAIT_MS);
            using var receiver = new System.IO.Ports.SerialPort(name + "-b", 57600) { ReadTimeout = 500 };
            receiver.Open();
            var control = new DocInterfaceControl(InterfaceCommunicationSettings.GetForSerialDevice(0, name + "-a", 57600), 1356);
            OpenAndSendFiveCommands(control);

            int received = 0;
            try
            {
                for (; received < 10; received++)
                    receiver.ReadByte();
            }
            catch (TimeoutException) { }
            control.Terminate();
            socat.Kill();
            socat.WaitForExit();
            System.IO.File.Delete(name + "-a");
            System.IO.File.Delete(name + "-b");

            Assert.Equal(10, received);
        }
    }
}
