/*
 * Map request that runs "query" with an empty argument array against the given query string; its
 * reply parses as QueryResponse of T.
 */
using System;

namespace Dalrilor.Automation.Calabash
{
    internal class QueryRequest<T> : FranklyOperationRequest
    {
        public QueryRequest(string query)
        {
            this.UrlPrefix = "map";
            this.Operation.MethodName = "query";
            this.Operation.Arguments = Array.Empty<string>();
            this.Query = query;
            this.ResponseType = typeof(QueryResponse<T>);
        }
    }
}
