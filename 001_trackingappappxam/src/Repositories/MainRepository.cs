/*
 * Combines three stores behind one facade: a key-value store for the current experiment, tracker,
 * surveys, data sources and timestamps; a remote repository for backend calls; and local tables.
 * Persist writes records locally first, then pushes them to the backend, and queues one
 * UnpersistedItem per record if that push throws. SynchronizePush later drains that queue by type:
 * it reloads the records by id, pushes them again, and deletes queue rows only when the backend
 * reports every record saved. Queued records are pushed with the tracker and experiment that are
 * current at sync time.
 */
using SQLite;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using trackingapp_appxam.Models;

namespace trackingapp_appxam.Repositories
{
    /// <summary>
    /// One queue row exists per record whose backend push failed. Its own Id is separate from
    /// ItemId, which points at the record in its type's table.
    /// </summary>
    class UnpersistedItem : IIdentifiable
    {
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        public long ItemId { get; set; } // the Id of the IIdentifiable that's stored in the DB.
        /// <summary>
        /// Holds the type's FullName, which is resolved later with Type.GetType. Without an
        /// assembly-qualified name, Type.GetType searches only the calling assembly and the core
        /// library.
        /// </summary>
        public string Type { get; set; }
    }

    public class MainRepository
    {
        IBaseRepository baseRepository;
        IKeyValueRepository keyValueRepository;
        ITableRepository tableRepository;
        InMemRepository inMemRepository;

        public MainRepository(IBaseRepository baseRepository, IKeyValueRepository keyValueRepository, ITableRepository tableRepository)
        {
            this.baseRepository = baseRepository;
            this.keyValueRepository = keyValueRepository;
            this.tableRepository = tableRepository;

            this.inMemRepository = new InMemRepository();
        }

        /// <summary>
        /// Returns 0 when no join time has been stored, because TryGet leaves the out value at its
        /// default.
        /// </summary>
        public long GetExperimentJoinTime()
        {
            var key = "experiment_jointime";
            this.keyValueRepository.TryGet(key, out long res);
            return res;
        }
        public void SetExperimentJoinTime(long joinTime)
        {
            var key = "experiment_jointime";
            this.keyValueRepository.Set(key, joinTime);
        }

        /// <summary>
        /// Like the other getters here, this returns null when the key was never set.
        /// </summary>
        public Experiment GetCurrentExperiment()
        {
            var key = "current_experiment";
            this.keyValueRepository.TryGet(key, out Experiment res);
            return res;
        }

        public void SetCurrentExperiment(Experiment experiment)
        {
            var key = "current_experiment";
            this.keyValueRepository.Set(key, experiment);
        }

        public List<Survey> GetCurrentSurveys()
        {
            var key = "current_surveys";
            this.keyValueRepository.TryGet(key, out List<Survey> res);
            return res;
        }

        public List<DataSource> GetCurrentDataSources()
        {
            var key = "current_datasources";
            this.keyValueRepository.TryGet(key, out List<DataSource> res);
            return res;
        }

        public void SetCurrentSurveys(List<Survey> surveys)
        {
            var key = "current_surveys";
            this.keyValueRepository.Set(key, surveys);
        }

        public void SetCurrentDataSources(List<DataSource> dataSources)
        {
            var key = "current_datasources";
            this.keyValueRepository.Set(key, dataSources);
        }

        public Tracker GetCurrentTracker()
        {
            var key = "current_tracker";
            this.keyValueRepository.TryGet(key, out Tracker res);
            return res;
        }

        public void SetCurrentTracker(Tracker tracker)
        {
            var key = "current_tracker";
            this.keyValueRepository.Set(key, tracker);
        }


        public Task<ExperimentDto> GetExperiment(long id, Tracker tracker)
        {
            return this.baseRepository.GetExperiment(id, tracker);
        }

        public Task<Tracker> InsertTrackerForExperimentCode(Tracker tracker, string experimentCode)
        {
            return this.baseRepository.InsertTrackerForExperimentCode(tracker, experimentCode);
        }

        public void SetDataSourceTrackingEndTime(long sourceId, long endTime)
        {
            var key = "tracking_sources_" + sourceId;
            // The end time is stored as a string and read back with long.Parse in
            // GetDataSourceTrackingEndTime, which returns 0 for a source that was never set.
            this.keyValueRepository.Set(key, endTime.ToString());
        }

        public long GetDataSourceTrackingEndTime(long sourceId)
        {
            var key = "tracking_sources_" + sourceId;
            if (!this.keyValueRepository.TryGet(key, out string res))
                return 0;

            return long.Parse(res);
        }


        public async Task<List<T>> Retrieve<T>() where T : IIdentifiable, new()
        {
            var table = await this.tableRepository.GetTable<T>();
            return await table.GetAsync();
        }

        public async Task<int> Persist<T>(IEnumerable<T> items, Tracker tracker, Experiment experiment) where T : IIdentifiable, new()
        {
            App.LogService.LogInfo($"Persisting {typeof(T).Name} ({items.Count()})");

            if (typeof(IUniqueConstraint).IsAssignableFrom(typeof(T)))
            {
                // This is done so first values wins. IntelligentInsert from Sqlite.net ignores conflicts.
                items = items.Distinct(new UniqueConstraintEqualitycomparer<T>());
            }

            var table = await this.tableRepository.GetTable<T>();
            // result starts as the local insert count. The backend's count is not used, and only
            // an exception from the push changes the outcome.
            var result = await table.InsertAsync(items);

            try
            {
                await this.baseRepository.Persist(items, tracker, experiment);
            }
            catch // if we can't save it just save in DB and try again later.
            {
                // ItemId is read from each record after the local insert, so the queue can find
                // that row again by id.
                var unPersistedItems = items.Select(i => new UnpersistedItem { ItemId = i.Id, Type = typeof(T).FullName });
                var unPersistedItemsTable = await this.tableRepository.GetTable<UnpersistedItem>();
                // On failure the method returns the number of queue rows written rather than the
                // local insert count.
                result = await unPersistedItemsTable.InsertAsync(unPersistedItems);
            }

            return result;
        }

        public async Task<int> SynchronizePush()
        {
            App.LogService.LogInfo($"Synchronizing unsaved items...");
            
            // Get list of unpersisted items
            var unPersistedItemsTable = await this.tableRepository.GetTable<UnpersistedItem>();
            // SynchronizePushForType is private and generic, so it is found by name with NonPublic
            // | Instance. Renaming it or changing its visibility makes this lookup return null.
            var synchronizeGenericMethod = this.GetType().GetMethod(nameof(SynchronizePushForType), BindingFlags.NonPublic | BindingFlags.Instance);

            var unPersistedItems = await unPersistedItemsTable.GetAsync();
            var groupedByType = unPersistedItems.GroupBy(upi => upi.Type);
            int result = 0;
            foreach (var group in groupedByType)
            {
                var type = Type.GetType(group.Key);
                var unPersistedItemIds = group.Select(i => i.Id); // the items in the "UnpersistedItem" table.
                var itemIds = group.Select(i => i.ItemId); // the items that we need to sync to the server & will delete from local db.
                // Each type group is pushed separately and awaited in turn. For example, queue
                // rows for two types give two calls, and result adds their saved counts.
                result += await (Task<int>)synchronizeGenericMethod.MakeGenericMethod(type).Invoke(this, new object[] { itemIds, unPersistedItemIds} );
            }

            App.LogService.LogInfo($"Synchronized {result} items.");
            return result;
        }

        private async Task<int> SynchronizePushForType<T>(IEnumerable<long> ids, IEnumerable<long> unpersistedItemIds) where T : IIdentifiable, new()
        {
            if (ids.Count() == 0)
                return 0;

            int res = 0;
            // Get the items from local db.
            var table = await this.tableRepository.GetTable<T>();
            var itemsInDb = await table.GetAsyncByIds(ids);
            if (typeof(IUniqueConstraint).IsAssignableFrom(typeof(T)))
                itemsInDb = itemsInDb.Distinct(new UniqueConstraintEqualitycomparer<T>()).ToList();

            var tracker = GetCurrentTracker();
            var experiment = GetCurrentExperiment();
            try
            {
                // Persist
                res = await this.baseRepository.Persist(itemsInDb, tracker, experiment);
                // A zero count, or a count different from the rows read, is treated as failure:
                // the catch below returns 0 and the queue rows stay for a later run. Ids with no
                // matching rows therefore remain queued.
                if (res == 0 || res != itemsInDb.Count)
                    throw new Exception("Synchronization of type " + typeof(T).Name + " did not fully succeed");

                // Remove from UnpersistedItem.
                var unpersistedItemsTable = await this.tableRepository.GetTable<UnpersistedItem>();
                // Queue rows are deleted only after a full success, and by their own Ids, not by
                // ItemId.
                await unpersistedItemsTable.DeleteAsync(unpersistedItemIds);

                return res;
            }
            catch
            {
                return 0;
            }
        }
    }
}
