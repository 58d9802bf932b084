/*
 * Maps a view port at the origin to its size after a device rotation, swapping width and height
 * only for the Right and Left rotations.
 */
using Dalrilor.Primitives;
using System.Drawing;

namespace Dalrilor.Runtime.Spy
{
    public static class CoordinateTransformations
    {
        public static Rectangle RotateViewPort(Rectangle viewPort, DeviceRotation rotation)
        {
            if (viewPort.X != 0 || viewPort.Y != 0)
            {
                throw new System.InvalidOperationException("The X or Y coordinate of the given view port is not zero.");
            }

            // Example: a view port 480 wide by 800 high rotated Left gives 800 by 480; any other
            // rotation returns the input unchanged.
            if (rotation == DeviceRotation.Right || rotation == DeviceRotation.Left)
            {
                int width = viewPort.Height;
                int height = viewPort.Width;

                return new Rectangle(0, 0, width, height);
            }
            else
            {
                return viewPort;
            }
        }
    }
}
