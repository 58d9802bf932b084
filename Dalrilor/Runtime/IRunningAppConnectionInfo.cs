namespace Dalrilor.Runtime
{
    /// <summary>
    /// How to reach an application an orchestrator has launched (see <see cref="EndPointDetails"/>).
    /// </summary>
    public interface IRunningAppConnectionInfo
    {
    }
}
