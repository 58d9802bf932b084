using System;

namespace Dalrilor.Common.Android.Dex
{
    public class MethodIdentifier
    {
        /// <summary>
        /// Gets or sets the index of the class in the type list of the DEX file
        /// </summary>
        public ushort TypeIndex { get; set; }

        public string Type { get; set; }

        public PrototypeIdentifier Prototype { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
