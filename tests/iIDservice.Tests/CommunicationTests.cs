/*
 * Tests drive the library's internal port classes and communication handler by reflection, using
 * loopback sockets or socat pty pairs. NewPort builds UdpComPort or TcpComPort through their
 * non-public constructors. Call invokes a public method or property getter by name. Field reads
 * private fields, and chains of Field calls reach the thread objects that the tests join. PortLock
 * returns the port's lock object, and the tests hold it while they open, close or terminate. Peer
 * builds a control together with the far end that plays the reader. Every wait on a thread, a
 * socket or IsOpen is bounded by WAIT_MS.
 */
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
        /// <summary>
        /// Port 9 is the well-known discard port. It serves as the remote end for ports that never
        /// need an answer.
        /// </summary>
        private static readonly IPEndPoint DISCARD = new IPEndPoint(IPAddress.Loopback, 9);

        /// <summary>
        /// Binding to port 0 lets the OS choose an unused port. The probe is disposed on return, so
        /// the port under test can bind that port afterwards.
        /// </summary>
        private static IPEndPoint FreeUdpEndPoint()
        {
            using var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return (IPEndPoint)probe.Client.LocalEndPoint;
        }

        private static object Field(object _target, string _name)
        {
            // A name with no matching field makes GetField return null, and GetValue then throws
            // NullReferenceException.
            return _target.GetType().GetField(_name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_target);
        }

        private static object PortLock(object _port)
        {
            // This takes the first non-public instance field whose name ends in "Lock"; the tests
            // lock on that object.
            return _port.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).First(_field => _field.Name.EndsWith("Lock")).GetValue(_port);
        }

        private static object Call(object _target, string _member, params object[] _args)
        {
            // A public method is tried first, then a property getter, so names such as IsOpen work
            // in either form.
            MethodInfo method = _target.GetType().GetMethod(_member) ?? _target.GetType().GetProperty(_member).GetMethod;
            return method.Invoke(_target, _args);
        }

        /// <summary>
        /// UdpComPort bound to _udpEndPoint, or TcpComPort connecting to _listener
        /// </summary>
        private static object NewPort(string _portClass, IPEndPoint _udpEndPoint, TcpListener _listener)
        {
            // UDP gets its local endpoint and DISCARD as the remote end. TCP gets the listener's
            // endpoint and null as the second argument.
            object[] args = _portClass == "UdpComPort" ? new object[] { _udpEndPoint, DISCARD } : new object[] { (IPEndPoint)_listener.LocalEndpoint, null };
            // The type is looked up in DocInterfaceControl's assembly, and its constructor is
            // non-public.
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
                // With the lock held, the opening thread started by OpenPortStart cannot get on
                // until ClosePort has been called.
                lock (PortLock(port))
                {
                    Call(port, "OpenPortStart");
                    Call(port, "ClosePort");
                }
                ((Thread)Field(Field(port, "mOpeningThread"), "mOP_ThreadObject")).Join(WAIT_MS);

                // After the opening thread ended, the port must still count as closing and must
                // not be open.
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
                // Only TCP needs the connection accepted; otherwise the port's read would have no
                // peer.
                if (_portClass == "TcpComPort")
                    accepted = listener.AcceptSocket();

                // Nothing is sent to the port, so this read of 16 bytes keeps waiting.
                var read = new Thread(() => Call(port, "ReadBytes", 16)) { IsBackground = true };
                read.Start();
                // The 200 ms give the read time to start waiting before ClosePort runs.
                Thread.Sleep(200);
                var close = new Thread(() => Call(port, "ClosePort")) { IsBackground = true };
                close.Start();

                // Both threads must end: the close must not hang on the read, and the read must
                // return.
                Assert.True(close.Join(WAIT_MS));
                Assert.True(read.Join(WAIT_MS));
            }
            finally
            {
                // release a read that still waits
                using (var sender = new UdpClient())
                    sender.Send(new byte[] { 0 }, 1, udpEndPoint);
                // The test's end of the TCP connection, which exists only for TcpComPort.
                accepted?.Dispose();
                listener.Stop();
            }
        }

        [Theory]
        [InlineData(10)]
        [InlineData(0)]
        public void TerminateWhileOpening_EndsCommunicationThread(int _portType)
        {
            // Type 10 uses LAN settings with a free UDP endpoint. Type 0 uses PCAN settings on a
            // path the test never creates.
            InterfaceCommunicationSettings settings = _portType == 10
                ? InterfaceCommunicationSettings.GetForLanDevice(10, FreeUdpEndPoint(), DISCARD, 1, 2)
                : InterfaceCommunicationSettings.GetForPcanDevice(0, "/tmp/iid-no-such-port", 1, 2);
            var control = new DocInterfaceControl(settings, 1356);
            ICommunicationHandler handler = control.CommunicationHandler;

            Thread worker;
            // With the port lock held, the communication thread's opening stays blocked while
            // Terminate is called.
            lock (PortLock(Field(handler, "mComPort")))
            {
                control.StartInitialize();
                worker = (Thread)Field(Field(handler, "mCommThread"), "mC_ThreadObject");
                SpinWait.SpinUntil(() => worker.ThreadState.HasFlag(ThreadState.WaitSleepJoin), WAIT_MS); // waits for the opening
                control.Terminate();
            }

            // Once the lock is released, the communication thread must end within WAIT_MS.
            Assert.True(worker.Join(WAIT_MS));
        }

        /// <summary>
        /// Opens the control's port and sends five 2-byte commands one after the other without waiting for an answer
        /// </summary>
        private static void OpenAndSendFiveCommands(DocInterfaceControl _control)
        {
            ICommunicationHandler handler = _control.CommunicationHandler;
            handler.OpenPort();
            // The sends follow right away, so they must not start before the handler reports the
            // port open.
            Assert.True(SpinWait.SpinUntil(() => handler.IsOpen, WAIT_MS));

            // Five commands of two bytes each: five datagrams on UDP, ten bytes on serial.
            for (byte i = 0; i < 5; i++)
                handler.SendOnly(new byte[] { 0x7E, i });
        }

        [Fact]
        public void Lan_SendOnlyInQuickSuccession_SendsEveryCommand()
        {
            using var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // Receive throws SocketException after 2 s, which ends the count below 5 instead of
            // hanging.
            receiver.Client.ReceiveTimeout = WAIT_MS;
            var control = new DocInterfaceControl(InterfaceCommunicationSettings.GetForLanDevice(10, FreeUdpEndPoint(), (IPEndPoint)receiver.Client.LocalEndPoint, 1, 2), 1356);
            OpenAndSendFiveCommands(control);

            int received = 0;
            try
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                // Each datagram counts as one command.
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
            using var peer = new Peer("serial");
            // ReadByte throws TimeoutException after 500 ms without data, which ends the counting
            // loop.
            peer.Serial.ReadTimeout = 500;
            OpenAndSendFiveCommands(peer.Control);

            int received = 0;
            try
            {
                // A serial line keeps no message bounds, so bytes are counted: 5 × 2 = 10.
                for (; received < 10; received++)
                    peer.Serial.ReadByte();
            }
            catch (TimeoutException) { }

            Assert.Equal(10, received);
        }

        /// <summary>
        /// A control of the given kind ("lan": UDP on loopback, "serial" or "pcan": one end of a socat pty pair) and the reader's end of it
        /// </summary>
        private sealed class Peer : IDisposable
        {
            /// <summary>
            /// The process id and a static counter make each Peer's pty link names unique.
            /// </summary>
            private static int mCount;
            private readonly string mName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "iid-" + Environment.ProcessId + "-peer" + Interlocked.Increment(ref mCount));
            private readonly System.Diagnostics.Process mSocat;
            private readonly UdpClient mUdp;
            /// <summary>
            /// The control's local UDP endpoint; Send on a lan peer targets it.
            /// </summary>
            private readonly IPEndPoint mControlEndPoint = FreeUdpEndPoint();

            public DocInterfaceControl Control { get; }
            public System.IO.Ports.SerialPort Serial { get; }

            public Peer(string _kind)
            {
                if (_kind == "lan")
                {
                    mUdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                    Control = new DocInterfaceControl(InterfaceCommunicationSettings.GetForLanDevice(10, mControlEndPoint, (IPEndPoint)mUdp.Client.LocalEndPoint, 1, 2), 1356);
                    // A lan peer needs no pty. It returns here, leaving mSocat and Serial null.
                    return;
                }
                // socat joins two ptys. The control uses link "-a", and the reader side opens
                // "-b".
                mSocat = System.Diagnostics.Process.Start("socat", "pty,raw,echo=0,link=" + mName + "-a pty,raw,echo=0,link=" + mName + "-b");
                // The result is not checked; a missing link fails when Serial.Open runs.
                SpinWait.SpinUntil(() => System.IO.File.Exists(mName + "-a") && System.IO.File.Exists(mName + "-b"), WAIT_MS);
                Serial = new System.IO.Ports.SerialPort(mName + "-b", 57600);
                Serial.Open();
                // serial and pcan both use link "-a", with different settings.
                Control = new DocInterfaceControl(_kind == "pcan" ? InterfaceCommunicationSettings.GetForPcanDevice(0, mName + "-a", 1, 2)
                    : InterfaceCommunicationSettings.GetForSerialDevice(0, mName + "-a", 57600), 1356);
            }

            /// <summary>
            /// Sends bytes to the control, as its reader would
            /// </summary>
            public void Send(params byte[] _data)
            {
                // mUdp is set only for a lan peer; otherwise the bytes go out through the pty.
                if (mUdp != null)
                    mUdp.Send(_data, _data.Length, mControlEndPoint);
                else
                    Serial.Write(_data, 0, _data.Length);
            }

            public void Dispose()
            {
                // The control is terminated before its far end is closed.
                Control.Terminate();
                mUdp?.Dispose();
                Serial?.Dispose();
                if (mSocat == null)
                    return;
                // socat is stopped and its exit awaited before the links are deleted. File.Delete
                // does not throw when a link is already gone.
                mSocat.Kill();
                mSocat.WaitForExit();
                System.IO.File.Delete(mName + "-a");
                System.IO.File.Delete(mName + "-b");
            }
        }

        [Theory]
        [InlineData("lan")]
        [InlineData("serial")]
        [InlineData("pcan")]
        public void ReceiveOnly_AnswerReadAfterTheWaitEnded_NextReceiveWaitsForItsOwn(string _kind)
        {
            using var peer = new Peer(_kind);
            ICommunicationHandler handler = peer.Control.CommunicationHandler;
            handler.OpenPort();
            Assert.True(SpinWait.SpinUntil(() => handler.IsOpen, WAIT_MS));
            // Set before the receives, because the test sends bare single bytes.
            handler.ProtocolCheckDisable = true;

            // Byte 1 reaches the port 100 ms before a ReceiveOnly that waits 0 ms.
            peer.Send(1);
            Thread.Sleep(100);
            handler.ReceiveOnly(false, 0); // the wait ends before the thread reads the byte
            Thread.Sleep(100);
            // Byte 2 is sent 200 ms later from another task, while the next ReceiveOnly already
            // waits.
            _ = System.Threading.Tasks.Task.Run(() => { Thread.Sleep(200); peer.Send(2); });

            // The second receive must return its own byte 2, not the byte 1 left over from the
            // ended wait.
            Assert.Equal(new byte[] { 2 }, handler.ReceiveOnly(false, WAIT_MS));
        }

        [Theory]
        [InlineData("lan")]
        [InlineData("serial")]
        [InlineData("pcan")]
        public void OpenPort_AgainAfterThePortDropped_StaysOpen(string _kind)
        {
            using var peer = new Peer(_kind);
            ICommunicationHandler handler = peer.Control.CommunicationHandler;
            handler.OpenPort();
            Assert.True(SpinWait.SpinUntil(() => handler.IsOpen, WAIT_MS));
            // The port and the old communication thread are captured before the drop.
            object port = Field(handler, "mComPort");
            var oldThread = (Thread)Field(Field(handler, "mCommThread"), "mC_ThreadObject");

            Call(port, "ClosePort"); // the port drops
            // The lock keeps the new opening from completing while the old thread has to end.
            lock (PortLock(port))
            {
                handler.OpenPort(); // the old communication thread ends while the port opens again
            }

            // The old thread must end, and the handler must report the port open again.
            Assert.True(oldThread.Join(WAIT_MS));
            Assert.True(SpinWait.SpinUntil(() => handler.IsOpen, WAIT_MS));
        }

        [Fact]
        public void Udp_OpenPortStartTwice_PortStaysOpen()
        {
            // A UDP port needs no listener, so null is passed.
            object port = NewPort("UdpComPort", FreeUdpEndPoint(), null);
            Thread first;
            lock (PortLock(port))
            {
                Call(port, "OpenPortStart");
                // The second OpenPortStart replaces this field, so the first thread is saved
                // before it runs.
                first = (Thread)Field(Field(port, "mOpeningThread"), "mOP_ThreadObject");
                Call(port, "OpenPortStart");
            }
            // Both opening threads must end and the port must stay open; it is then closed to free
            // the socket.
            Assert.True(first.Join(WAIT_MS));
            Assert.True(((Thread)Field(Field(port, "mOpeningThread"), "mOP_ThreadObject")).Join(WAIT_MS));

            Assert.True((bool)Call(port, "IsOpen"));
            Call(port, "ClosePort");
        }
    }
}
