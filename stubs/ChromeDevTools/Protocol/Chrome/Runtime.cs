// Stand-in for MasterDevs.ChromeDevTools (not served by NuGet here): the Runtime-domain commands
// the project sends and the results it reads. Written from the project's callers only.
namespace MasterDevs.ChromeDevTools.Protocol.Chrome.Runtime
{
    /// <summary>
    /// A script value: either the value itself or an id for an object that stays in the page.
    /// </summary>
    public class RemoteObject
    {
        public string Type { get; set; }

        public string Subtype { get; set; }

        public string ClassName { get; set; }

        public object Value { get; set; }

        public string Description { get; set; }

        public string ObjectId { get; set; }
    }

    /// <summary>
    /// An argument of <see cref="CallFunctionOnCommand"/>: a page object by id, or a plain value.
    /// </summary>
    public class CallArgument
    {
        public object Value { get; set; }

        public string ObjectId { get; set; }
    }

    /// <summary>
    /// Calls a function with a page object as <c>this</c>.
    /// </summary>
    [Command("Runtime.callFunctionOn")]
    public class CallFunctionOnCommand
    {
        public string ObjectId { get; set; }

        public string FunctionDeclaration { get; set; }

        public CallArgument[] Arguments { get; set; }

        public bool ReturnByValue { get; set; }
    }

    [CommandResponse("Runtime.callFunctionOn")]
    public class CallFunctionOnCommandResponse
    {
        public RemoteObject Result { get; set; }

        public bool? WasThrown { get; set; }
    }

    /// <summary>
    /// A property of a page object.
    /// </summary>
    public class PropertyDescriptor
    {
        public string Name { get; set; }

        public RemoteObject Value { get; set; }
    }

    /// <summary>
    /// Lists the properties of a page object.
    /// </summary>
    [Command("Runtime.getProperties")]
    public class GetPropertiesCommand
    {
        public string ObjectId { get; set; }

        public bool OwnProperties { get; set; }

        public bool GeneratePreview { get; set; }
    }

    [CommandResponse("Runtime.getProperties")]
    public class GetPropertiesCommandResponse
    {
        public PropertyDescriptor[] Result { get; set; }
    }
}
