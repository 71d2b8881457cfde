/*
 * Holds the uploaded and waiting file lists for data-contract serialization, while the PhotoLog
 * reference is left out of the serialized form.
 */
using Dravoto.Models.PhotoLogModels;
using System.Runtime.Serialization;

namespace Dravoto.SelteNor.Lib.Extensions
{
    [DataContract]
    public class JobProgressDump
    {
        [DataMember]
        public string[] UploadedFileList { get; set; }
        [DataMember]
        public string[] WaitingFileList { get; set; }
        [IgnoreDataMember]
        public PhotoLog PhotoLog { get; set; }
    }
}
