/*
 * Turns each survey currently held by the experiment manager into a schedulable task and runs such
 * a task by opening the survey in a modal web page. The provider is a single static instance that
 * the task manager holds in its provider list. The task manager stores the tasks produced here,
 * and later hands their instances back to ExecuteTaskInstance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using trackingapp_appxam.Tasks;
using trackingapp_appxam.Views;
using Xamarin.Forms;

namespace trackingapp_appxam.Tasks
{
    class SurveyTask : ITask
    {
        public long SurveyId { get; set; }

        /// <summary>
        /// The survey id is the key, so the task manager's type-plus-key storage key holds at most
        /// one stored task per survey.
        /// </summary>
        public string Key => SurveyId.ToString();

        public string Name { get; set; }

        public string Icon => "pencil.png";

        public long? ExecutionTime { get; set; }

        public string ExecutionCron { get; set; }

        public long? ExecutionWindowS { get; set; }

    }

    public class SurveyTaskProvider : ITaskProvider
    {
        public static SurveyTaskProvider Instance { get; }
        
        static SurveyTaskProvider()
        {
            Instance = new SurveyTaskProvider();
        }

        private SurveyTaskProvider()
        {
            
        }

        public Type TaskType => typeof(SurveyTask);

        /// <summary>
        /// Looks up the live survey by id at run time rather than keeping it in the task, and
        /// throws when it is no longer among the current surveys.
        /// </summary>
        public async Task ExecuteTaskInstance(TaskInstance taskInstance)
        {
            var task = (SurveyTask) taskInstance.Task;
            App.LogService.LogInfo("Executing survey");
            var survey = ExperimentManager.Instance.CurrentSurveys.FirstOrDefault(s => s.Id == task.SurveyId);
            if (survey == null) throw new Exception($"Survey {task.SurveyId} not found.");
            var swp = new SurveyWebPage(survey, taskInstance);
            await Application.Current.MainPage.Navigation.PushModalAsync(swp);
        }

        public Task<List<ITask>> GetTasks()
        {
            var tasks = new List<ITask>();
            // With no current surveys it returns an empty list, so rescheduling then stores no
            // survey tasks.
            if (ExperimentManager.Instance.CurrentSurveys == null) return Task.FromResult(tasks);
            foreach (var survey in ExperimentManager.Instance.CurrentSurveys)
                tasks.Add(new SurveyTask()
                {
                    SurveyId = survey.Id,
                    Name = survey.Name,
                    ExecutionTime = survey.FirstDt,
                    ExecutionCron = survey.FirstCron,
                    ExecutionWindowS = survey.ValidityS
                });
            return Task.FromResult(tasks);
        }

    }
}
