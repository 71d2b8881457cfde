/*
 * Stores and rebuilds lexicons, each of which can own a subject book of categories, subjects and
 * details, plus tag sets holding tags. Both save methods write a lexicon and, with cascade, its
 * tree top-down, setting each child's foreign key from the Id its parent just received; Save does
 * this by blocking on every call. EagerLoad reads the lexicon and all related tables at once and
 * wires the tree together in memory through AddChild and AddChildren.
 */
using Dravoto.Models.VocabularyModels;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dravoto.SelteNor.Data
{
    public class LexiconsRepository
    {
        public static LexiconsRepository Instance { get; private set; }

        /// <summary>
        /// Creates the one instance once; the private constructor keeps it the only one, though the
        /// static methods here do not go through it.
        /// </summary>
        static LexiconsRepository()
        {
            Instance = new LexiconsRepository();
        }
        private LexiconsRepository() { }

        #region Local Database methods

        public static Lexicon Get(int id)
        {
            // Blocks until the read by id finishes; Wait reports a failure as an
            // AggregateException.
            var task = App.Database.GetAsync<Lexicon>(id);
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// Saves parents before children, because each child needs its parent's Id, which is
        /// assigned when the parent is saved. Exceptions are passed on to the caller.
        /// </summary>
        public static async Task SaveAsync(Lexicon lexicon, bool cascade = false)
        {
            try
            {
                // Saving the lexicon first gives it the Id that the tag sets take below.
                await App.Database.SaveAsync(lexicon);
                if (cascade)
                {
                    // Save subject book
                    if (lexicon.SubjectBook != null)
                    {
                        var subjectBook = lexicon.SubjectBook;
                        // The book is saved before its categories so that cat.SubjectBookId can be
                        // set; in the same way subjects follow their category and details follow
                        // their subject.
                        await App.Database.SaveAsync(subjectBook);
                        foreach(var cat in subjectBook.Categories)
                        {
                            cat.SubjectBookId = subjectBook.Id;
                            await App.Database.SaveAsync(cat);

                            foreach (var subject in cat.Subjects)
                            {
                                subject.CategoryId = cat.Id;
                                await App.Database.SaveAsync(subject);

                                foreach (var detail in subject.Details)
                                {
                                    detail.SubjectId = subject.Id;
                                    await App.Database.SaveAsync(detail);
                                }
                            }
                        }
                        // The lexicon row was first written before the book had an Id, so it is
                        // saved again to store SubjectBookId; with no subject book this second
                        // write does not happen.
                        lexicon.SubjectBookId = subjectBook.Id;
                        await App.Database.SaveAsync(lexicon);
                    }

                    foreach (var tag_set in lexicon.TagSets)
                    {
                        tag_set.LexiconId = lexicon.Id;
                        await App.Database.SaveAsync(tag_set);

                        foreach (var tag in tag_set.Tags)
                        {
                            tag.TagSetId = tag_set.Id;
                            await App.Database.SaveAsync(tag);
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
        /// Blocking counterpart of SaveAsync that follows the same order and also passes errors on.
        /// </summary>
        public static void Save(Lexicon lexicon, bool cascade = false)
        {
            try
            {
                // Every step waits on its task, so errors arrive wrapped in AggregateException
                // rather than as the original exception type that SaveAsync passes on.
                App.Database.SaveAsync(lexicon).Wait();
                if (cascade)
                {
                    // Save subject book
                    if (lexicon.SubjectBook != null)
                    {
                        var subjectBook = lexicon.SubjectBook;
                        App.Database.SaveAsync(subjectBook).Wait();
                        foreach (var cat in subjectBook.Categories)
                        {
                            cat.SubjectBookId = subjectBook.Id;
                            App.Database.SaveAsync(cat).Wait();

                            foreach (var subject in cat.Subjects)
                            {
                                subject.CategoryId = cat.Id;
                                App.Database.SaveAsync(subject).Wait();

                                foreach (var detail in subject.Details)
                                {
                                    detail.SubjectId = subject.Id;
                                    App.Database.SaveAsync(detail).Wait();
                                }
                            }
                        }
                        lexicon.SubjectBookId = subjectBook.Id;
                        // Second write of the lexicon, now carrying the subject book's Id.
                        App.Database.SaveAsync(lexicon).Wait();
                    }

                    foreach (var tag_set in lexicon.TagSets)
                    {
                        tag_set.LexiconId = lexicon.Id;
                        App.Database.SaveAsync(tag_set).Wait();

                        foreach (var tag in tag_set.Tags)
                        {
                            tag.TagSetId = tag_set.Id;
                            App.Database.SaveAsync(tag).Wait();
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

        public static Lexicon EagerLoad(int id)
        {
            Lexicon lexicon = null;

            // Subject Book data fetch
                var task = App.Database.GetAsync<Lexicon>(id);
                var subjectBooks = App.Database.GetListAsync<SubjectBook>();
                var categories = App.Database.GetListAsync<Category>();
                var subjects = App.Database.GetListAsync<Subject>();
                var details = App.Database.GetListAsync<Detail>();
                var tagSets = App.Database.GetListAsync<TagSet>();
                var tags = App.Database.GetListAsync<Tag>();
                Task.WaitAll(task, subjectBooks, categories, subjects, details, tagSets, tags);

            // Create hierarchy
                lexicon = task.Result;
                // A null or 0 SubjectBookId means no subject book and this branch is skipped; tag
                // sets are attached either way.
                if (lexicon.SubjectBookId.HasValue && lexicon.SubjectBookId.Value != 0)
                {
                    lexicon.AddChild(subjectBooks.Result.Where(e => e.Id == lexicon.SubjectBookId).FirstOrDefault());

                    // This call and the loops below read lexicon.SubjectBook, so they rely on
                    // AddChild having attached the book there.
                    lexicon.SubjectBook.AddChildren(
                        categories.Result.Where(e => e.SubjectBookId == lexicon.SubjectBookId)
                    );
                    // Subjects are matched by category Id and details by subject Id; for example,
                    // a category with Id 4 receives every subject whose CategoryId is 4.
                    foreach (var cat in lexicon.SubjectBook.Categories)
                    {
                        cat.AddChildren(
                            subjects.Result.Where(e => e.CategoryId == cat.Id)
                        );
                        foreach (var sub in cat.Subjects)
                        {
                            sub.AddChildren(
                                details.Result.Where(e => e.SubjectId == sub.Id)
                            );
                        }
                    }
                }
                // Tag sets are matched to the lexicon's own Id, then each set receives the tags
                // whose TagSetId equals its Id.
                lexicon.AddChildren(tagSets.Result.Where(e => e.LexiconId == lexicon.Id).ToList());
                foreach(var ts in lexicon.TagSets)
                {
                    ts.AddChildren(
                        tags.Result.Where(e => e.TagSetId == ts.Id)
                    );
                }

            return lexicon;
        }

        #endregion
    }
}
