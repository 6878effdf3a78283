/*
 * Holds one unsigned system-mask field, initialized to a fixed bit pattern.
 */
using quaviVan.Functions;
using quaviVan.Utils;
using quaviVan.Utils.DeviceParameters;

namespace quaviVan.DocInterfaceFunctions
{
    internal class Parameters_DocInterfaceControl
    {
        internal uint mSystemMask = 0xDEF;
    }
}
