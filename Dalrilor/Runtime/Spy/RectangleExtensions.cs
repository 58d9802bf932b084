using System.Drawing;

namespace Dalrilor.Runtime.Spy
{
    /// <summary>
    /// Extension methods on <see cref="System.Drawing.Rectangle"/> and
    /// <see cref="System.Drawing.RectangleF"/>.
    /// </summary>
    public static class RectangleExtensions
    {
        public static Rectangle ToRectangle(this RectangleF rect)
        {
            // Each field is truncated toward zero, e.g. 10.9 becomes 10 and -0.5 becomes 0.
            return new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        }

        /// <summary>
        /// Finds a rectangle of a given size that can be fitted into the current rectangle, preserving the
        /// aspect ratio of the child rectangle.
        /// </summary>
        /// <param name="parent">The parent rectangle.</param>
        /// <param name="child">The size of the child rectangle. This method ignores the position of the child rectangle.</param>
        /// <returns>The size and position of the child rectangle.</returns>
        /// <example>
        /// The code
        /// <code>
        /// var parent = new Rectangle(10, 10, 100, 50);
        /// var child = new Rectangle(0, 0, 10, 30);
        /// 
        /// var result = parent.Fit(child);
        /// </code>
        /// returns { 52, 10, 16, 50 }, which is the largest rectangle that fits into the <paramref name="parent"/> rectangle
        /// and has the same aspect ratio as the <paramref name="child"/> rectangle.
        /// </example>
        public static Rectangle Fit(this Rectangle parent, Rectangle child)
        {
            return Fit(parent, child.Width, child.Height);
        }

        /// <summary>
        /// Finds a rectangle of a given size that can be fitted into the current rectangle, preserving the
        /// aspect ratio of the child rectangle.
        /// </summary>
        /// <param name="parent">The parent rectangle.</param>
        /// <param name="width">The width of the child rectangle.</param>
        /// <param name="height">The height of the child rectangle</param>
        /// <returns>The size and position of the child rectangle.</returns>
        /// <example>
        /// The code
        /// <code>
        /// var parent = new Rectangle(10, 10, 100, 50);
        /// 
        /// var result = parent.Fit(10, 30);
        /// </code>
        /// returns { 52, 10, 16, 50 }, which is the largest rectangle that fits into the <paramref name="parent"/> rectangle
        /// and has the same aspect ratio as the a rectangle that's <paramref name="width"/> wide and <paramref name="height"/> high.
        /// </example>
        public static Rectangle Fit(this Rectangle parent, int width, int height)
        {
            // Float division, so a zero child width or height gives infinity rather than throwing.
            var widthRatio = (float)parent.Width / (float)width;
            var heightRatio = (float)parent.Height / (float)height;

            // When width has more room, the height fills the parent and the width is centered.
            // With parent 100x50 and child 10x30, the ratios are 10 and about 1.667, so w = 16, p
            // = 42 and x = 52.
            if (widthRatio > heightRatio)
            {
                int w = (int)(width * heightRatio);
                int p = (parent.Width - w) / 2;
                return new Rectangle(parent.X + p, parent.Y, w, parent.Height);
            }
            else if (widthRatio < heightRatio)
            {
                // Width fills the parent and the height is centered; an odd leftover rounds the
                // offset down.
                int h = (int)(height * widthRatio);
                int p = (parent.Height - h) / 2;
                return new Rectangle(parent.X, parent.Y + p, parent.Width, h);
            }
            else
            {
                // Equal ratios mean the child already has the parent's aspect, so the parent is
                // returned as is.
                return new Rectangle(parent.X, parent.Y, parent.Width, parent.Height);
            }
        }
    }
}
