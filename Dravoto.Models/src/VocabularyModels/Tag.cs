/*
 * Tag is a coded, named entry of a TagSet, stored with its set's id in _tagSetId. Under the data
 * contract only Code and Name are serialized; Id, TagSetId and the TagSet reference are left out.
 */
using Dravoto.Models.Lib;
using SQLite;
using System.Runtime.Serialization;

namespace Dravoto.Models.VocabularyModels
{
    [DataContract]
    [SQLite.Table("Tag")]
    public class Tag : INamedEntity, ICodedEntity, IChildEntity
    {
        #region Svojstva
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [DataMember]
        public string Code { get; set; }
        [DataMember]
        public string Name { get; set; }
        [Column("_tagSetId")]
        public int TagSetId { get; set; }

        [Ignore]
        [IgnoreDataMember]
        public virtual TagSet TagSet { get; set; }
        #endregion

        #region Povezivanje
        [Ignore]
        public int ParentId { get { return TagSetId; } }
        [Ignore]
        public IEntity Parent
        {
            get { return TagSet; }
            // Requires a TagSet: any other value, or null, leaves TagSet null, and reading its Id
            // then throws NullReferenceException.
            set
            {
                TagSet = value as TagSet;
                TagSetId = TagSet.Id;
            }
        }
        public void AddTo(IParentEntity parent)
        {
            throw new System.NotImplementedException();
        }

        public void RemoveFrom(IParentEntity parent)
        {
            throw new System.NotImplementedException();
        }
        #endregion
    }
}
