/*
 * Holds the laid-out elements of a boot screen, filled by Bootsplash.GetDefaultBootScreen and
 * painted by RenderBootScreen.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

namespace Dalrilor.Devices
{
    public class BootsplashContents : IDisposable
    {
        public Size Size { get; set; }

        public Bitmap BootImage { get; set; }

        public Point? BootImagePosition { get; set; }

        public Rectangle? ProgressBarForeground { get; set; }

        public Rectangle? ProgressBarBackground { get; set; }

        public Collection<Tuple<string, Point>> StatusMessages { get; } = new Collection<Tuple<string, Point>>();

        /// <summary>
        /// Only BootImage holds a disposable resource; nulling it makes a second Dispose a no-op.
        /// </summary>
        public void Dispose()
        {
            BootImage?.Dispose();
            BootImage = null;
        }
    }
}
