using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace trackingapp_appxam.Tasks
{
    public interface ITask
    {
        string Key { get; }  // within experiment and task type, this key is never the same
        string Name { get; set; }  // The displayed label
        string Icon { get; }  // The displayed icon

        long? ExecutionTime { get; set; }  // null & null -> execution time given by experiment start, long only -> at that time, both -> periodically

        string ExecutionCron { get; set; }
        long? ExecutionWindowS { get; set; } // if time point already happenend, but survey still available, then show anyway
    }

    public interface ITaskProvider
    {
        Type TaskType { get; }
        Task ExecuteTaskInstance(TaskInstance taskInstance);
        Task<List<ITask>> GetTasks();

    }
}
