/*
 * Site row stored through SQLite-net, with a StructureType, OwnerCode, FccAsrCode and an optional
 * address link through AddressId.
 */
using Dravoto.Models.Lib;

using SQLite;


namespace Dravoto.Models.JobModels
{
    [Table("Site")]
    public class Site : INamedEntity
    {
        [PrimaryKey,AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// The Unique attribute makes SQLite-net create a unique index, so inserting a second Site
        /// with the same Code fails.
        /// </summary>
        [Unique]
        public string Code { get; set; }
        public string Name { get; set; }
        public StructureType StructureType { get; set; }
        public string OwnerCode { get; set; }
        public string FccAsrCode { get; set; }

        public int? AddressId { get; set; }
        [Ignore]
        public virtual Address Address { get; set; }
    }
}
