/*
 * Event data tying an Activity to its test case and method; ToString joins the test case, method
 * and activity title with spaces.
 */
using System;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    public class ActivityEventArgs : EventArgs
    {
        public override string ToString()
        {
            return this.TestCase + " " + this.Method + " " + this.Activity.Title;
        }

        public string TestCase { get; set; }

        public string Method { get; set; }

        public Activity Activity { get; set; }
    }
}
