/*
 * Declares an empty internal class with no members in Dalrilor.Common.
 */
namespace Dalrilor.Common
{
    class NamespaceGroupDoc
    {

    }
}
