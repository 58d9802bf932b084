/*
 * Lets an archivable object report its class names as a sequence of strings.
 */
using System.Collections.Generic;

namespace Dalrilor.iOS.Instruments.Archives
{
    public interface IClassInformation
    {
        IEnumerable<string> ClassNames
        {
            get;
        }
    }
}
