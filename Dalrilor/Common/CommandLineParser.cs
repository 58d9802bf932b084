using System.Collections.Generic;
using System.Linq;

namespace Dalrilor.Common
{
    /// <summary>
    /// A command line parser that can handle parsing quoted arguments.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Our <see cref="ProcessExecutor"/> class guarantees that calling <see cref="ProcessExecutor.CommandLineToArgs(string)"/>
    /// and then <see cref="string.Join(string, string[])"/> will produce the same result as the
    /// original argument.
    /// </para>
    /// </remarks>
    internal static class CommandLineParser
    {
        /// <summary>
        /// Splits a command line into a list of arguments.
        /// </summary>
        /// <param name="commandLine">The command line.</param>
        /// <returns>The arguments.</returns>
        public static IEnumerable<string> SplitCommandLine(string commandLine)
        {
            bool inQuotes = false;

            // Consecutive spaces produce empty pieces, and the Where below drops them. An input of
            // only spaces therefore yields no arguments.
            return commandLine.Split(c =>
                {
                    if (c == '\"')
                    {
                        // This state is shared across characters, so a space between an opening
                        // and a closing double quote does not split.
                        inQuotes = !inQuotes;
                    }

                    // Only a plain space outside quotes separates arguments; tabs do not. Example:
                    // a "b c" d gives a, b c, d.
                    return !inQuotes && c == ' ';
                })
                .Select(arg => arg.Trim().TrimMatchingQuotes('\"'))
                .Where(arg => !string.IsNullOrEmpty(arg));
        }

        /// <summary>
        /// Splits a string based on a given function.
        /// </summary>
        /// <param name="value">The string to split.</param>
        /// <param name="controller">The function which determines whether a character
        /// varies the current state in the string. When the delegate returns
        /// <c>true</c> the characters collected so far are added to the string
        /// array and a new separator sequence is started.</param>
        /// <returns>A list of strings.</returns>
        private static IEnumerable<string> Split(this string value, System.Func<char, bool> controller)
        {
            int started = 0;

            for (int i = 0; i < value.Length; i++)
            {
                if (controller(value[i]))
                {
                    // The separator character itself is left out of both neighbouring pieces.
                    yield return value.Substring(started, i - started);
                    started = i + 1;
                }
            }

            // The tail after the last separator is always yielded, even when empty, so an empty
            // input yields one empty string.
            yield return value.Substring(started);
        }

        /// <summary>
        /// Removes a quote from the beginning and end of a string.
        /// </summary>
        /// <param name="input">The string in which to remove the characters.</param>
        /// <param name="quote">The character to remove.</param>
        /// <returns>The string without quotes at the beginning or end.</returns>
        private static string TrimMatchingQuotes(this string input, char quote)
        {
            // At least two characters are needed, so a lone quote is kept. Only the outermost
            // matching pair is removed.
            if (input.Length >= 2)
            {
                if ((input[0] == quote) && (input[input.Length - 1] == quote))
                {
                    return input.Substring(1, input.Length - 2);
                }
            }

            return input;
        }
    }
}
