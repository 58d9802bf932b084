/*
 * Forwards each recorded action to the delegate given at construction, so a caller can receive
 * recorder output without implementing IRecorderClient; a null delegate makes OnActionRecorded
 * throw.
 */
using Dalrilor.Runtime;
using System;

namespace Dalrilor.WebDriver
{
    public class WidgetRecorderClient : IRecorderClient
    {
        public WidgetRecorderClient(Action<RecorderAction> recordAction)
        {
            this.RecordAction = recordAction;
        }

        private Action<RecorderAction> RecordAction { get; set; }

        public void OnActionRecorded(RecorderAction action)
        {
            this.RecordAction(action);
        }
    }
}
