/*
 * Builds a map request that calls a named method on the widgets matched by a query and expects a
 * StandardResponse. The shorter constructors chain to the full one, defaulting simpleArguments to
 * false and the operation method to "query".
 */
using System.Collections.Generic;

namespace Dalrilor.Automation.Calabash
{
    internal class WidgetMethodRequest : FranklyOperationRequest
    {
        internal WidgetMethodRequest(string query, string name, object[] arguments)
            : this(query, name, arguments, false)
        {
        }

        internal WidgetMethodRequest(string query, string name, object[] arguments, bool simpleArguments)
            : this(query, name, arguments, simpleArguments, "query")
        {
        }

        internal WidgetMethodRequest(string query, string name, object[] arguments, bool simpleArguments, string methodName)
        {
            this.UrlPrefix = "map";

            this.Operation.MethodName = methodName;

            // With null or empty arguments, only the name is sent, so "text" becomes ["text"].
            // With simpleArguments, the array is sent as it is and the name is dropped. Otherwise
            // a single Method wraps the name and the arguments.
            if (arguments != null && arguments.Length > 0)
            {
                if (simpleArguments)
                {
                    // The arguments are passed as they are
                    this.Operation.Arguments = arguments;
                }
                else
                {
                    // The method on the widget has its own arguments
                    this.Operation.Arguments = new List<Method>
                    {
                        new Method
                        {
                            Name = name,
                            Arguments = arguments
                        }
                    };
                }
            }
            else
            {
                // The method on the widget doesn't have any arguments
                this.Operation.Arguments = new List<string> { name };
            }

            this.Query = query;
            this.ResponseType = typeof(StandardResponse);
        }
    }
}
