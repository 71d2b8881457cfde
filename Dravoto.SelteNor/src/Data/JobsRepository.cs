/*
 * Reads and writes jobs in App.Database and assembles a job with its related records. A cascading
 * save writes the graph top-down (job, site and address, folders, then photo logs and lexicons
 * through their own repositories) and writes the job row again at the end. Eager loading starts
 * every table read together, then links project, customer, site, address and the first folder in
 * memory, and leaves the photo log and lexicon trees to the other repositories.
 */
using Dravoto.Models.JobModels;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dravoto.SelteNor.Data
{
    public class JobsRepository
    {
        public static JobsRepository Instance { get; private set; }

        static JobsRepository()
        {
            Instance = new JobsRepository();
        }

        private JobsRepository() { }

        #region Local Database methods

        public static Job Get(int id)
        {
            var task = App.Database.GetAsync<Job>(id);
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// An error is passed on to the caller; a failed cascade can leave some rows written and
        /// others not.
        /// </summary>
        public static async Task SaveAsync(Job job, bool cascade = false)
        {
            try
            {
                // The first save comes before any child is touched, since the folders below take
                // job.Id as their foreign key.
                await App.Database.SaveAsync(job);
                // Stamped after the first save, so only the closing save writes this value to the
                // row.
                job.CreatedUtcDate = DateTime.UtcNow;

                if (cascade)
                {
                    if (job.Site != null && !string.IsNullOrEmpty(job.Site.Code))
                    {
                        // A site already stored under the same code wins: the job is pointed at
                        // the stored row, and the in-memory site, with any unsaved changes, is not
                        // written.
                        var site = await App.Database.GetAsync<Site>(job.Site.Code);
                        if (site != null)
                        {
                            job.Site = site;
                            job.SiteId = site.Id;
                        }
                        else
                        {
                            // A new site is stored only together with an address, which is saved
                            // first so its Id can go into AddressId; a new site without an address
                            // stays unsaved and SiteId keeps its value.
                            if (job.Site.Address != null)
                            {
                                await App.Database.SaveAsync(job.Site.Address);
                                job.Site.AddressId = job.Site.Address.Id;
                                await App.Database.SaveAsync(job.Site);
                                job.SiteId = job.Site.Id;
                            }
                        }
                    }

                    foreach (JobFolder jobFolder in job.JobFolders)
                    {
                        jobFolder.JobId = job.Id;
                        await App.Database.SaveAsync(jobFolder);

                        foreach (var photoLog in jobFolder.PhotoLogs)
                        {
                            photoLog.JobFolderId = jobFolder.Id;
                            if (photoLog.Lexicon != null)
                            {
                                // The lexicon tree is saved before the log so that LexiconId holds
                                // the lexicon's assigned Id when the log row is written.
                                await LexiconsRepository.SaveAsync(photoLog.Lexicon, true);
                                photoLog.LexiconId = photoLog.Lexicon.Id;
                            }
                            await PhotoLogsRepository.SaveAsync(photoLog, true);
                        }
                    }
                }

                await App.Database.SaveAsync(job);
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                throw;
            }
        }

        public static Job EagerLoad(string code)
        {
            // Synchronous lookup by code; null stays null, and a job read with Id 0 is returned as
            // read, without related records.
            var job = App.Database.Get<Job>(code);
            if (job != null && job.Id != 0)
            {
                job = EagerLoad(job.Id);
            }
            return job;
        }

        public static Job EagerLoad(int id)
        {
            Job job = null;

            // All eight reads start before any is waited on, and the list reads carry no filter,
            // so each matching step below is done in memory with Where.
            var task = App.Database.GetAsync<Job>(id);

            var folders = App.Database.GetListAsync<JobFolder>();
            var logs = App.Database.GetListAsync<Dravoto.Models.PhotoLogModels.PhotoLog>();
            var lexicons = App.Database.GetListAsync<Dravoto.Models.VocabularyModels.Lexicon>();
            var projects = App.Database.GetListAsync<Project>();
            var sites = App.Database.GetListAsync<Site>();
            var addresses = App.Database.GetListAsync<Address>();
            var customers = App.Database.GetListAsync<Customer>();

            Task.WaitAll(
                task,
                folders,
                logs,
                lexicons,
                projects,
                sites,
                addresses,
                customers
            );

            // A job that is not stored gives null, as the load by code does.
            job = task.Result;
            if (job == null)
                return null;

            // Load Project
            if (job.ProjectId != 0)
            {
                // A ProjectId of 0 means no project; otherwise the project and then its customer
                // are matched by Id.
                job.Project = projects.Result.Where(e => e.Id == job.ProjectId).FirstOrDefault();
                job.Project.Customer = customers.Result.Where(e => e.Id == job.Project.CustomerId).FirstOrDefault();
            }

            // Load Site
            if (job.SiteId != null && job.SiteId != 0)
            {
                // SiteId may be null or 0, both meaning no site; the address is matched only when
                // the site was found and has a non-zero AddressId.
                job.Site = sites.Result.Where(e => e.Id == job.SiteId).FirstOrDefault();
                if (job.Site != null && job.Site.AddressId != null && job.Site.AddressId != 0)
                {
                    job.Site.Address = addresses.Result.Where(e => e.Id == job.Site.AddressId).FirstOrDefault();
                }
            }
            
            // Load job folder (only one per job)
            var jobFolder = folders.Result.Where(e => e.JobId == job.Id).FirstOrDefault();
            // Only the first folder for the job is attached; a job with no folder comes back
            // without one.
            if (jobFolder == null)
                return job;
            job.JobFolders.Add(jobFolder);
            jobFolder.Job = job;

            // Load photolog for this job (there is only one)
            var photolog = logs.Result.Where(e => e.JobFolderId == jobFolder.Id).FirstOrDefault();
            // Only the first photo log of the folder is loaded, with its sections, sets, photos,
            // captures and lexicon; a folder with no log yet comes back empty.
            if (photolog == null)
                return job;
            // The matched row only supplies its Id: PhotoLogsRepository.EagerLoad reads the log
            // again with its sections, sets, photos and captures, and LexiconsRepository builds
            // its lexicon tree.
            photolog = PhotoLogsRepository.EagerLoad(photolog.Id);
            photolog.Lexicon = LexiconsRepository.EagerLoad(photolog.LexiconId);
            jobFolder.PhotoLogs.Add(photolog);

            return job;
        }
        #endregion
    }
}
