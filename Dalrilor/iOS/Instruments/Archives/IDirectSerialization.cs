namespace Dalrilor.iOS.Instruments.Archives
{
    /// <summary>
    /// Marks a keyed object whose plain values (strings, numbers) the <see cref="NSKeyedArchiver"/>
    /// writes in place rather than as references to entries of <c>$objects</c>.
    /// </summary>
    public interface IDirectSerialization
    {
    }
}
