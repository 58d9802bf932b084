/*
 * Another empty internal class in Dalrilor.iOS.Apps, holding no code.
 */
namespace Dalrilor.iOS.Apps
{
    class NamespaceGroupDoc
    {

    }
}
