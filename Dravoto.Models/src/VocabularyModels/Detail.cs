/*
 * Detail is the leaf under Subject and points up to one Subject through SubjectId; the Subject
 * object itself is [Ignore]d, so only _subjectId is stored.
 */
using Dravoto.Models.Lib;
using Dravoto.Models.VocabularyModels;
using SQLite;

namespace Dravoto.Models.VocabularyModels
{
    [SQLite.Table("Detail")]
    public class Detail : INamedEntity, ICodedEntity, IChildEntity
    {
        #region Svejstva

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Name { get; set; }
        public string Code { get; set; }

        [Column("_subjectId")]
        public int SubjectId { get; set; }

        /// <summary>
        /// Potpojam u čijem opsegu se nalazi ovaj pojam
        /// </summary>
        [Ignore]
        public virtual Subject Subject { get; set; }

        #endregion

        #region Povezivanje

        /// <summary>
        /// ParentId is read-only here; the id changes through SubjectId or through the Parent
        /// setter.
        /// </summary>
        [Ignore]
        public int ParentId { get { return SubjectId; } }
        [Ignore]
        public IEntity Parent
        {
            get { return Subject; }
            // Requires a Subject: any other value, or null, leaves Subject null, and reading its
            // Id then throws NullReferenceException.
            set
            {
                Subject = value as Subject;
                SubjectId = Subject.Id;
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
