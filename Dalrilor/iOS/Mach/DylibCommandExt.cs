namespace Dalrilor.iOS.Mach
{
    /// <summary>
    /// A dynamic library load command together with the name of the library.
    /// </summary>
    public class DylibCommandExt : ICommand
    {
        /// <summary>
        /// The fixed part of the command.
        /// </summary>
        public DylibCommand Value;

        /// <summary>
        /// Gets or sets the name (the install path) of the library.
        /// </summary>
        public string Name { get; set; }

        /// <inheritdoc/>
        public LoadCommandType CommandType
        {
            get => this.Value.CommandType;
            set => this.Value.CommandType = value;
        }

        /// <inheritdoc/>
        public uint CommandSize
        {
            get => this.Value.CommandSize;
            set => this.Value.CommandSize = value;
        }
    }
}
