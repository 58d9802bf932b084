namespace Dalrilor.iOS.Instruments.Archives
{
    /// <summary>
    /// Marks an object whose keys the <see cref="NSKeyedArchiver"/> writes in insertion order
    /// instead of sorting them.
    /// </summary>
    public interface ICustomSorting
    {
    }
}
