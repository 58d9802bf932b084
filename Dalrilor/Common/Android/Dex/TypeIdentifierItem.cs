/*
 * A type_id_item: index into string_ids of the type's descriptor string.
 */
namespace Dalrilor.Common.Android.Dex
{
    internal struct TypeIdentifierItem
    {
        public uint DescriptorIndex;
    }
}
