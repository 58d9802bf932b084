/*
 * Holds one FFMpeg object through both its managed and native interfaces, with helpers that round
 * frame sizes and convert a pixel image into Y'CbCr planes.
 */
using FFmpeg.AutoGen;
using System;
using System.Linq;

namespace Dalrilor.Common.FFmpeg
{
    /// <summary>
    /// Encodes a series of images into an AVI stream.
    /// </summary>
    internal class VideoEncoder
    {
        private readonly IFFmpeg ffmpeg;
        private readonly INativeFFmpeg nativeFFmpeg;

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoEncoder" /> class.
        /// </summary>
        public VideoEncoder()
        {
            FFMpeg ffmpeg = new FFMpeg();

            this.ffmpeg = ffmpeg;
            this.nativeFFmpeg = ffmpeg;
        }

        /// <summary>
        /// Clears the lowest bit, rounding down to an even value (e.g. 641 becomes 640); the mask
        /// also drops every bit above bit 15.
        /// </summary>
        private static int RndTo2(int x)
        {
            return x & 0xFFFE;
        }

        /// <summary>
        /// Rounds up to a multiple of 32, e.g. 100 + 32 = 132, which the mask turns into 128; exact
        /// multiples are returned unchanged.
        /// </summary>
        private static int RndTo32(int x)
        {
            if (x % 32 != 0)
            {
                return (x + 32) & 0xFFE0;
            }

            return x;
        }

        private void ImageToYbr(Image image, byte[,] yData, byte[,] bData, byte[,] rData)
        {
            int height = image.Height;
            int width = image.Width;

            // Convert scanlines from BGR 8 bit (in the image) to Y'BR
            for (int y = 0; y < height; y++)
            {
                int rowOffset = y * image.Stride;

                for (int x = 0; x < width; x++)
                {
                    // Steps four bytes per pixel, reading blue, green and red and skipping the
                    // fourth byte.
                    int index = rowOffset + (4 * x);

                    float blue = image.Pixels[index];
                    float green = image.Pixels[index + 1];
                    float red = image.Pixels[index + 2];

                    // Uses BT.601 studio-range coefficients, so inputs from 0 to 255 give Y' from
                    // 16 to 235; the byte cast truncates the fraction.
                    yData[x, y] = (byte)((0.257 * red) + (0.504 * green) + (0.098 * blue) + 16);
                    bData[x, y] = (byte)(-(0.148 * red) - (0.291 * green) + (0.439 * blue) + 128);
                    rData[x, y] = (byte)(0.439 * red - 0.368 * green - 0.071 * blue + 128);
                }
            }
        }
    }
}
