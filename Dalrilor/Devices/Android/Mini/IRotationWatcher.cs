/*
 * Declares an installable rotation tracker with asynchronous start and stop, a nullable rotation
 * and a change event.
 */
using Dalrilor.Primitives;
using System.Threading.Tasks;

namespace Dalrilor.Devices.Android.Mini
{
    internal interface IRotationWatcher
    {
        event System.EventHandler RotationChanged;

        int? Rotation { get; }

        void Install();

        Task Start();

        Task Stop();
    }
}
