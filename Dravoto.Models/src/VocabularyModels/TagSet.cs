/*
 * Groups Tags under a Lexicon and maps to the SQLite table "TagSet", with LexiconId as the stored
 * link. Tags is serialized under the name "LexiconEntries", while the Lexicon back-reference is
 * excluded from both storage and serialization. As a child it attaches to a Lexicon; as a parent
 * it adds Tags. Removing or detaching always throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SQLite;

using Dravoto.Models.Lib;
using Dravoto.Models.VocabularyModels;


namespace Dravoto.Models.VocabularyModels
{
    [Table("TagSet")]
    [DataContract(IsReference = false)]
    public partial class TagSet : INamedEntity, IParentEntity, IChildEntity
    {
        /// <summary>
        /// Tags starts as an empty HashSet. DataContract deserialization skips constructors, so a
        /// deserialized instance without LexiconEntries has null Tags.
        /// </summary>
        public TagSet()
        {
            this.Tags = new HashSet<Tag>();
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Code { get; set; }

        /// <summary>
        /// Foreign key stored in the "_lexiconId" column; Parent keeps it in step with Lexicon.
        /// </summary>
        [Column("_lexiconId")]
        public int LexiconId { get; set; }

        [Ignore]
        [IgnoreDataMember]
        public virtual Lexicon Lexicon { get; set; }

        public int DisplayOrder { get; set; }

        public string Comments { get; set; }

        public string Notes { get; set; }
        public string DisplayNameFormatString { get; set; }

        /* Navigation reference collections */
        [Ignore]
        [DataMember(Name = "LexiconEntries")]
        public virtual ICollection<Tag> Tags { get; set; }

        /* Interface IChildEntity */
        [Ignore]
        public int ParentId
        {
            get => LexiconId;
        }
        [Ignore]
        public IEntity Parent
        {
            get { return this.Lexicon; }
            // Only a Lexicon is accepted: any other value becomes null, and reading its Id then
            // throws.
            set { this.Lexicon = value as Lexicon; LexiconId = this.Lexicon.Id; }
        }

        public void AddTo(IParentEntity parent)
        {
            throw new NotSupportedException();
        }

        public void RemoveFrom(IParentEntity parent)
        {
            throw new NotSupportedException();
        }

        /* Interface IParentEntity */
        public IEntity GetChild(int i = 0)
        {
            // Returns null when i is at or beyond Count, and otherwise follows the collection's
            // enumeration order.
            IEntity item = null;
            if (Tags.Count > i)
            {
                item = Tags.ElementAt(i);
            }

            return item;
        }

        public IList<IEntity> Children
        {
            get
            {
                // Builds a fresh list on every call, so changing it does not alter Tags.
                var children = new List<IEntity>();

                children.AddRange(this.Tags);
                return children;
            }
        }

        public void AddChild(IEntity child)
        {
            // A Tag is added to Tags, and any IChildEntity, including one that is not a Tag, is
            // reparented to this set.
            if (child is Tag) { this.Tags.Add((Tag)child); }

            if (child is IChildEntity) { ((IChildEntity)child).Parent = this; }
        }

        public void AddChildren(IEnumerable<IEntity> children)
        {
            foreach (var item in children)
            {
                this.AddChild(item);
            }
        }

        public void RemoveChild(IEntity child)
        {
            throw new NotSupportedException();
        }

        public void RemoveChildren(ICollection<IEntity> children)
        {
            throw new NotSupportedException();
        }
    }
}
