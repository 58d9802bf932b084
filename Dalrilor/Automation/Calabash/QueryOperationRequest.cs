/*
 * Map request that runs the "query" method on a query string, passing the given operation names as
 * arguments; its reply parses as QueryOperationResponse of T.
 */
namespace Dalrilor.Automation.Calabash
{
    internal class QueryOperationRequest<T> : FranklyOperationRequest
    {
        public QueryOperationRequest()
            : this(null, null)
        {
        }

        public QueryOperationRequest(string query, params string[] operations)
        {
            this.UrlPrefix = "map";
            this.Operation.MethodName = "query";

            this.Operation.Arguments = operations;
            this.Query = query;
            this.ResponseType = typeof(QueryOperationResponse<T>);
        }
    }
}
