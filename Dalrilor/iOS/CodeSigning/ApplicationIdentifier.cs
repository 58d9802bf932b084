namespace Dalrilor.iOS.CodeSigning
{
    /// <summary>
    /// An application identifier or keychain access group of the form <c>SEED.identifier</c>,
    /// such as <c>A1B2C3D4E5.com.example.app</c>; the identifier <c>*</c> is a wildcard.
    /// </summary>
    public class ApplicationIdentifier
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationIdentifier"/> class.
        /// </summary>
        /// <param name="seed">
        /// The seed (team prefix).
        /// </param>
        /// <param name="identifier">
        /// The identifier after the seed.
        /// </param>
        public ApplicationIdentifier(string seed, string identifier)
        {
            this.Seed = seed;
            this.Identifier = identifier;
        }

        /// <summary>
        /// Gets or sets the seed (team prefix).
        /// </summary>
        public string Seed { get; set; }

        /// <summary>
        /// Gets the identifier after the seed.
        /// </summary>
        public string Identifier { get; }

        /// <summary>
        /// Gets a value indicating whether the identifier is the wildcard <c>*</c>.
        /// </summary>
        public bool IsWildcard => this.Identifier == "*";

        /// <summary>
        /// Parses an application identifier.
        /// </summary>
        /// <param name="value">
        /// The identifier, <c>SEED.identifier</c>.
        /// </param>
        /// <returns>
        /// The identifier, or <c>null</c> if <paramref name="value"/> has no seed.
        /// </returns>
        public static ApplicationIdentifier Parse(string value)
        {
            int dot = value == null ? -1 : value.IndexOf('.');

            if (dot <= 0 || dot == value.Length - 1)
            {
                return null;
            }

            return new ApplicationIdentifier(value.Substring(0, dot), value.Substring(dot + 1));
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return this.Seed + "." + this.Identifier;
        }
    }
}
