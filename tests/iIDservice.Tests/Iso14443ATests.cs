/*
 * Writes byte ranges to the ISO14443A tag of a ReaderStandIn HF reader through the three
 * ISO14443A_3000 write methods. It then reads the first 12 user bytes back with
 * ReadBytes_TransparentHf. Write maps a method name to its call, so each InlineData row picks one
 * method while handler, UID, offset and data stay the same. The partial-block rows start or end
 * inside a block and expect the neighbouring bytes to be untouched. The unselectable-UID rows
 * expect the two select-mode methods to return false.
 */
using System;
using quaviVan;
using quaviVan.Functions.SubFunctions;
using quaviVan.Interfaces;
using quaviVan.Utils;
using Xunit;

namespace iIDservice.Tests
{
    /// <summary>
    /// ISO14443A_3000 byte writes (transparent and select mode) against the HF stand-in's ISO14443A tag,
    /// whose user memory (from page 4) starts with byte k = 16 + k
    /// </summary>
    [Collection("service")]
    public class Iso14443ATests
    {
        private static readonly byte[] TAG_UID = { 0x04, 0xA1, 0xB2, 0xC3 };

        private static bool Write(string _method, ICommunicationHandler _handler, byte[] _uid, int _from, byte[] _data)
        {
            // Any name other than the two listed falls through to the multiple-blocks write.
            return _method switch
            {
                "TransparentHf" => ISO14443A_3000.WriteBytes_TransparentHf(_handler, _uid, _from, _data, false),
                "TransparentISO14443" => ISO14443A_3000.WriteBytes_TransparentISO14443(_handler, _uid, _from, _data, false),
                _ => ISO14443A_3000.WriteBytes_TransparentISO14443MultipleBlocks(_handler, _uid, _from, _data, false)
            };
        }

        [Theory]
        [InlineData("TransparentHf", 5, "AABBCC")]                       // start inside a block
        [InlineData("TransparentHf", 4, "AABB")]                         // end inside a block
        [InlineData("TransparentISO14443", 5, "AABBCC")]
        [InlineData("TransparentISO14443", 4, "AABB")]
        [InlineData("TransparentISO14443MultipleBlocks", 5, "AABBCC")]
        [InlineData("TransparentISO14443MultipleBlocks", 4, "AABB")]
        public void WriteBytes_PartialBlocks_ChangesOnlyTheGivenBytes(string _method, int _from, string _hex)
        {
            using var standIn = new ReaderStandIn("--reader", "hf");
            var control = new DocInterfaceControl(InterfaceCommunicationSettings.GetForSerialDevice(0, standIn.ReaderPort, 57600), 1356);
            Assert.True(control.Initialize());
            byte[] data = Convert.FromHexString(_hex);
            // Expected first 12 bytes: the initial pattern with the data laid over it at _from.
            // For example, _from 5 with AABBCC gives 10 11 12 13 14 AA BB CC 18 19 1A 1B.
            byte[] expected = new byte[12];
            for (int k = 0; k < expected.Length; k++)
            {
                expected[k] = (byte)(16 + k);
            }
            data.CopyTo(expected, _from);

            Assert.True(Write(_method, control.CommunicationHandler, TAG_UID, _from, data));
            // Reads from byte 0, so bytes outside the written range are checked too.
            byte[] read = ISO14443A_3000.ReadBytes_TransparentHf(control.CommunicationHandler, TAG_UID, 0, expected.Length);
            control.Terminate();

            Assert.Equal(expected, read);
        }

        [Theory]
        [InlineData("TransparentISO14443")]
        [InlineData("TransparentISO14443MultipleBlocks")]
        public void WriteBytes_TagNotSelectable_ReturnsFalse(string _method)
        {
            using var standIn = new ReaderStandIn("--reader", "hf");
            var control = new DocInterfaceControl(InterfaceCommunicationSettings.GetForSerialDevice(0, standIn.ReaderPort, 57600), 1356);
            Assert.True(control.Initialize());

            // UID 01 02 03 04 is not the tag's UID, so the write must return false.
            bool written = Write(_method, control.CommunicationHandler, new byte[] { 0x01, 0x02, 0x03, 0x04 }, 4, new byte[] { 0xAA, 0xBB, 0xCC, 0xDD });
            control.Terminate();

            Assert.False(written);
        }
    }
}
