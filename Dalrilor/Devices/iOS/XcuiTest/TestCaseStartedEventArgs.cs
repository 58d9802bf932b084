/*
 * Event data naming a started test case by class and method; ToString joins them with a dot inside
 * a sentence.
 */
using System;

namespace Dalrilor.Devices.iOS.XcuiTest
{
    public class TestCaseStartedEventArgs : EventArgs
    {
        public override string ToString()
        {
            return "The test case " + this.TestClass + "." + this.Method + " has started";
        }

        public string TestClass { get; set; }

        public string Method { get; set; }
    }
}
