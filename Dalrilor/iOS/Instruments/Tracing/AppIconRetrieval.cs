/*
 * Three explicitly numbered retrieval timings; the default zero is Never.
 */
namespace Dalrilor.iOS.Instruments.Tracing
{
    internal enum AppIconRetrieval
    {
        Never = 0,

        BeforeStart = 1,

        WhenStopped = 2
    }
}
