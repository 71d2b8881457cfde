/*
 * Category sits between SubjectBook and Subject. It points up to one SubjectBook and holds that
 * book's Subjects. Its navigation properties carry [Ignore], so the SQLite table stores only Id,
 * Name, Code and _subjectBookId. Objects are linked in memory through Parent, AddChild or AddTo,
 * which keep the SubjectBook object and its id in step.
 */
using Dravoto.Models.Lib;
using Dravoto.Models.Lib.Extensions;
using SQLite;
using System.Collections.Generic;

namespace Dravoto.Models.VocabularyModels
{
    [SQLite.Table("Category")]
    public class Category : INamedEntity, ICodedEntity, IChildEntity, IParentEntity
    {
        #region Konstruktori
        public Category()
        {
            // Starts empty so AddChild and GetChild work on a new category before any subject is
            // loaded.
            Subjects = new HashSet<Subject>();

        }
        #endregion

        #region Svojstva

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        [Column("_subjectBookId")]
        public int SubjectBookId { get; set; }

        /// <summary>
        /// Podatak o kategoriji gradiva u kojoj je potpojam.
        /// </summary>
        [Ignore]
        public virtual SubjectBook SubjectBook { get; set; }

        /// <summary>
        /// Podatci o svim potpojmovima.
        /// </summary>
        [Ignore]
        public virtual ICollection<Subject> Subjects { get; set; }
        /// <summary>
        /// Needs SubjectBook to be set; with book Name "Grammar" and Name "Nouns" it yields
        /// "Grammar / Nouns".
        /// </summary>
        [Ignore]
        public string BookCategory { get { return string.Format("{0} / {1}", SubjectBook.Name, Name); } }
        #endregion

        #region Povezivanje

        [Ignore]
        public int ParentId
        {
            get { return SubjectBookId; }
            set { SubjectBookId = value; }
        }
        [Ignore]
        public IEntity Parent
        {
            get { return SubjectBook; }
            // The value must be a SubjectBook: anything else, or null, leaves SubjectBook null,
            // and reading its Id then throws NullReferenceException.
            set
            {
                SubjectBook = value as SubjectBook;
                SubjectBookId = SubjectBook.Id;
            }
        }
        /// <summary>
        /// The parent's AddChild adds this category and, for a SubjectBook, already points Parent
        /// back here; the next two lines set the id and the object again from the argument.
        /// </summary>
        public void AddTo(IParentEntity parent)
        {
            parent.AddChild(this);
            ParentId = parent.Id;
            Parent = parent;
        }

        public void RemoveFrom(IParentEntity parent)
        {
            throw new System.NotImplementedException();
        }


        public IEntity GetChild(int i = 0)
        {
            IEntity r = null;
            if (Subjects.Count > i)
            {
                r = Subjects.ElementAt(i);
            }
            return r;
        }

        /// <summary>
        /// A new list of the subjects, so adding to it does not add a subject.
        /// </summary>
        public IList<IEntity> Children { get { return new List<IEntity>(Subjects); } }

        public void AddChild(IEntity child)
        {
            if (child is Subject)
            {
                Subjects.Add((Subject)child);
            }
            // Any child entity gets its Parent set, even one that is not a Subject and so was not
            // added to Subjects; whether that succeeds depends on the child's own Parent setter.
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
