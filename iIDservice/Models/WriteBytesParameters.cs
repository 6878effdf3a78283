using quaviVan.Utils.HelperFunctions;
using System.ComponentModel.DataAnnotations;

namespace iIDservice.Models
{
    /// <summary>
    /// Defines parameters for the transponder write request.
    /// </summary>
    public class WriteBytesParameters
    {
        /// <summary>
        /// The UID of the transponder to which to write the data.
        /// Please specify the UID as a hexadecimal <see cref="string"/> without prefixing or seperating characters i.e. <c>TagId:E007000012B3F639</c>
        /// </summary>
        [Required]
        public string? TagID { get; set; } = default;

        /// <summary>
        /// The number of the page in which to write the specified data.
        /// </summary>
        [Required]
        public int PageNum { get; set; } = default;

        /// <summary>
        /// The first byte from which to start writing the data to the corresponding page.
        /// Note that this refers to pages, not single bytes.
        /// So <c>FromByte: 0</c> means the first byte of the page, while <c>FromByte: 1</c> means the second.
        /// </summary>
        [Required]
        public int FromByte { get; set; } = default;

        /// <summary>
        /// The data or array of bytes to write to the transponder in HEX notation.
        /// Please specify the data as a <see cref="string"/> without prefixing or seperating characters i.e. <c>Data: 1234</c>.
        /// </summary>
        [Required]
        public string? Data { get; set; } = default;

        /// <summary>
        /// Conditionally returns the Tag ID bytes after converting if from the original hex string.
        /// </summary>
        /// <returns></returns>
        internal byte[] GetTagID_Bytes()
        {
            // The hex string is converted on every call and nothing is cached. It must be plain
            // hex digits, e.g. E007000012B3F639 is sixteen digits, giving eight bytes.
            return HexConverter.ToByteArray(this.TagID);
        }

        /// <summary>
        /// Conditionally returns the data bytes after converting if from the original hex string.
        /// </summary>
        /// <returns></returns>
        internal byte[] GetData_Bytes()
        {
            // Two hex digits make one byte, so "1234" gives the two bytes 0x12 and 0x34. These
            // bytes are written starting at FromByte within page PageNum.
            return HexConverter.ToByteArray(this.Data);
        }
    }
}
