/*
 * Subject sits between Category and Detail: it points up to one Category and holds that category's
 * Details. The [Ignore]d navigation properties are not stored, so only _categoryId records the
 * link. Objects are joined in memory through Parent and AddChild.
 */
using Dravoto.Models.Lib;
using Dravoto.Models.Lib.Extensions;
using Dravoto.Models.VocabularyModels;
using SQLite;
using System.Collections.Generic;

namespace Dravoto.Models.VocabularyModels
{
    [SQLite.Table("Subject")]
    public class Subject : INamedEntity, ICodedEntity, IChildEntity, IParentEntity
    {
        #region Konstruktori
        public Subject()
        {
            Details = new HashSet<Detail>();
        }
        #endregion

        #region Svojstva
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        [Column("_categoryId")]
        public int CategoryId { get; set; }

        /// <summary>
        /// Poatatak o najbližoj višoj kategoriji (grupi pomova) koja je roditelj potpojma.
        /// </summary>
        [Ignore]
        public virtual Category Category { get; set; }

        /// <summary>
        /// Podaci o pojmovima koji pripadaju izabranom potpojmu.
        /// </summary>
        [Ignore]
        public virtual ICollection<Detail> Details { get; set; }
        /// <summary>
        /// Walks two levels up and needs both Category and its SubjectBook set; with book "Grammar"
        /// and category "Nouns" it yields "Grammar / Nouns".
        /// </summary>
        [Ignore]
        public string BookCategory { get { return string.Format("{0} / {1}", Category.SubjectBook.Name, Category.Name); } }

        #endregion

        #region Povezivanje
        [Ignore]
        public int ParentId { get { return CategoryId; } }
        /// <summary>
        /// The setter casts, so a value that is not a Category throws InvalidCastException, and
        /// null throws NullReferenceException when its Id is read.
        /// </summary>
        [Ignore]
        public IEntity Parent { get { return Category; } set { Category = (Category)value; CategoryId = Category.Id; } }
        public void AddTo(IParentEntity parent)
        {
            throw new System.NotImplementedException();
        }

        public void RemoveFrom(IParentEntity parent)
        {
            throw new System.NotImplementedException();
        }


        /// <summary>
        /// The Count check returns null for an index at or past the end instead of calling
        /// ElementAt there.
        /// </summary>
        public IEntity GetChild(int i = 0)
        {
            IEntity r = null;
            if (Details.Count > i)
            {
                r = Details.ElementAt(i);
            }
            return r;
        }

        /// <summary>
        /// A new list of the details, so adding to it does not add a detail.
        /// </summary>
        public IList<IEntity> Children { get { return new List<IEntity>(Details); } }

        public void AddChild(IEntity child)
        {
            if (child is Detail)
            {
                Details.Add((Detail)child);
            }
            // Any child entity gets its Parent set to this subject, even when it is not a Detail
            // and so was not added to Details.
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
