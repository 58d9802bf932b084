/*
 * Snapshot request options bound to camelCase keys; each count limit defaults to int.MaxValue and
 * traversal defaults to parents before children unless a caller changes them.
 */
using Dalrilor.Devices.iOS.Webkit;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    internal class SnapshotParameters
    {
        [MapperProperty(PropertyName = "maxChildren")]
        public int MaxChildren { get; set; } = int.MaxValue;

        [MapperProperty(PropertyName = "traverseFromParentsToChildren")]
        public bool TraverseFromParentsToChildren { get; set; } = true;

        [MapperProperty(PropertyName = "maxArrayCount")]
        public int MaxArrayCount { get; set; } = int.MaxValue;

        [MapperProperty(PropertyName = "maxDepth")]
        public int MaxDepth { get; set; } = int.MaxValue;
    }
}
