namespace Dalrilor.Widgets
{
    /// <summary>
    /// Exists to make sure that this namespace shows the correct documentation in NDoc
    /// </summary>
    class NamespaceDoc
    {
        //Intentionally left empty
    }
}
