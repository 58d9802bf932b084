/*
 * Builds a device boot screen in two steps. GetDefaultBootScreen lays out a BootsplashContents
 * from the device resolution: a centered iOS boot image, a progress bar and word-wrapped status
 * text. RenderBootScreen paints that contents onto a black bitmap, and the stream overloads chain
 * both steps and write JPEG. The layout hangs from progressY, which is the screen's middle or the
 * bottom edge of the iOS image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Dalrilor.Primitives;

namespace Dalrilor.Devices
{
    public static class Bootsplash
    {
        /// <summary>
        /// Gap in pixels between progressY and the top of the progress bar; the status text starts
        /// a further 20 pixels lower.
        /// </summary>
        private const int ProgressBarVerticalSpace = 75;

        private const int ProgressBarWidth = 250;

        private const int ProgressBarHeight = 5;
        private static readonly Brush ProgressBarBackground = new SolidBrush(Color.FromArgb(74, 74, 74));
        /// <summary>
        /// Also serves as the text brush for status messages in RenderBootScreen.
        /// </summary>
        private static readonly Brush ProgressBarForeground = new SolidBrush(Color.FromArgb(246, 246, 246));
        /// <summary>
        /// Sized in pixels, so the text height does not depend on the 96 DPI set on the bitmaps.
        /// </summary>
        private static readonly Font StatusFont = new Font(FontFamily.GenericSansSerif, 15, GraphicsUnit.Pixel);

        public static void GetDefaultBootScreen(Stream bootscreenStream, IDevice device)
        {
            // A null progress leaves the progress bar out of the image.
            GetDefaultBootScreen(bootscreenStream, device, null);
        }

        public static void GetDefaultBootScreen(Stream bootscreenStream, IDevice device, int? progress, string statusMessage = null)
        {
            // Disposing the contents frees the boot image bitmap once it has been painted onto the
            // rendered screen.
            using (var contents = GetDefaultBootScreen(device, progress, statusMessage))
            {
                using (Bitmap bootScreen = RenderBootScreen(contents))
                {
                    bootScreen.Save(bootscreenStream, ImageFormat.Jpeg);
                }
            }
        }

        public static BootsplashContents GetDefaultBootScreen(IDevice device, int? progress, string statusMessage = null)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            var contents = new BootsplashContents();

            contents.Size = new Size(device.Resolution.Width, device.Resolution.Height);

            // Without an iOS boot image, the bar and text hang from the vertical middle of the
            // screen.
            int progressY = (contents.Size.Height / 2);

            if (device.Configuration.OperatingSystem == MobileOperatingSystem.iOS)
            {
                contents.BootImage = new Bitmap(EmbeddedResources.iOSBootScreen);

                int bootImageX = contents.Size.Width / 2;
                int bootImageY = contents.Size.Height / 2;

                // Centers the image: on a 750x1334 screen a 200x200 image lands at (275, 567), and
                // progressY becomes 767.
                bootImageX -= contents.BootImage.Width / 2;
                bootImageY -= contents.BootImage.Height / 2;

                contents.BootImagePosition = new Point(bootImageX, bootImageY);

                progressY = bootImageY + contents.BootImage.Height;
            }

            // A progress that is null or outside 0 to 100 leaves both bar rectangles null, so no
            // bar is drawn.
            if (progress.HasValue && progress <= 100 && progress >= 0)
            {
                contents.ProgressBarBackground = new Rectangle(
                    (contents.Size.Width - ProgressBarWidth) / 2,
                    progressY + ProgressBarVerticalSpace,
                    ProgressBarWidth,
                    ProgressBarHeight);

                // The foreground shares the background's origin and grows with progress: at 40
                // percent on a 1080-wide screen both start at x = 415, and the foreground is
                // (int)(250 * 0.4) = 100 pixels wide.
                contents.ProgressBarForeground = new Rectangle(
                    (contents.Size.Width - ProgressBarWidth) / 2,
                    progressY + ProgressBarVerticalSpace,
                    (int)(ProgressBarWidth * (progress / 100d)),
                    ProgressBarHeight);
            }

            if (statusMessage != null)
            {
                // This bitmap only supplies a Graphics for MeasureString; nothing is drawn on it.
                using (Bitmap bitmap = new Bitmap(device.Resolution.Width, device.Resolution.Height))
                {
                    bitmap.SetResolution(96, 96);

                    // Draw the status message
                    using (Graphics statusMessageGraphics = Graphics.FromImage(bitmap))
                    {
                        // Split the message across lines
                        string[] words = statusMessage.Split(' ');
                        string currentLine = string.Empty;

                        int statusMessageY = progressY + ProgressBarVerticalSpace + 20;

                        for (int i = 0; i < words.Length; i++)
                        {
                            // Greedy word wrap: a word joins the current line unless the widened
                            // line would exceed the screen width. In that case the current line is
                            // emitted centered, and the word starts a new line.
                            SizeF size = statusMessageGraphics.MeasureString(currentLine + " " + words[i], StatusFont);

                            if (size.Width > contents.Size.Width)
                            {
                                size = statusMessageGraphics.MeasureString(currentLine, StatusFont);

                                contents.StatusMessages.Add(new Tuple<string, Point>(currentLine, new Point((int)((contents.Size.Width - size.Width) / 2), statusMessageY)));
                                currentLine = words[i];
                                // Each new line starts 1.25 times the measured text height below
                                // the previous one.
                                statusMessageY += (int)(size.Height * 1.25);
                            }
                            else if (i == 0)
                            {
                                currentLine = words[i];
                            }
                            else
                            {
                                currentLine = currentLine + " " + words[i];
                            }

                            // On the last word, the line still being built is emitted, since no
                            // later overflow would flush it.
                            if (i == words.Length - 1)
                            {
                                size = statusMessageGraphics.MeasureString(currentLine, StatusFont);
                                contents.StatusMessages.Add(new Tuple<string, Point>(currentLine, new Point((int)((bitmap.Width - size.Width) / 2), statusMessageY)));
                            }
                        }
                    }
                }
            }

            return contents;
        }

        public static Bitmap RenderBootScreen(BootsplashContents contents)
        {
            if (contents == null)
            {
                throw new ArgumentNullException(nameof(contents));
            }

            // The caller owns the returned bitmap and must dispose it.
            Bitmap canvas = new Bitmap(contents.Size.Width, contents.Size.Height);
            canvas.SetResolution(96, 96);

            using (Graphics graphics = Graphics.FromImage(canvas))
            {
                // Drawing order matters: black background, then image, bar background, bar
                // foreground over it, then text.
                graphics.FillRectangle(Brushes.Black, 0, 0, canvas.Width, canvas.Height);

                // Draw the boot image
                if (contents.BootImage != null)
                {
                    // A boot image without a position is not drawn.
                    if (contents.BootImagePosition.HasValue)
                    {
                        graphics.DrawImage(contents.BootImage, contents.BootImagePosition.Value);
                    }
                }

                if (contents.ProgressBarBackground.HasValue)
                {
                    graphics.FillRectangle(ProgressBarBackground, contents.ProgressBarBackground.Value);
                }

                if (contents.ProgressBarForeground.HasValue)
                {
                    graphics.FillRectangle(ProgressBarForeground, contents.ProgressBarForeground.Value);
                }

                foreach (var status in contents.StatusMessages)
                {
                    graphics.DrawString(status.Item1, StatusFont, ProgressBarForeground, status.Item2);
                }
            }

            return canvas;
        }
    }
}
