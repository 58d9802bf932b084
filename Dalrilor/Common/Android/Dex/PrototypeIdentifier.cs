using System.Collections.Generic;

namespace Dalrilor.Common.Android.Dex
{
    public class PrototypeIdentifier
    {
        public PrototypeIdentifier()
        {
            this.ParameterTypes = new List<string>();
        }

        /// <summary>
        /// Gets or sets the short descriptor for the prototype.
        /// </summary>
        public string Shorty { get; set; }

        /// <summary>
        /// Gets or sets a type descriptor which indicates the return type of the prototype.
        /// </summary>
        public string ReturnType { get; set; }

        /// <summary>
        /// Gets an index of the parameter types of the prototype.
        /// </summary>
        public List<string> ParameterTypes { get; private set; }
    }
}
