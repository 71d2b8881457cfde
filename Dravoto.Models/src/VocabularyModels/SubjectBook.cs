/*
 * SubjectBook is the root of the SubjectBook, Category, Subject, Detail tree and has no parent of
 * its own. The SQLite mapping [Ignore]s its Categories, so they are filled in memory through
 * AddChild, whose Parent assignment also sets each category's SubjectBookId.
 */
using Dravoto.Models.Lib;
using Dravoto.Models.Lib.Extensions;
using SQLite;
using System.Collections.Generic;

namespace Dravoto.Models.VocabularyModels
{
    [SQLite.Table("SubjectBook")]
    public class SubjectBook : INamedEntity, ICodedEntity, IParentEntity
    {
        #region Konstruktori
        public SubjectBook()
        {
            // Starts empty so children can be added to a new book.
            Categories = new HashSet<Category>();
        }
        #endregion

        #region Svojstva
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Name { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Grupe pojmova koje pripadaju kategoriji gradiva
        /// </summary>
        [Ignore]
        public virtual ICollection<Category> Categories { get; set; }
        #endregion
        #region Povezivanje
        /// <summary>
        /// Returns null for an index at or past the end; the Count check keeps ElementAt from being
        /// called there.
        /// </summary>
        public IEntity GetChild(int i = 0)
        {
            IEntity r = null;
            if (Categories.Count > i)
            {
                r = Categories.ElementAt(i);
            }
            return r;
        }

        /// <summary>
        /// A new list of the categories, so adding to it does not add a category.
        /// </summary>
        public IList<IEntity> Children { get { return new List<IEntity>(Categories); } }

        /// <summary>
        /// A Category is added and linked back. Any other child entity is not added but still has
        /// its Parent set to this book.
        /// </summary>
        public void AddChild(IEntity child)
        {
            if (child is Category)
            {
                Categories.Add((Category)child);
            }
            if (child is IChildEntity)
            {
                ((IChildEntity)child).Parent = this;
            }
        }

        public void AddChildren(IEnumerable<IEntity> children)
        {
            foreach (var child in children)
            {
                AddChild(child);
            }
        }

        public void RemoveChild(IEntity child)
        {
            throw new System.NotImplementedException();
        }

        public void RemoveChildren(ICollection<IEntity> children)
        {
            throw new System.NotImplementedException();
        }
        #endregion
    }
}
