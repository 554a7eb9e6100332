/*
 * Carries a task's optional progress, status text, exception and completion flag, as returned by
 * GetStatus.
 */
using System;

namespace Cylevo.CS3.Service.Web.TaskHost
{
    public class TaskStatus
    {
        public double? Progress { get; set; }

        public string StatusText { get; set; }

        public Exception Exception { get; set; }

        public bool IsCompleted { get; set; }
    }
}
