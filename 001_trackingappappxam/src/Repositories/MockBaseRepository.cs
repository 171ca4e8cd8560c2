/*
 * Stands in for the backend without any network calls. It holds one experiment that starts now and
 * ends ten days later, reports every record as saved, and registers trackers under that
 * experiment's id with Id 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using trackingapp_appxam.Models;
using trackingapp_appxam.Services;

namespace trackingapp_appxam.Repositories
{
    public class MockBaseRepository : IBaseRepository
    {
        private ExperimentDto experimentDto;

        public MockBaseRepository()
        {
            var now = Utils.CurrentUnixTime;
            // Times are Unix milliseconds, so ten days is 10 * 24 * 3600 * 1000 = 864,000,000.
            var exp = new Experiment { Id = 1, TsStart = now, TsEnd = now + 10 * 24 * 3600 * 1000 };
            experimentDto = new ExperimentDto { Experiment = exp };
        }

        public Task<ExperimentDto> GetExperiment(long id, Tracker tracker)
        {
            // Each call gives the same shared experiment a new random code and a name derived from
            // it.
            experimentDto.Experiment.Code = Guid.NewGuid().ToString();
            experimentDto.Experiment.Name = experimentDto.Experiment.Code + "_name";
            return Task.FromResult(experimentDto);
        }

        public Task<int> Persist<T>(IEnumerable<T> items, Tracker tracker, Experiment experiment) where T : IIdentifiable, new()
        {
            return Task.FromResult(items.Count());
        }

        public Task<Tracker> InsertTrackerForExperimentCode(Tracker tracker, string experimentCode)
        {
            tracker.ExperimentId = experimentDto.Experiment.Id;
            tracker.Id = 1;
            return Task.FromResult(tracker);
        }
    }
}
