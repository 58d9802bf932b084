// Stands in for the SharpAdbClient library (not served by NuGet): the receivers that take the
// output of shell commands line by line and parse it.

using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SharpAdbClient
{
    /// <summary>
    /// Takes the output of a shell command.
    /// </summary>
    public interface IShellOutputReceiver
    {
        /// <summary>
        /// Takes one line of output, without its line end.
        /// </summary>
        /// <param name="line">The line.</param>
        void AddOutput(string line);

        /// <summary>
        /// Signals that the command has ended.
        /// </summary>
        void Flush();
    }

    /// <summary>
    /// Collects the lines of output and hands them to <see cref="ProcessNewLines"/> when the
    /// command ends.
    /// </summary>
    public abstract class MultiLineReceiver : IShellOutputReceiver
    {
        /// <summary>
        /// The lines not processed yet.
        /// </summary>
        private readonly List<string> lines = new List<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiLineReceiver"/> class.
        /// </summary>
        protected MultiLineReceiver()
        {
        }

        /// <inheritdoc/>
        public void AddOutput(string line)
        {
            this.lines.Add(line);
        }

        /// <inheritdoc/>
        public void Flush()
        {
            if (this.lines.Count > 0)
            {
                string[] pending = this.lines.ToArray();
                this.lines.Clear();
                this.ProcessNewLines(pending);
            }
        }

        /// <summary>
        /// Parses the lines of output.
        /// </summary>
        /// <param name="lines">The lines.</param>
        protected abstract void ProcessNewLines(IEnumerable<string> lines);
    }

    /// <summary>
    /// Keeps the whole output of a command as text.
    /// </summary>
    public class ConsoleOutputReceiver : MultiLineReceiver
    {
        /// <summary>
        /// The output.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();

        /// <summary>
        /// Returns the output, each line ended by a line break.
        /// </summary>
        /// <returns>The output.</returns>
        public override string ToString()
        {
            return this.output.ToString();
        }

        /// <inheritdoc/>
        protected override void ProcessNewLines(IEnumerable<string> lines)
        {
            foreach (string line in lines)
            {
                this.output.AppendLine(line);
            }
        }
    }
}

namespace SharpAdbClient.DeviceCommands
{
    /// <summary>
    /// Finds values in the output through parsers, each of which returns its value for a line it
    /// recognizes and <c>null</c> otherwise.
    /// </summary>
    public class InfoReceiver : MultiLineReceiver
    {
        /// <summary>
        /// The parsers, by property name.
        /// </summary>
        private readonly Dictionary<string, Func<string, object>> parsers = new Dictionary<string, Func<string, object>>();

        /// <summary>
        /// The values found, by property name.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// Adds the parser of a property.
        /// </summary>
        /// <param name="property">The property name.</param>
        /// <param name="parser">Returns the value in a line, or <c>null</c>.</param>
        public void AddPropertyParser(string property, Func<string, object> parser)
        {
            this.parsers[property] = parser;
        }

        /// <summary>
        /// Gets the value found for a property.
        /// </summary>
        /// <param name="property">The property name.</param>
        /// <returns>The last value found, or <c>null</c>.</returns>
        public object GetPropertyValue(string property)
        {
            return this.values.TryGetValue(property, out object value) ? value : null;
        }

        /// <inheritdoc/>
        protected override void ProcessNewLines(IEnumerable<string> lines)
        {
            foreach (string line in lines)
            {
                foreach (KeyValuePair<string, Func<string, object>> parser in this.parsers)
                {
                    object value = parser.Value(line);

                    if (value != null)
                    {
                        this.values[parser.Key] = value;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Parses the output of <c>getprop</c>: lines <c>[name]: [value]</c>.
    /// </summary>
    public class GetPropReceiver : MultiLineReceiver
    {
        /// <summary>
        /// Gets the properties.
        /// </summary>
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        /// <inheritdoc/>
        protected override void ProcessNewLines(IEnumerable<string> lines)
        {
            foreach (string line in lines)
            {
                Match match = Regex.Match(line, @"^\[([^\]]+)\]:\s*\[(.*)\]$");

                if (match.Success)
                {
                    this.Properties[match.Groups[1].Value] = match.Groups[2].Value;
                }
            }
        }
    }

    /// <summary>
    /// Parses the output of <c>printenv</c>: lines <c>NAME=value</c>.
    /// </summary>
    public class EnvironmentVariablesReceiver : MultiLineReceiver
    {
        /// <summary>
        /// Gets the environment variables.
        /// </summary>
        public Dictionary<string, string> EnvironmentVariables { get; } = new Dictionary<string, string>();

        /// <inheritdoc/>
        protected override void ProcessNewLines(IEnumerable<string> lines)
        {
            foreach (string line in lines)
            {
                int equals = line.IndexOf('=');

                if (equals > 0)
                {
                    this.EnvironmentVariables[line.Substring(0, equals)] = line.Substring(equals + 1);
                }
            }
        }
    }

    /// <summary>
    /// Parses the output of <c>pm install</c>: <c>Success</c>, or <c>Failure [REASON]</c> or an
    /// <c>Error:</c> line.
    /// </summary>
    public class InstallReceiver : MultiLineReceiver
    {
        /// <summary>
        /// Gets the reason the install failed, or <c>null</c> when it did not.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <inheritdoc/>
        protected override void ProcessNewLines(IEnumerable<string> lines)
        {
            foreach (string line in lines)
            {
                Match failure = Regex.Match(line, @"^Failure\s*(?:\[(.*)\]|(.*))$");

                if (failure.Success)
                {
                    this.ErrorMessage = (failure.Groups[1].Success ? failure.Groups[1].Value : failure.Groups[2].Value).Trim();

                    if (this.ErrorMessage.Length == 0)
                    {
                        this.ErrorMessage = line;
                    }
                }
                else if (line.StartsWith("Error", StringComparison.Ordinal))
                {
                    this.ErrorMessage = line;
                }
            }
        }
    }
}
