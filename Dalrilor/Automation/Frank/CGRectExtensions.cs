/*
 * Turns a deserialized iOS rectangle into a System.Drawing.Rectangle by casting each float to int.
 */
namespace Dalrilor.Automation.Frank
{
    using System;
    using System.Drawing;

    internal static class CGRectExtensions
    {
        public static Rectangle ToRectangle(this CGRect rect)
        {
            if (rect == null)
            {
                throw new ArgumentNullException(nameof(rect));
            }

            // Casts truncate toward zero: an origin x of 10.7 becomes 10, and a width of -0.5
            // becomes 0.
            return new Rectangle(
                new Point((int)rect.Origin.X, (int)rect.Origin.Y),
                new Size((int)rect.Size.Width, (int)rect.Size.Height));
        }
    }
}
