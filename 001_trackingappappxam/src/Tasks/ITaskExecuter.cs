/*
 * Contract pairing an asynchronous Execute of an ITask with a reported Type.
 */
using System;
using System.Threading.Tasks;

namespace trackingapp_appxam.Tasks
{
    interface ITaskExecuter
    {
        Task Execute(ITask task);
        Type TaskType { get; }
    }
}
