/*
 * Calls Json.NET's generic Value extension with a type known only at run time, building the closed
 * generic method by reflection on every call.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;

namespace Dalrilor.Common
{
    public static class JTokenExtensions
    {
        public static object Value(this JToken token, Type type)
        {
            MethodInfo method = typeof(Newtonsoft.Json.Linq.Extensions).GetTypeInfo().GetMethod("Value", new[] { typeof(Newtonsoft.Json.Linq.JToken) }).MakeGenericMethod(type);
            return method.Invoke(null, new[] { token });
        }
    }
}
