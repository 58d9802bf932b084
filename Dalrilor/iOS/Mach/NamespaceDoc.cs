/*
 * Declares an empty internal class with no members in Dalrilor.iOS.Mach.
 */
namespace Dalrilor.iOS.Mach
{
    class NamespaceDoc
    {

    }
}
