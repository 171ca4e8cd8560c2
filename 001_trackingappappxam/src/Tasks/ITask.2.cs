using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace trackingapp_appxam.Tasks
{
    public interface ITask
    {
        string Key { get; }
        string Name { get; }
        string Icon { get; }
        long? ExecutionTime { get; }
        string ExecutionCron { get; }
        long? ExecutionWindowS { get; }
    }
    interface ITaskProvider
    {
        Type TaskType { get; }
        Task<List<ITask>> GetTasks();
        Task ExecuteTaskInstance(TaskInstance taskInstance);
    }
}
