using System.Drawing;

namespace Dalrilor.Devices.Android
{
    /// <summary>
    /// Provides a protocol to send touch input to an Android device.
    /// </summary>
    internal interface IAndroidTouchProtocol
    {
        Point TransformCoordinates(Point location, Size display, int rotation);

        int TransformPressure(int pressure);

        /// <summary>
        /// In MiniTouchProtocol, scheduled events are sent on Commit, and each contact takes at
        /// most one event between commits or resets.
        /// </summary>
        void Commit();

        void Reset();

        void ScheduleDown(int contact, int x, int y, int pressure);

        void ScheduleMove(int contact, int x, int y, int pressure);

        void ScheduleUp(int contact);

        void Wait(int milliseconds);
    }
}
