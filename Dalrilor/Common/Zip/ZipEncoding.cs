using System.Text;

namespace Dalrilor.Common.Zip
{
    /// <summary>
    /// Defines the encoding of zip files.
    /// </summary>
    public static class ZipEncoding
    {
        /// <summary>
        /// Created lazily, so the code page provider is only used the first time the encoding is
        /// needed.
        /// </summary>
        private static Encoding @default;

        /// <summary>
        /// Gets the <see cref="Encoding"/> of zip entry names.
        /// </summary>
        public static Encoding Default
        {
            get
            {
                if (@default == null)
                {
                    // The provider is used directly because .NET Core and later do not expose code
                    // page 437 through Encoding.GetEncoding unless the provider is registered.
                    @default = CodePagesEncodingProvider.Instance.GetEncoding(437);
                }

                return @default;
            }
        }
    }
}
