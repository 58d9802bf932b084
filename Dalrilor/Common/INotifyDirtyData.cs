/*
 * The contract for objects that track unsaved changes, report when that state changes, and allow
 * it to be reset.
 */
using System;

namespace Dalrilor.Common
{
    public interface INotifyDirtyData
    {
        event EventHandler IsDirtyChanged;

        bool IsDirty { get; }

        void ClearDirty();
    }
}
