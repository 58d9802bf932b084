using Dalrilor.Runtime;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.WebDriver.Interpreters
{
    /// <summary>
    /// Implements extensions on <see cref="IAutomationDriver"/> interface.
    /// </summary>
    public static class AutomationDriverExtensions
    {
        /// <summary>
        /// Gets a <see cref="WidgetDefinition"/> from a hash code.
        /// </summary>
        /// <param name="driver">The driver used to find the widget.</param>
        /// <param name="hashCode">The hash code of the widget to find.</param>
        /// <returns>The widget with the corresponding hash code.</returns>
        public static WidgetDefinition GetWidgetDefinition(this IAutomationDriver driver, string hashCode)
        {
            if (driver == null)
            {
                throw new ArgumentNullException(nameof(driver));
            }

            // Matches by the hash code property alone, with visibility ignored so hidden widgets
            // still resolve.
            return new WidgetDefinition
            {
                Properties = { { driver.HashCodePropertyName, hashCode } },
                IgnoreVisibility = true
            };
        }

        /// <summary>
        /// Types text, or sends a special key when the text is a single character in the
        /// WebDriver special key range.
        /// </summary>
        /// <param name="driver">The driver used to type the text.</param>
        /// <param name="text">The text to type.</param>
        /// <param name="cancellationToken">A token to cancel the operation.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        public static async Task TypeOrSendKey(this IAutomationDriver driver, string text, CancellationToken cancellationToken)
        {
            if (driver == null)
            {
                throw new ArgumentNullException(nameof(driver));
            }

            // Null text types nothing; an empty string still goes to Type.
            if (text == null)
            {
                return;
            }
            else if (text.Length == 1 &&
                text[0] >= 0xE000 &&
                Enum.IsDefined(typeof(SpecialKey), (SpecialKey)(ushort)(text[0] - 0xE000)))
            {
                SpecialKey key = (SpecialKey)(ushort)(text[0] - 0xE000);
                await driver.SendKey(key, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // Text longer than one character is always typed as is, even if it holds
                // special-key characters.
                await driver.Type(text, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
