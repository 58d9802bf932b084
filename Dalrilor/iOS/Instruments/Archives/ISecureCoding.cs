namespace Dalrilor.iOS.Instruments.Archives
{
    /// <summary>
    /// Marks an object that encodes itself with keys (as an NSSecureCoding class does): the
    /// <see cref="NSKeyedArchiver"/> writes each entry under its own key instead of as an
    /// <c>NS.keys</c>/<c>NS.objects</c> dictionary.
    /// </summary>
    public interface ISecureCoding
    {
    }
}
