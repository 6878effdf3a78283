/*
 * Declares an internal class that has no fields or methods.
 */
namespace quaviVan.DocInterfaceFunctions
{
    internal class ThreadClass_UploadScript
    {
    }
}
