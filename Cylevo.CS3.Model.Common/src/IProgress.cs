/*
 * Lets a caller attach a progress reporter of TaskStatus values.
 */
using System;

namespace Cylevo.CS3.Model.Common
{
    public interface IProgress { void SetProgress(IProgress<TaskStatus> progress); }
}
