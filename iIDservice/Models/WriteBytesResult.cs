namespace iIDservice.Models
{
    /// <summary>
    /// Holds the parameters of a transponder write request that has been carried out.
    /// </summary>
    public class WriteBytesResult
    {
        /// <summary>
        /// The UID of the transponder to which the data was written.
        /// Specified as a hexadecimal <see cref="string"/> without prefixing or seperating characters i.e. <c>TagId:E007000012B3F639</c>
        /// </summary>
        public string? TagID { get; set; } = default;

        /// <summary>
        /// The number of the page in which the specified data was written.
        /// </summary>
        public int PageNum { get; set; } = default;

        /// <summary>
        /// The first byte from which the data was written to the corresponding page.
        /// Note that this refers to pages, not single bytes.
        /// So <c>FromByte: 0</c> means the first byte of the page, while <c>FromByte: 1</c> means the second.
        /// </summary>
        public int FromByte { get; set; } = default;

        /// <summary>
        /// The data or array of bytes written to the transponder in HEX notation.
        /// Specified as a <see cref="string"/> without prefixing or seperating characters i.e. <c>Data: 1234</c>.
        /// </summary>
        public string? Data { get; set; } = default;
    }
}
