/*
 * Keeps tasks in a local table and works out which of their time-based instances are due now,
 * leaving out the ones already finalized. Providers supply tasks; rescheduling first deletes every
 * stored task of a provider's type and then upserts the new ones. GetActiveTasks turns each stored
 * task back into its concrete type and expands it into instances from a one-time execution time or
 * a cron expression over the last seven days. A finalized record matches an instance by type name,
 * creation time and key, and Execute sends an instance to the provider registered for its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Quartz;
using trackingapp_appxam.Models;
using trackingapp_appxam.Repositories;
using trackingapp_appxam.Services;
using Xamarin.Forms;

namespace trackingapp_appxam.Tasks
{
    /// <summary>
    /// One due occurrence of a task; CreatedTs and ValidUntil hold Unix milliseconds, and a
    /// ValidUntil of 0 means no window ends it.
    /// </summary>
    public class TaskInstance
    {
        public long CreatedTs { get; set; }
        public string CreatedTsFormatted => Utils.FormatDateTime(CreatedTs);
        public long? ValidUntil { get; set; }
        public string ValidUntilFormatted => Utils.FormatDateTime(ValidUntil ?? 0L);
        public Type TaskType { get; set; }
        public ITask Task { get; set; }
    }

    public class TaskManager
    {
        public static TaskManager Instance { get; }
        
        private List<ITaskProvider> providers = new List<ITaskProvider>() { SurveyTaskProvider.Instance};

        private TaskManager()
        {
        }

        static TaskManager()
        {
            Instance = new TaskManager();
        }

        /// <summary>
        /// Upsert keyed on the runtime type name plus "|" plus the task key: an existing row keeps
        /// its Id and gets the new JSON, otherwise a new row is inserted.
        /// </summary>
        public async Task ScheduleTask(ITask task)
        {
            var tableRepo = await App.TableRepository.GetTable<Task_Storage>();

            var ts = new Task_Storage();
            ts.TaskType = task.GetType().ToString();
            ts.Task = JsonConvert.SerializeObject(task);
            ts.Key = ts.TaskType + "|" + task.Key;
            var existingTasks = await tableRepo.GetAsyncWhere(t => t.Key == ts.Key);
            if (existingTasks.Count > 0)
            {
                ts.Id = existingTasks[0].Id;
                await tableRepo.UpdateAsync(ts);
            }
            else
            {
                await tableRepo.InsertAsync(ts);
            }
        }

        public async Task<int> DeleteTasksByType(Type type)
        {
            var tableRepo = await App.TableRepository.GetTable<Task_Storage>();
            // Filtering happens in memory after loading every row, comparing against the same type
            // string ScheduleTask stores.
            var idsToBeRemoved = (await tableRepo.GetAsync()).Where(t => t.TaskType == type.ToString()).Select(t => t.Id).ToArray();
            return await tableRepo.DeleteAsync(idsToBeRemoved);
        }

        public async Task FinalizeTaskInstance(TaskInstance taskInstance)
        {
            var tableRepo = await App.TableRepository.GetTable<FinalizedTask_Storage>();
            await tableRepo.InsertAsync(new FinalizedTask_Storage(){TaskType = taskInstance.TaskType.ToString(), CreatedTs = taskInstance.CreatedTs, Key = taskInstance.Task.Key});
        }

        public async Task<List<TaskInstance>> GetActiveTasks()
        {
            var tableRepo = await App.TableRepository.GetTable<Task_Storage>();
            var storedTasks = await tableRepo.GetAsync();

            var res = new List<TaskInstance>();
            foreach (var tis in storedTasks)
            {
                // The cutoff is seven days before now, so older fire times never come back as
                // instances.
                res.AddRange(await GetActiveTaskInstancesAfter(ToTask(tis), Utils.DateTimeToUnixTime(DateTime.Now.AddDays(-7))));
            }

            var finalizedTasksTable = await App.TableRepository.GetTable<FinalizedTask_Storage>();
            var finalizedTasks = await finalizedTasksTable.GetAsync();
            var tasksActiveAndNotFinalized = new List<TaskInstance>();
            foreach (var taskInstance in res)
            {
                var isFinalized = finalizedTasks.Any(ft => ft.TaskType == taskInstance.TaskType.ToString() && ft.CreatedTs == taskInstance.CreatedTs && ft.Key == taskInstance.Task.Key);
                if(!isFinalized) tasksActiveAndNotFinalized.Add(taskInstance);
            }

            return tasksActiveAndNotFinalized;
        }

        /// <summary>
        /// Works in milliseconds: ExecutionTime is read as seconds, and JoinTime is divided by 1000
        /// to get seconds; both are multiplied back, so 60 gives 60000. "now" includes a 300000 ms
        /// grace offset.
        /// </summary>
        private async Task<List<TaskInstance>> GetActiveTaskInstancesAfter(ITask task, long fromTimeMs)
        {
            var now = Utils.CurrentUnixTime + 300 * 1000; // adding 5 minutes as a grace offset

            var execTime = task.ExecutionTime ?? ExperimentManager.Instance.JoinTime / 1000L;
            var taskOffset = execTime * 1000;
            var isCron = !string.IsNullOrEmpty(task.ExecutionCron);
            var fireTimes = new List<long>();
            // With a zero execution time and no cron, one instance with CreatedTs 0 and ValidUntil
            // 0 is returned before any time check, so such a task is always active until
            // finalized.
            if (execTime == 0 && !isCron)
            {
                return new List<TaskInstance>()
                {
                    new TaskInstance()
                    {
                        CreatedTs = 0L, 
                        Task = task,
                        TaskType = task.GetType(),
                        ValidUntil = 0L
                    }
                };
            }

            // Nothing is returned while the start offset or the lookback cutoff is still ahead of
            // the grace-adjusted now.
            if (now < taskOffset || now < fromTimeMs)
            {
                return new List<TaskInstance>();
            }

            if (isCron)
            {
                var timezone = ExperimentManager.Instance?.CurrentExperiment?.Timezone;
                var cronExpression = Utils.ParseCron(task.ExecutionCron, timezone);
                if (cronExpression == null) return new List<TaskInstance>();
                // Cron times run from the later of the cutoff and the task start up to now, in the
                // experiment's timezone; an expression that fails to parse yields no instances.
                var cronTimes = Utils.GetCronTimesBetween(cronExpression, new DateTimeOffset(Utils.UnixTimeToDateTime(Math.Max(fromTimeMs, taskOffset))), new DateTimeOffset(Utils.UnixTimeToDateTime(now)));
                fireTimes.AddRange(cronTimes.Select(Utils.DateTimeOffsetToUnixTime));
            }
            else
            {
                // Not cron, one time task
                fireTimes.Add(taskOffset);
            }

            var tasks = new List<TaskInstance>();

            foreach (var fireTime in fireTimes)
            {
                // Drops fire times whose window has closed: with fire time 1000000 ms and a 60 s
                // window, the instance is skipped once now passes 1060000.
                if (task.ExecutionWindowS != null && (fireTime + (task.ExecutionWindowS * 1000)) < now) continue;

                tasks.Add(new TaskInstance()
                {
                    CreatedTs = fireTime,
                    ValidUntil = task.ExecutionWindowS == null ? 0 : fireTime + (task.ExecutionWindowS * 1000),
                    TaskType = task.GetType(),
                    Task = task
                });
            }
            return tasks;
        }

        /// <summary>
        /// The first provider whose TaskType equals the instance's type runs it; an unmatched type
        /// throws.
        /// </summary>
        public Task Execute(TaskInstance taskInstance)
        {
            foreach (var provider in providers)
            {
                if (provider.TaskType == taskInstance.TaskType)
                {
                    return provider.ExecuteTaskInstance(taskInstance);
                }
            }

            throw new Exception("Task " + taskInstance.TaskType.Name + " not supported");
        }

        private ITask ToTask(Task_Storage tis)
        {
            // Works because the stored name is the full type name from GetType().ToString().
            var taskType = Type.GetType(tis.TaskType);
            return (ITask) JsonConvert.DeserializeObject(tis.Task, taskType);
        }

        internal async Task RescheduleTasksFromProviders()
        {
            foreach (var taskProvider in providers)
            {
                // Deleting before re-adding removes stored tasks that the provider no longer
                // returns.
                await DeleteTasksByType(taskProvider.TaskType);
                foreach (var task in await taskProvider.GetTasks())
                {
                    await ScheduleTask(task);
                }
            }
        }
    }

    public class FinalizedTask_Storage : IIdentifiable
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public long Id { get; set; }
        public string TaskType { get; set; }
        public long CreatedTs { get; set; }
        public string Key { get; set; }  // Combination of type and key must be unique.
    }

    public class Task_Storage : IIdentifiable
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public long Id { get; set; }
        public string Key { get; set; }  // Combination of type and key must be unique.
        public string TaskType { get; set; }
        public string Task { get; set; }
    }
}
