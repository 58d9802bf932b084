// Stand-in for NScrape (not served by NuGet here): the project imports NScrape.Forms.Xml without
// using any of its types, so this only makes the namespace exist.
namespace NScrape.Forms.Xml
{
    /// <summary>
    /// Forms read from XML. The project uses none; only its import of this namespace is served.
    /// </summary>
    internal static class NamespaceDoc
    {
    }
}
