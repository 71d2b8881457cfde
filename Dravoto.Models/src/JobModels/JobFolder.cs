using Dravoto.Models.Lib;
using Dravoto.Models.Lib.Extensions;
using Dravoto.Models.PhotoLogModels;
using SQLite;
using System.Collections.Generic;

namespace Dravoto.Models.JobModels
{
    [Table("JobFolder")]
    public class JobFolder : INamedEntity
    {
        private HashSet<PhotoLog> _photoLogs;

        public JobFolder()
        {
        }

        [PrimaryKey,AutoIncrement]
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Stored in the column "_jobId", so raw SQL must use that name rather than JobId.
        /// </summary>
        [Column("_jobId")]
        public int JobId { get; set; }
        [Ignore]
        public virtual Job Job { get; set; }

        public int? JobFolderTemplateId { get; set; }
        [Ignore]
        public virtual JobFolderTemplate JobFolderTemplate { get; set; }

        /// <summary>
        /// As with Job.JobFolders, a value set here that is not a HashSet&lt;PhotoLog&gt; is
        /// copied into one. A null makes the getter create an empty set.
        /// </summary>
        [Ignore]
        public virtual ICollection<PhotoLog> PhotoLogs
        {
            get
            {
                if (_photoLogs == null)
                    this._photoLogs = new HashSet<PhotoLog>();

                return this._photoLogs;
            }
            set
            {
                if (!ReferenceEquals(_photoLogs, value))
                    this._photoLogs = value.AsHashSet();
            }
        }
    }
}
