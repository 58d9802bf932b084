namespace Dalrilor.Devices
{
    /// <summary>
    /// <para>
    /// The <see cref="NamespaceGroupDoc"/> namespace contains all public
    /// interfaces and classes that make up the Dalrilor Core framework.
    /// </para>
    /// </summary>
    /// <d-namespacegroup>
    /// <name>Interfaces</name>
    /// <description>Provides a collection of interfaces to control devices.</description>
    /// </d-namespacegroup>
    /// <d-namespacegroup>
    /// <name>Extensions</name>
    /// <description>Provides additional functionality for controlling devices.</description>
    /// </d-namespacegroup>
    ///<d-namespacegroup>
    ///<name>Input</name>
    ///<description>Provides classes to control the mose, keyboard and other input devices of a device.</description>
    ///</d-namespacegroup>
    /// <d-namespacegroup>
    /// <name>Interna</name>
    /// <description>Provides classes which are useful when interacting with Mobile Test Studio's low level infrastructure.</description>
    /// </d-namespacegroup>
    /// <d-projectdescription>
    /// Mobile Test Studio's Dalrilor.Core assembly contains all the Device I/O and automation interface definitions, along with an example implementation for the Android operating system.
    /// </d-projectdescription>
    /// <d-customdescription id="assemblyinfo">
    ///     <p>
    ///     Class library for creating client software for Mobile Test Studio platform. Contains all the user input and device management interface definitions, along with default implementations, and other useful classes.
    ///     </p>
    /// </d-customdescription>
    /// <memberof>Dalrilor Mobile Test Studio</memberof>
    /// <stage>final</stage>
    internal partial class NamespaceGroupDoc
    {
    }
}
