/*
 * Reads and writes photo logs, whose tree runs log, sections, sets, photos and captures. The loads
 * read the log by id or code and pass it to FetchChildren, which pulls every related row whose
 * code starts with the log's code and links the rows level by level on ParentId. SaveAsync and its
 * blocking twin Save write the log and, with cascade, each level below, setting each child's
 * foreign key from its parent's newly saved Id.
 */
using Dravoto.Models.Lib;
using Dravoto.Models.PhotoLogModels;
using Dravoto.Models.VocabularyModels;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dravoto.SelteNor.Data
{
    public class PhotoLogsRepository
    {
        public static PhotoLogsRepository Instance { get; private set; }

        static PhotoLogsRepository()
        {
            Instance = new PhotoLogsRepository();
        }

        private PhotoLogsRepository() { }

        #region Local Database methods

        public static bool Exists(string code)
        {
            return App.Database.Exists<PhotoLog>(code);
        }

        public static PhotoLog Get(int id)
        {
            // Blocks until the read finishes; a failure comes out of Wait as an
            // AggregateException.
            var task = App.Database.GetAsync<PhotoLog>(id);
            task.Wait();
            return task.Result;
        }

        public static PhotoLog Get(string code)
        {
            var task = App.Database.GetAsync<PhotoLog>(code);
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// Fills the given log in place and returns the same object.
        /// </summary>
        private static PhotoLog FetchChildren(PhotoLog photoLog)
        {
            // Fetch children
            string folderCode = photoLog.Code;

            var sections = App.Database.GetListAsync<PhotoLogSection>(e => e.Code.StartsWith(folderCode));
            var sets = App.Database.GetListAsync<PhotoSet>(e => e.Code.StartsWith(folderCode));
            var photos = App.Database.GetListAsync<Photo>(e => e.Code.StartsWith(folderCode));
            var captures = App.Database.GetListAsync<PhotoCapture>(e => e.Code.StartsWith(folderCode));
            // The four queries run concurrently and are waited on together before any linking
            // starts.
            Task.WaitAll(sections, sets, photos, captures );


            // Sections are attached to the log by ParentId; each level is then cast to
            // IParentEntity so sets, photos and captures are attached the same way by their
            // parent's Id.
            photoLog.AddChildren(
                sections.Result.Where(e => e.ParentId == photoLog.Id)
            );
            foreach(var section in photoLog.Children)
            {
                var sectionNode = section as IParentEntity;
                sectionNode.AddChildren(
                    sets.Result.Where(e => e.ParentId == sectionNode.Id)
                );
                foreach (var set in sectionNode.Children)
                {
                    var setNode = set as IParentEntity;
                    setNode.AddChildren(
                        photos.Result.Where(e => e.ParentId == setNode.Id)
                    );
                    foreach(var photo in setNode.Children)
                    {
                        var photoNode = photo as IParentEntity;
                        photoNode.AddChildren(
                            captures.Result.Where(e => e.ParentId == photoNode.Id)
                        );
                    }
                }
            }
            return photoLog;
        }

        public static PhotoLog EagerLoad(string code)
        {
            var task = App.Database.GetAsync<PhotoLog>(code);
            // Waits for the single read; a code with no stored log passes null on to
            // FetchChildren.
            Task.WaitAll(task);

            return FetchChildren(task.Result);
        }

        public static PhotoLog EagerLoad(int id)
        {
            var task = App.Database.GetAsync<PhotoLog>(id);
            Task.WaitAll(task);

            return FetchChildren(task.Result);
        }

        /// <summary>
        /// Saves top-down so that each child gets its parent's freshly assigned Id, down to the
        /// captures. Errors are passed on to the caller.
        /// </summary>
        public static async Task SaveAsync(PhotoLog photolog, bool cascade = false)
        {
            try
            {
                // The log is saved first so its Id exists before the sections take it as
                // PhotoLogId.
                await App.Database.SaveAsync(photolog);

                if (cascade)
                {
                    // Each nested loop sets the child's foreign key just before saving it, so a
                    // child is always written after its parent; without cascade only the log row
                    // is written.
                    foreach (PhotoLogSection section in photolog.PhotoLogSections)
                    {
                        section.PhotoLogId = photolog.Id;
                        await App.Database.SaveAsync(section);

                        foreach (PhotoSet photoset in section.PhotoSets)
                        {
                            photoset.PhotoLogSectionId = section.Id;
                            await App.Database.SaveAsync(photoset);

                            foreach (Photo photo in photoset.Photos)
                            {
                                photo.PhotoSetId = photoset.Id;
                                await App.Database.SaveAsync(photo);

                                foreach (PhotoCapture capture in photo.PhotoCaptures)
                                {
                                    // Captures are the leaves: they take the photo's Id and have
                                    // nothing below them to save.
                                    capture.PhotoId = photo.Id;
                                    await App.Database.SaveAsync(capture);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                throw;
            }
        }

        /// <summary>
        /// Blocking counterpart of SaveAsync, down to the captures.
        /// </summary>
        public static void Save(PhotoLog photolog, bool cascade = false)
        {
            try
            {
                // Each Wait blocks the caller, and a failure arrives wrapped in AggregateException
                // rather than as the original exception.
                App.Database.SaveAsync(photolog).Wait();
                if (cascade)
                {
                    foreach (PhotoLogSection section in photolog.PhotoLogSections)
                    {
                        section.PhotoLogId = photolog.Id;
                        App.Database.SaveAsync(section).Wait();

                        foreach (PhotoSet photoset in section.PhotoSets)
                        {
                            photoset.PhotoLogSectionId = section.Id;
                            App.Database.SaveAsync(photoset).Wait();

                            foreach (Photo photo in photoset.Photos)
                            {
                                photo.PhotoSetId = photoset.Id;
                                App.Database.SaveAsync(photo).Wait();

                                foreach (PhotoCapture capture in photo.PhotoCaptures)
                                {
                                    capture.PhotoId = photo.Id;
                                    App.Database.SaveAsync(capture).Wait();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                throw;
            }
        }
        #endregion
    }
}
