/*
 * Checks that the app's main repository, with App built in this process against a real backend on
 * a loopback port, keeps items that could not be sent and delivers them on a later push. The test
 * first gives the app its own temporary data directory and runs Forms init and the App
 * constructor, which set App.MainRepository. While the backend URL setting points at a port this
 * test never opens, the data values and the log line are persisted locally. The URL is then
 * switched to the started backend and SynchronizePush is called twice.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Backend;
using trackingapp_appxam.Models;
using trackingapp_appxam.Services;
using Xunit;

namespace trackingapp_appxam.Tests
{
    /// <summary>MainRepository and HttpBaseRepository as App wires them, in this process.</summary>
    public class RepositoryTests
    {
        [Fact]
        public async Task WhatCannotBeSentStaysUnpersistedUntilASyncPushSendsIt()
        {
            // A fresh directory per run keeps stored data from earlier runs out of the counts
            // asserted below.
            var dir = Path.Combine(Path.GetTempPath(), "repository-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // An existing loop is kept, so a loop already set in this process is not replaced.
            SystemServer.Loop = SystemServer.Loop ?? new MainLoop();
            SystemServer.DataDir = dir;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            Xamarin.Forms.Forms.Init(null, null);
            new App();
            // Port 0 lets the OS pick a free port, so the real address is read back from
            // backend.Urls further down.
            var backend = Server.Create(new[] { "--urls", "http://127.0.0.1:0", "--experiments", Path.Combine(AppContext.BaseDirectory, "experiments.json") }, out var store);
            await backend.StartAsync();
            try
            {
                var tracker = new Tracker { Id = 1, Name = "t" };
                var experiment = new Experiment { Id = 1 };
                // Nothing from this test listens on this address, so sends made while it is set
                // cannot reach a backend.
                Settings.Set("backendUrl", "http://127.0.0.1:1/api/v1/");
                // Two identical data values give a result of 1 here.
                Assert.Equal(1, await App.MainRepository.Persist(new[] { new DataValue { DataCollectionSourceId = 3, Ts = 1, Value = "{}" }, new DataValue { DataCollectionSourceId = 3, Ts = 1, Value = "{}" } }, tracker, experiment));
                Assert.Equal(1, await App.MainRepository.Persist(new[] { new LogLine { Message = "no route for this type" } }, tracker, experiment));
                App.MainRepository.SetCurrentTracker(tracker);
                App.MainRepository.SetCurrentExperiment(experiment);

                // Point the app at the running backend before pushing.
                Settings.Set("backendUrl", backend.Urls.First() + "/api/v1/");
                Assert.Equal(1, await App.MainRepository.SynchronizePush());
                // The second push sends nothing, so items sent by the first are not sent again.
                // The store then holds one data value, although two identical ones were persisted.
                Assert.Equal(0, await App.MainRepository.SynchronizePush());
                Assert.Single(store.DataValues);
            }
            finally
            {
                await backend.StopAsync();
                await Task.Delay(500); // the log lines written without being awaited
                // Deleting recursively only after the backend has stopped and the delay has run.
                Directory.Delete(dir, true);
            }
        }
    }
}
