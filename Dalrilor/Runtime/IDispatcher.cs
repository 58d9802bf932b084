/*
 * Declares dispatcher access checks plus Invoke and BeginInvoke for running an Action.
 */
using System;


namespace Dalrilor.Runtime
{
    public interface IDispatcher
    {
        bool CheckAccess();

        void Invoke(Action action);

        void BeginInvoke(Action action);
    }
}
