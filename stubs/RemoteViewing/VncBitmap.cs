// Stands in for the RemoteViewing library (RFB/VNC server), which NuGet does not serve here:
// copying a System.Drawing bitmap into a framebuffer.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using RemoteViewing.Vnc;

namespace RemoteViewing.Windows.Forms
{
    /// <summary>
    /// Bitmap helpers for framebuffers.
    /// </summary>
    public static class VncBitmap
    {
        /// <summary>
        /// Copies a rectangle of a bitmap into a framebuffer at (<paramref name="targetX"/>, <paramref name="targetY"/>),
        /// converting to the framebuffer's pixel format. The caller holds the framebuffer's SyncRoot.
        /// </summary>
        public static void CopyToFramebuffer(Bitmap source, VncRectangle sourceRectangle, VncFramebuffer target, int targetX, int targetY)
        {
            var data = source.LockBits(
                new Rectangle(sourceRectangle.X, sourceRectangle.Y, sourceRectangle.Width, sourceRectangle.Height),
                ImageLockMode.ReadOnly,
                PixelFormat.Format32bppArgb);

            try
            {
                // 32bppArgb lies in memory as B, G, R, A: the RGB32 format.
                int stride = sourceRectangle.Width * 4;
                var pixels = new byte[stride * sourceRectangle.Height];
                for (int row = 0; row < sourceRectangle.Height; row++)
                {
                    Marshal.Copy(data.Scan0 + (row * data.Stride), pixels, row * stride, stride);
                }

                VncPixelFormat.Copy(
                    pixels, sourceRectangle.Width, stride, VncPixelFormat.RGB32, new VncRectangle(0, 0, sourceRectangle.Width, sourceRectangle.Height),
                    target.GetBuffer(), target.Width, target.Stride, target.PixelFormat, targetX, targetY);
            }
            finally
            {
                source.UnlockBits(data);
            }
        }
    }
}
