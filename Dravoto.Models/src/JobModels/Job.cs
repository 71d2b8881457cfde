/*
 * Job row stored through SQLite-net and tied to a Project by ProjectId and optionally to a Site by
 * SiteId. The navigation properties and JobFolders are marked Ignore, so they live only in memory.
 * TemplatePath joins AppConfig.ImportTemplatesUrlPath with TemplateName, and TemplateLink wraps
 * that path in an HTML anchor. FirstPhotoLog reaches through JobFolders into the PhotoLogs of one
 * folder.
 */
using Dravoto.Models.Lib;
using Dravoto.Models.Lib.Extensions;
using Dravoto.Models.PhotoLogModels;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Dravoto.Models.JobModels
{
    [Table("Job")]
    public class Job : INamedEntity
    {
        private HashSet<JobFolder> _jobFolders;

        public Job()
        {
            // The property is a non-nullable DateTime, so it gets the current UTC time at
            // construction. Any later assignment replaces it.
            LastModifiedUtcDate = DateTime.UtcNow;
        }

        [PrimaryKey,AutoIncrement]
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public JobStatus JobStatus { get; set; }
        public DateTime? CreatedUtcDate { get; set; }
        public DateTime? ScheduledUtcDate { get; private set; }
        public DateTime? StartedUtcDate { get; set; }
        public DateTime? CompletedUtcDate { get; set; }
        public DateTime LastModifiedUtcDate { get; set; }
        public string TemplateName { get; set; }
        public string Notes { get; set; }
        public string LastModifiedBy { get; set; }
        public string LastModifiedReason { get; set; }
        public string CustomerJobCode { get; set; }
        public int ExportPhotoCount { get; set; }
        public int UploadPhotoCount { get; set; }

        public int ProjectId { get; set; }
        [Ignore]
        public virtual Project Project { get; set; }

        public int? SiteId { get; set; }
        [Ignore]
        public virtual Site Site { get; set; }

        /// <summary>
        /// Kept in memory only. A value set here that is not a HashSet is copied into one. After a
        /// null is set, the getter creates an empty set.
        /// </summary>
        [Ignore]
        public virtual ICollection<JobFolder> JobFolders
        {
            get
            {
                if (_jobFolders == null)
                    this._jobFolders = new HashSet<JobFolder>();

                return this._jobFolders;
            }
            set
            {
                // A List passed in is copied into a new HashSet, so later changes to the caller's
                // List are not seen through JobFolders. Setting the same HashSet again keeps it as
                // it is.
                if (!ReferenceEquals(_jobFolders, value))
                    this._jobFolders = value.AsHashSet();
            }
        }

        /// <summary>
        /// HTML anchor that downloads the file at TemplatePath under TemplateName, both HTML-encoded.
        /// </summary>
        [Ignore]
        public string TemplateLink => $"<a href='{WebUtility.HtmlEncode(this.TemplatePath)}' download='{WebUtility.HtmlEncode(this.TemplateName)}'>{WebUtility.HtmlEncode(this.TemplateName)}</a>";
        [Ignore]
        public string TemplatePath => $"{AppConfig.ImportTemplatesUrlPath}/{this.TemplateName}";

        /// <summary>
        /// Reading JobFolders creates an empty set when none is held. The result is null when there
        /// are no folders or when the chosen folder has no photo logs. Other folders are not
        /// searched.
        /// </summary>
        public PhotoLog FirstPhotoLog
        {
            get
            {
                PhotoLog result = null;
                // The count checks keep First() from throwing on an empty set. Which element
                // First() returns follows the HashSet's enumeration order.
                if (this.JobFolders.Count >= 1)
                {
                    var jobFolder = this.JobFolders.First();
                    if (jobFolder.PhotoLogs.Count >= 1)
                        result = jobFolder.PhotoLogs.First();
                }
                return result;
            }
        }
    }
}
