using System;
using System.Linq;
using System.Reflection;
using System.Text;
using quaviVan;
using quaviVan.Utils;
using quaviVan.Utils.NFC;
using quaviVan.Utils.NFC.TLV_Blocks;
using Xunit;

namespace iIDservice.Tests
{
    /// <summary>
    /// The library's parsing of reader answers and tag memory without a reader: PCAN answers, hardware information
    /// and NFC TLV blocks / NDEF messages
    /// </summary>
    public class ParsingTests
    {
        private static readonly Assembly LIBRARY = typeof(DocInterfaceControl).Assembly;

        private static object CallStatic(string _type, string _method, params object[] _args)
        {
            return LIBRARY.GetType(_type).GetMethod(_method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, _args);
        }

        private static object NewInternal(Type _type, params object[] _args)
        {
            return Activator.CreateInstance(_type, BindingFlags.Instance | BindingFlags.NonPublic, null, _args, null);
        }

        [Fact]
        public void PcanAnswer_LocalAddressFrom0x80000000_GivesFrame()
        {
            byte[] frame = (byte[])CallStatic("quaviVan.Protocols.Protocol_3000", "GetCommandToSend", (byte)0x04, new byte[] { 0x00 }, null, null);
            byte[] answer = new byte[] { 0x80, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x02 }
                .Concat(Encoding.ASCII.GetBytes(Convert.ToHexString(frame))).ToArray();

            Assert.Equal(frame, CallStatic("quaviVan.Protocols.Protocol_PCAN", "GetAnswerBytes", answer, 0x80000001u, 0x00000002u, true));
        }
    }
}
