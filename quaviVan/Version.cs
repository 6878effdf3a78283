/*
 * Exposes the assembly version without its last component.
 */
namespace quaviVan
{
    public static class Version
    {
        public static string LibraryVersion
        {
            get
            {
                string _retVal = typeof(Version).Assembly.GetName().Version.ToString();
                // Cuts at the last dot, so a.b.c.d becomes a.b.c.
                return _retVal.Substring(0, _retVal.LastIndexOf("."));
            }
        }
    }
}
