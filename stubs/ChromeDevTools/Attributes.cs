// Stand-in for MasterDevs.ChromeDevTools (not served by NuGet here): the attributes that tie a
// protocol class to its method name. Written from the project's callers only.
using System;

namespace MasterDevs.ChromeDevTools
{
    /// <summary>
    /// Marks a class as the parameters of a protocol command.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(string methodName)
        {
            this.MethodName = methodName;
        }

        public string MethodName { get; }
    }

    /// <summary>
    /// Marks a class as the result of a protocol command.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CommandResponseAttribute : Attribute
    {
        public CommandResponseAttribute(string methodName)
        {
            this.MethodName = methodName;
        }

        public string MethodName { get; }
    }

    /// <summary>
    /// Marks a class as the parameters of a protocol event.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class EventAttribute : Attribute
    {
        public EventAttribute(string methodName)
        {
            this.MethodName = methodName;
        }

        public string MethodName { get; }
    }
}
