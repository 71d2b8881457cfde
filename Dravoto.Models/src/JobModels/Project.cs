/*
 * Project row stored through SQLite-net, tied to a Customer and optionally to a JobFolderTemplate
 * by id. Jobs is an in-memory set that behaves like Job.JobFolders. The job-template lookups are
 * stored as one string column: setting it parses the string into JobTemplateLookupList, and
 * reading it returns the stored string or, when that is empty, rebuilds the string from the list.
 */
using Dravoto.Models.Lib;
using Dravoto.Models.Lib.Extensions;

using SQLite;

using System.Collections.Generic;

namespace Dravoto.Models.JobModels
{
    [Table("Project")]
    public class Project : INamedEntity
    {
        private HashSet<Job> _jobs;
        private string _jobTemplateLookupList_SerializedValue;

        public const string DefaultPhotoExportResolution = "xga";

        public Project()
        {
        }

        [PrimaryKey,AutoIncrement]
        public int Id { get; set; }

        public string Code { get; set; }
        public string Name { get; set; }
        public int CreatedJobCount { get; set; }
        public ProjectStatus ProjectStatus { get; set; }
        public System.DateTime? CreatedUtcDate { get; set; }
        public System.DateTime? StartedUtcDate { get; private set; }
        public System.DateTime? CompletedUtcDate { get; private set; }
        public System.DateTime? LastModifiedUtcDate { get; set; }
        public string LastModifiedBy { get; set; }
        public string LastModifiedReason { get; set; }
        public string Notes { get; set; }
        public string PhotoExportResolution { get; set; }
        public string ExternalCode { get; set; }

        public int CustomerId { get; set; }
        [Ignore]
        public virtual Customer Customer { get; set; }

        public int? JobFolderTemplateId { get; set; }
        [Ignore]
        public virtual JobFolderTemplate JobFolderTemplate { get; set; }

        /// <summary>
        /// A value set here that is not a HashSet&lt;Job&gt; is copied into one. After a null is
        /// set, the getter creates an empty set.
        /// </summary>
        [Ignore]
        public virtual ICollection<Job> Jobs
        {
            get
            {
                if (_jobs == null)
                    this._jobs = new HashSet<Job>();

                return this._jobs;
            }
            set
            {
                // A List passed in is copied into a new HashSet. Setting the same HashSet again
                // keeps it.
                if (!ReferenceEquals(_jobs, value))
                    this._jobs = value.AsHashSet();
            }
        }

        public string JobTemplateLookupList_SerializedValue
        {
            get
            {
                // The ?? "" means this getter returns "" and never null, even after null was set.
                string result = this._jobTemplateLookupList_SerializedValue ?? "";
                // The list is serialized only while no stored string is held, so a list of (a, 1)
                // and (b, 2) gives "a=1|b=2". Once a non-empty string is stored, changes made
                // directly to JobTemplateLookupList do not show up here.
                if (string.IsNullOrEmpty(this._jobTemplateLookupList_SerializedValue) &&
                    this.JobTemplateLookupList != null &&
                    this.JobTemplateLookupList.Count > 0)
                {
                    var keyValues = new List<string>();
                    foreach (var kvp in this.JobTemplateLookupList)
                    {
                        keyValues.Add(string.Format("{0}={1}", kvp.Key, kvp.Value));
                    }
                    result = string.Join("|", keyValues);
                }
                return result;
            }
            set
            {
                // Setting the same string again keeps the current list. A new value, including
                // null or "", reparses the list, and null or "" gives an empty list.
                if (value != this._jobTemplateLookupList_SerializedValue)
                {
                    this._jobTemplateLookupList_SerializedValue = value;
                    // A Key or Value that contains '|' or '=' does not come back unchanged from
                    // this parse.
                    this.JobTemplateLookupList = JobTemplateLookup.Parse(value);
                }
            }
        }

        /// <summary>
        /// Marked Ignore, so this list is held only in memory;
        /// JobTemplateLookupList_SerializedValue is the stored column.
        /// </summary>
        [Ignore]
        public List<JobTemplateLookup> JobTemplateLookupList { get; set; }
    }
}
