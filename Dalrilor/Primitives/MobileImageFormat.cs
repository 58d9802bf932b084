using System;
using System.Drawing.Imaging;

namespace Dalrilor.Primitives
{
    /// <summary>
    /// Image formats of application icons that <see cref="ImageFormat"/> does not list.
    /// </summary>
    public static class MobileImageFormat
    {
        /// <summary>
        /// Gets the WebP format. It is one instance, so formats compare to it with ==.
        /// </summary>
        public static ImageFormat WebP { get; } = new ImageFormat(new Guid("b96b3cb7-0728-11d3-9d7b-0000f81ef32e"));
    }
}
