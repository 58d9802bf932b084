/*
 * Exposes orchestration settings through a single read-only LastModified timestamp.
 */
using System;

namespace Dalrilor.Runtime
{
    public interface IOrchestrationSettings
    {
        DateTime LastModified { get; }
    }
}
