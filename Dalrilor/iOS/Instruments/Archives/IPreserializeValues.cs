/*
 * Exposes a sequence of key names; NSUrl uses it to name its relative-URL key.
 */
using System.Collections.Generic;

namespace Dalrilor.iOS.Instruments.Archives
{
    public interface IPreserializeValues
    {
        IEnumerable<string> Values
        {
            get;
        }
    }
}
