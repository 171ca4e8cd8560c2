/*
 * Talks to the backend over HTTP through one shared HttpClient: it loads a full experiment,
 * registers a tracker under an experiment code, and posts collected records. Each call first
 * replaces the tracker header with the given tracker's name. Persist looks up a URL template and a
 * bulk flag for the record type and fills in the experiment id. It then sends either one bulk POST
 * or one POST per item and sums the saved counts. A failed request or non-success response makes
 * any of these calls throw instead of returning a result.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using trackingapp_appxam.Models;

namespace trackingapp_appxam.Repositories
{
    class HttpBaseRepository : IBaseRepository
    {
        private HttpClient client;

        /// <summary>
        /// Only types listed here can be sent through Persist. In each template, {experimentId} is
        /// replaced by the experiment's id, and the template is appended directly to the backend
        /// URL.
        /// </summary>
        private readonly Dictionary<Type, PersistTypeInfo> persistInfo = new Dictionary<Type, PersistTypeInfo>
        {
            { typeof(DataValue), new PersistTypeInfo { Url = "dataValues/{experimentId}/bulk", AllowsBulk = true } },
            { typeof(SurveyResult), new PersistTypeInfo { Url = "surveyresults/{experimentId}", AllowsBulk = false } }
        };

        public HttpBaseRepository()
        {
            this.client = new HttpClient();
        }

        public async Task<ExperimentDto> GetExperiment(long id, Tracker tracker)
        {
            SetRequestHeader(tracker);

            // The path is appended without a separator, so the configured backend URL must supply
            // the trailing one.
            var url = new Uri(Settings.Get("backendUrl") + "trackingExperiments/" + id + "/full");
            var response = await this.client.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                var jsonString = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<ExperimentDto>(jsonString);
            }

            // On a non-success status the response body becomes the error text.
            var error = await response.Content.ReadAsStringAsync();
            throw new Exception("Could not load experiment details: " + error);
        }

        public async Task<int> Persist<T>(IEnumerable<T> items, Tracker tracker, Experiment experiment) where T : IIdentifiable, new()
        {
            SetRequestHeader(tracker);

            var backendUrl = Settings.Get("backendUrl");
            var persistInfoForType = GetPersistInfo<T>();
            var url = new Uri(backendUrl + persistInfoForType.Url.Replace("{experimentId}", experiment.Id.ToString()));

            var tasks = new List<Task<HttpResponseMessage>>();
            if (persistInfoForType.AllowsBulk)
            {
                // Bulk types send the whole sequence as one JSON array in a single request.
                var content = new StringContent(JsonConvert.SerializeObject(items, Settings.SerializationSettings), Encoding.UTF8, "application/json");
                var task = this.client.PostAsync(url, content);
                tasks.Add(task);
            }
            else
            {
                foreach (var item in items)
                {
                    var content = new StringContent(JsonConvert.SerializeObject(item, Settings.SerializationSettings), Encoding.UTF8, "application/json");
                    var task = this.client.PostAsync(url, content);
                    tasks.Add(task);
                }
            }

            // wait for all tasks to finish.
            try { await Task.WhenAll(tasks); } catch {}
            
            // The exception from WhenAll is swallowed above so that every task is inspected here.
            // A faulted or cancelled request has no response and is recorded with a generic
            // message.
            int total = 0;
            var errorMessages = new List<string>();
            foreach (var task in tasks)
            {
                var response = task.Status == TaskStatus.RanToCompletion ? task.Result : null;
                if (response != null && response.IsSuccessStatusCode)
                {
                    var stringResult = await response.Content.ReadAsStringAsync();
                    if (persistInfoForType.AllowsBulk)
                    {
                        // Bulk returns the count of saved instances
                        total += int.Parse(stringResult);
                    }
                    else
                    {
                        // Non bulk returns the saved object (serialized). To save bandwidth we don't serialize it,
                        // so just count it as saved successfully.
                        total += 1;
                    }
                }
                else
                {
                    errorMessages.Add(response != null ? await response.Content.ReadAsStringAsync() : "Error while persisting task");
                }
            }

            // One failed request makes the whole call throw, even when other requests succeeded.
            // For example, three non-bulk items with one error response throw instead of returning
            // 2.
            if (errorMessages.Count > 0)
                throw new Exception("Could not persist data: " + String.Join("\n", errorMessages));

            return total;
        }

        public async Task<Tracker> InsertTrackerForExperimentCode(Tracker tracker, string experimentCode)
        {
            SetRequestHeader(tracker);

            var url = new Uri(Settings.Get("backendUrl") + "trackers/register/" + experimentCode);
            var content = new StringContent(JsonConvert.SerializeObject(tracker, Settings.SerializationSettings), Encoding.UTF8, "application/json");
            var response = await this.client.PostAsync(url, content);
            if (response.IsSuccessStatusCode)
            {
                var jsonString = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<Tracker>(jsonString);
            }

            var error = await response.Content.ReadAsStringAsync();
            throw new Exception("Could not register tracker: " + error);
        }

        private void SetRequestHeader(Tracker tracker)
        {
            // Remove before Add keeps exactly one tracker header value, because adding to
            // DefaultRequestHeaders appends rather than replaces. The header applies to every
            // later request from this client.
            this.client.DefaultRequestHeaders.Remove("tracker");
            this.client.DefaultRequestHeaders.Add("tracker", tracker.Name);
        }

        private PersistTypeInfo GetPersistInfo<T>()
        {
            // The lookup uses the exact generic type, so a subclass of a listed type is rejected.
            if (!this.persistInfo.TryGetValue(typeof(T), out var info))
                    throw new Exception("Type " + typeof(T).Name + " can not be persisted.");

            return info;
        }

        private class PersistTypeInfo
        {
            public string Url { get; set; }
            public bool AllowsBulk { get; set; }
        }
    }
}
