// Stand-in for the study backend (the real server can't be had here): the routes the app's
// HttpBaseRepository calls, with experiments read from a JSON file on each request and what the app
// sends kept in memory. Each change prints one line to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Backend
{
    /// <summary>What the backend keeps.</summary>
    public class Store
    {
        /// <summary>
        /// Keeps, in memory only, the trackers registered by experiment code, each given the next
        /// id counting from 1 and its experiment's id, and the data values and survey results
        /// posted, stored as copies tagged with the experiment id and the tracker header. A full
        /// experiment is served only to a tracker name registered for that experiment, and every
        /// handler locks the store while it works.
        /// </summary>
        public List<JsonObject> Trackers { get; } = new List<JsonObject>();
        public List<JsonObject> DataValues { get; } = new List<JsonObject>();
        public List<JsonObject> SurveyResults { get; } = new List<JsonObject>();
    }

    public static class Server
    {
        public static void Main(string[] args)
        {
            Create(args, out _).Run();
        }

        /// <summary>Builds the server from --urls and --experiments FILE.</summary>
        public static WebApplication Create(string[] args, out Store store)
        {
            var builder = WebApplication.CreateSlimBuilder(args);
            if (builder.Configuration["urls"] == null) { builder.WebHost.UseUrls("http://127.0.0.1:5080"); }
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            var file = builder.Configuration["experiments"]
                ?? typeof(Server).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ExperimentsFile").Value;
            var kept = new Store();
            store = kept;
            var api = app.MapGroup("/api/v1");
            long nextTrackerId = 1;

            // Read for each request, so an edit of the file is served from the next request on.
            IEnumerable<JsonObject> Experiments() => JsonNode.Parse(File.ReadAllText(file)).AsArray().Select(e => e.AsObject());
            JsonObject ExperimentOf(long id) => Experiments().FirstOrDefault(e => (long)e["experiment"]["id"] == id);

            api.MapPost("/trackers/register/{code}", (string code, JsonObject tracker) =>
            {
                lock (kept)
                {
                    var dto = Experiments().FirstOrDefault(e => (string)e["experiment"]["code"] == code);
                    if (dto == null) { return Results.NotFound("No experiment with code " + code); }
                    tracker["id"] = nextTrackerId++;
                    tracker["experimentId"] = (long)dto["experiment"]["id"];
                    kept.Trackers.Add(tracker);
                    Console.WriteLine($"tracker registered: {tracker["id"]}, experiment {tracker["experimentId"]}, tracker {tracker["name"]}");
                    return Results.Json(tracker);
                }
            });

            api.MapGet("/trackingExperiments/{id}/full", (long id, HttpRequest request) =>
            {
                lock (kept)
                {
                    string name = request.Headers["tracker"];
                    var dto = ExperimentOf(id);
                    // An unknown experiment id and an unregistered tracker name both give 403 with
                    // a JSON string as the body, not 404.
                    if (dto == null || !kept.Trackers.Any(t => (string)t["name"] == name && (long)t["experimentId"] == id))
                    {
                        return Results.Json("Tracker " + name + " is not registered for experiment " + id, statusCode: 403);
                    }
                    return Results.Json(dto);
                }
            });

            api.MapPost("/dataValues/{experimentId}/bulk", (long experimentId, JsonArray values, HttpRequest request) =>
            {
                lock (kept)
                {
                    foreach (var value in values) { kept.DataValues.Add(Tagged(value.AsObject(), experimentId, request)); }
                    Console.WriteLine($"data values: {values.Count}, experiment {experimentId}, tracker {request.Headers["tracker"]}: {values.ToJsonString()}");
                    return Results.Text(values.Count.ToString());
                }
            });

            api.MapPost("/surveyresults/{experimentId}", (long experimentId, JsonObject result, HttpRequest request) =>
            {
                lock (kept)
                {
                    kept.SurveyResults.Add(Tagged(result, experimentId, request));
                    Console.WriteLine($"survey result: survey {result["experimentSurveyId"]}, experiment {experimentId}, tracker {request.Headers["tracker"]}: {result["result"]}");
                    return Results.Json(result);
                }
            });

            return app;
        }

        static JsonObject Tagged(JsonObject item, long experimentId, HttpRequest request)
        {
            var copy = item.DeepClone().AsObject();
            copy["_experimentId"] = experimentId;
            copy["_tracker"] = (string)request.Headers["tracker"];
            return copy;
        }
    }
}
