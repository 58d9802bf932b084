using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrilor.Runtime
{
    /// <summary>
    /// Provides a number of extension methods that enhance the functionality
    /// of <see cref="IAutomationDriver"/>.
    /// </summary>
    public static class AutomationDriverExtensions
    {
        /// <summary>
        /// Sets the value of a property on a widget.
        /// </summary>
        /// <param name="driver">
        /// The <see cref="IAutomationDriver"/> that performs the action.
        /// </param>
        /// <param name="widget">
        /// A function that defines the widget whose property
        /// should be set.
        /// </param>
        /// <param name="propertyName">
        /// The name of the property to set.
        /// </param>
        /// <param name="value">
        /// The value to set.
        /// </param>
        /// <param name="validateValue">
        /// Specifies whether the value of the property should be validated; if true,
        /// the value of the property is reloaded and validated.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task" /> which represents the asynchronous operation.
        /// </returns>
        public static Task SetPropertyWithValidation(this IAutomationDriver driver, Func<WidgetDefinition, WidgetDefinition> widget, string propertyName, object value, bool validateValue, CancellationToken cancellationToken)
        {
            // driver is not checked here. A null driver is reported by the overload that this
            // delegates to.
            if (widget == null)
            {
                throw new ArgumentNullException(nameof(widget));
            }

            WidgetDefinition widgetDefinition = new WidgetDefinition();
            // The callback may return the instance it was given or a new one. Only its return
            // value is used.
            widgetDefinition = widget(widgetDefinition);

            return driver.SetPropertyWithValidation(widgetDefinition, propertyName, value, validateValue, cancellationToken);
        }

        /// <summary>
        /// Sets the value of a property on a widget.
        /// </summary>
        /// <param name="driver">
        /// The <see cref="IAutomationDriver"/> that performs the action.
        /// </param>
        /// <param name="widget">
        /// A <see cref="WidgetDefinition"/> that defines the widget whose property
        /// should be set.
        /// </param>
        /// <param name="propertyName">
        /// The name of the property to set.
        /// </param>
        /// <param name="value">
        /// The value to set.
        /// </param>
        /// <param name="validateValue">
        /// Specifies whether the value of the property should be validated; if true,
        /// the value of the property is reloaded and validated.
        /// </param>
        /// <param name="cancellationToken">
        /// A <see cref="CancellationToken" /> to observe while waiting for the
        /// task to complete.
        /// </param>
        /// <returns>
        /// A <see cref="Task" /> which represents the asynchronous operation.
        /// </returns>
        public static async Task SetPropertyWithValidation(this IAutomationDriver driver, WidgetDefinition widget, string propertyName, object value, bool validateValue, CancellationToken cancellationToken)
        {
            if (driver == null)
            {
                throw new ArgumentNullException(nameof(driver));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // The widget is waited for first, so a widget that appears late does not make
            // SetProperty fail.
            bool exists = await driver.WaitForExists(widget, driver.MobilePlaybackSettings.SearchTimeout, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();

            if (!exists)
            {
                // This exception is created without the widget, unlike the one thrown in Swipe.
                throw new WidgetNotFoundException();
            }

            // CancellationToken.None is passed so the set itself is not interrupted midway.
            // Cancellation is checked only after it completes.
            await driver.SetProperty(widget, propertyName, value, System.Threading.CancellationToken.None).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();

            if (validateValue)
            {
                // The getter is asked to convert the value to the type of the value being set, so
                // object.Equals below compares like with like.
                object actualValue = await driver.GetProperty(widget, new WidgetProperty { Getter = propertyName, HasGetter = true, Type = value.GetType() }, cancellationToken).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();

                bool valuesMatch = false;
                if (value is string)
                {
                    if (actualValue is not string)
                    {
                        valuesMatch = false;
                    }
                    else
                    {
                        // String values are compared ignoring case, so "On" and "on" count as a
                        // match. Other types need exact equality.
                        valuesMatch = string.Equals((string)value, (string)actualValue, StringComparison.OrdinalIgnoreCase);
                    }
                }
                else
                {
                    valuesMatch = object.Equals(value, actualValue);
                }

                if (!valuesMatch)
                {
                    throw new Exception(string.Format("Faild to set property {0} to {1} on widget {2}. The value currently is {3}.", propertyName, value, widget, actualValue));
                }
            }
        }
    }
}
