using System;
using System.Collections.Generic;
using System.Reflection;

namespace Dalrilor.WebDriver.Tests
{
    /// <summary>
    /// An interface implementation that answers the property getters it is given and throws on anything else.
    /// </summary>
    public class Fake : DispatchProxy
    {
        private Dictionary<string, object> values;

        public static T Of<T>(Dictionary<string, object> values)
        {
            T fake = Create<T, Fake>();
            ((Fake)(object)fake).values = values;
            return fake;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            return this.values.TryGetValue(targetMethod.Name.Replace("get_", string.Empty), out object value)
                ? (value is Delegate d ? d.DynamicInvoke(args) : value)
                : throw new NotSupportedException(targetMethod.Name);
        }
    }
}
