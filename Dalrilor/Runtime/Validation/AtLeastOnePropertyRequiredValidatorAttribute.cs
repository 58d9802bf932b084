using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Dalrilor.Runtime.Validation
{
    /// <summary>
    /// A validation attribute which requires at least one of the specified properties to have a value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class AtLeastOnePropertyRequiredValidatorAttribute : ValidationAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AtLeastOnePropertyRequiredValidatorAttribute"/> class.
        /// </summary>
        /// <param name="property1">
        /// The first property to compare.
        /// </param>
        /// <param name="property2">
        /// The second property to compare.
        /// </param>
        public AtLeastOnePropertyRequiredValidatorAttribute(string property1, string property2)
            : this(new string[] { property1, property2})
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AtLeastOnePropertyRequiredValidatorAttribute"/> class.
        /// </summary>
        /// <param name="properties">
        /// The names of the properties to compare.
        /// </param>
        public AtLeastOnePropertyRequiredValidatorAttribute(params string[] properties)
        {
            // At least one name is required, because an empty list could never validate.
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            if (properties.Length == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(properties));
            }

            this.Properties = properties;
        }

        /// <summary>
        /// Gets the names of the properties to compare.
        /// </summary>
        public IEnumerable<string> Properties { get; private set; }

        /// <summary>
        /// Gets the type id for the attribute.
        /// </summary>
        public override object TypeId => this;

        /// <summary>
        /// Determines whether the specified value satisfies the requirements for this attribute.
        /// </summary>
        /// <param name="value">
        /// The value to validate.
        /// </param>
        /// <returns>
        /// A value indicating whether the provided values satisfies the requirements of this attribute.
        /// </returns>
        public override bool IsValid(object value)
        {
            // If the object value is null, don't bother
            if (value == null)
            {
                // A null object fails rather than being skipped.
                return false;
            }

            foreach (string property in this.Properties)
            {
                // Names that do not exist on the runtime type are ignored rather than rejected. If
                // every name is unknown, the object always fails. Value types always count as set,
                // because boxing is never null.
                PropertyInfo propertyInfo = value.GetType().GetProperty(property);

                // The object is valid as soon as one of the properties exists and has a value
                if (propertyInfo != null && propertyInfo.GetValue(value, null) != null)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
