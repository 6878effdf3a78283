/*
 * Declares an empty class in quaviVan.Functions with no members.
 */
using quaviVan.Exceptions;
using quaviVan.Interfaces;
using quaviVan.Utils;
using quaviVan.Utils.NFC.TLV_Blocks;
using quaviVan.Utils.NFC;

namespace quaviVan.Functions
{
    /// <summary>
    /// With no access modifier, this class is internal to its assembly.
    /// </summary>
    class ScanRead_v4
    {
    }
}
