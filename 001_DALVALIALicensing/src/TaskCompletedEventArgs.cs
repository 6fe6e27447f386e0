/*
 * Event data for a finished task; success means only that no Error was set.
 */
using System;

namespace DALVALIA.Licensing
{
    public class TaskCompletedEventArgs : EventArgs
    {
        public Exception Error { get; set; }

        public object Argument { get; set; }

        public bool TaskCompletedSuccessfull { get { return Error == null; } } 
    }
}
