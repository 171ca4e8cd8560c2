/*
 * Buffers accelerometer readings as JSON data values tagged with the active source and current
 * tracker, and writes them to the main repository in batches. EnforceRunning records the source id
 * and starts the sensor, and the reading handler, subscribed once in the constructor, buffers
 * readings only while that id is nonzero and flushes once the buffer reaches the batch size.
 * EnforceIdle clears the id, stops the sensor and flushes what remains. One mutex guards the id
 * and the buffer across the sensor callback and the enforce calls.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using trackingapp_appxam.Models;
using trackingapp_appxam.Services;
using Xamarin.Essentials;

namespace trackingapp_appxam.DataSources
{
    /// <summary>
    /// Implements the Accelerometer datasource manager.
    /// </summary>
    public class AccelerometerSourceManager : IDataSourceManager
    {
        /// <summary>
        /// Zero means no active source, and the reading handler drops every reading while it is
        /// zero.
        /// </summary>
        private long currentSourceId;
        private object mutex = new object();

        /// <summary>
        /// Buffered readings that trigger a flush: with 100, the 100th reading brings Count to 100
        /// and calls Persist.
        /// </summary>
        private int batchSize = 100;
        private List<DataValue> valuesToBeSent = new List<DataValue>();

        /// <summary>
        /// Initializes a new instance of the AccelerometerSourceManager class.
        /// </summary>
        public AccelerometerSourceManager()
        {
            // Stays subscribed for the lifetime of the instance; the handler filters on the source
            // id, so the enforce methods only toggle the sensor.
            Accelerometer.ReadingChanged += Accelerometer_ReadingChanged;
        }

        /// <inheritdoc/>
        public string Type => "accelerometer";

        /// <summary>
        /// Starts the data source.
        /// </summary>
        /// <param name="dataSource">The data source.</param>s
        /// <returns>An asynchronous task.</returns>
        public Task EnforceRunning(DataSource dataSource)
        {
            lock (mutex)
            {
                this.currentSourceId = dataSource.Id;
                App.LogService.LogInfo($"Enfore accelerometer running");

                // Repeated EnforceRunning calls leave an already running sensor as it is.
                if (!Accelerometer.IsMonitoring)
                {
                    Accelerometer.Start(SensorSpeed.Default);
                }

                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Stops the data source.
        /// </summary>
        /// <param name="dataSource">The data source.</param>s
        /// <returns>An asynchronous task.</returns>
        public Task EnforceIdle(DataSource dataSource)
        {
            lock (mutex)
            {
                this.currentSourceId = 0;
                App.LogService.LogInfo($"Enfore accelerometer idle");
                Accelerometer.Stop();
                // Persist runs synchronously up to its first await, so the buffer is copied and
                // cleared while this lock is still held; the returned task completes after the
                // repository write.
                return this.Persist();
            }
        }

        /// <summary>
        /// On reading accelerometer data.
        /// </summary>
        private void Accelerometer_ReadingChanged(object sender, AccelerometerChangedEventArgs e)
        {
            lock (this.mutex)
            {
                if (this.currentSourceId == 0)
                {
                    // No active datasource, don't do anything.
                    return;
                }

                App.LogService.LogInfo("Collected accelerometer data point.");

                // Read for each reading, so every value carries the tracker that is current when
                // it arrives.
                long trackerId = ExperimentManager.Instance.CurrentTracker.Id;
                AcceleroValue val = new AcceleroValue()
                {
                    X = e.Reading.Acceleration.X,
                    Y = e.Reading.Acceleration.Y,
                    Z = e.Reading.Acceleration.Z,
                };

                // Stamped with the time the event is handled, in the unit Utils.CurrentUnixTime
                // returns.
                this.valuesToBeSent.Add(new DataValue()
                {
                    Value = JsonConvert.SerializeObject(val),
                    Ts = Utils.CurrentUnixTime,
                    DataCollectionSourceId = this.currentSourceId,
                    TrackerId = trackerId,
                });

                if (this.valuesToBeSent.Count >= this.batchSize)
                {
                    // Not awaited, since the event handler is synchronous; the copy and clear
                    // still happen under this lock, and the write finishes later.
                    this.Persist();
                }
            }
        }

        /// <summary>
        /// Callers hold the mutex when they call this, which covers the copy and clear before the
        /// first await.
        /// </summary>
        private async Task Persist()
        {
            // Capture before clear.
            List<DataValue> toSend = new List<DataValue>(this.valuesToBeSent);
            this.valuesToBeSent.Clear();

            // An empty buffer makes no repository call, as when EnforceIdle follows right after a
            // batch flush.
            if (toSend.Count > 0)
            {
                try
                {
                    await App.MainRepository.Persist(toSend, ExperimentManager.Instance.CurrentTracker, ExperimentManager.Instance.CurrentExperiment);
                }
                catch (Exception ex)
                {
                    // Put the readings back, so the next batch saves them.
                    lock (this.mutex)
                    {
                        // The failed batch goes back at the front, so it stays ahead of readings
                        // buffered meanwhile and is written with the next flush.
                        this.valuesToBeSent.InsertRange(0, toSend);
                    }

                    App.LogService.LogError($"Accelerometer persist error: {ex.Message}");
                }
            }
        }
    }
}
