using quaviVan.Utils.HelperFunctions;
using System.ComponentModel.DataAnnotations;

namespace iIDservice.Models
{
    /// <summary>
    /// [Required] on the int properties always passes for value types, so an omitted page, offset
    /// or length binds as 0 instead of failing validation.
    /// </summary>
    public class ReadBytesParameters
    {
        /// <summary>
        /// Gets or sets the tag identifier.
        /// </summary>
        [Required]
        public string TagID { get; set; }
        /// <summary>
        /// Gets or sets the page number.
        /// </summary>
        [Required]
        public int PageNum { get; set; }
        /// <summary>
        /// Gets or sets from byte.
        /// </summary>
        [Required]
        public int FromByte { get; set; }
        /// <summary>
        /// Gets or sets the length bytes.
        /// </summary>
        [Required]
        public int LengthBytes { get; set; }

        /// <summary>
        /// Gets the tag identifier bytes.
        /// </summary>
        /// <returns></returns>
        internal byte[] GetTagID_Bytes()
        {
            // TagID holds hex text; HexConverter builds the byte form anew on every call, so
            // nothing is cached.
            return HexConverter.ToByteArray(TagID);
        }
    }

    /// <summary>
    /// Carries the same fields as ReadBytesParameters plus Data, so a result can be matched to the
    /// read that produced it.
    /// </summary>
    public class ReadBytesResult
    {
        /// <summary>
        /// Gets or sets the tag identifier.
        /// </summary>
        public string TagID { get; set; }
        /// <summary>
        /// Gets or sets the page number.
        /// </summary>
        public int PageNum { get; set; }
        /// <summary>
        /// Gets or sets from byte.
        /// </summary>
        public int FromByte { get; set; }
        /// <summary>
        /// Gets or sets the length bytes.
        /// </summary>
        public int LengthBytes { get; set; }
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        public string Data { get; set; }
    }
}
