/*
 * Folder template row stored through SQLite-net. It may point to a PhotoLogTemplate through the
 * nullable PhotoLogTemplateId, and the navigation property itself is not mapped.
 */
using Dravoto.Models.Lib;
using Dravoto.Models.PhotoLogModels;
using SQLite;

namespace Dravoto.Models.JobModels
{
    [Table("JobFolderTemplate")]
    public class JobFolderTemplate : INamedEntity
    {
        public JobFolderTemplate()
        {
        }

        [PrimaryKey,AutoIncrement]
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }

        public int? PhotoLogTemplateId { get; set; }
        [Ignore]
        public virtual PhotoLogTemplate PhotoLogTemplate { get; set; }
    }
}
