/*
 * Customer row stored through SQLite-net. Address is marked Ignore, so only AddressId is stored,
 * and the Address object is not loaded by the table mapping.
 */
using Dravoto.Models.Lib;

using SQLite;


namespace Dravoto.Models.JobModels
{
    [Table("Customer")]
    public class Customer : ICodedEntity
    {
        [PrimaryKey,AutoIncrement]
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int? AddressId { get; set; }
        [Ignore]
        public virtual Address Address { get; set; }
    }
}
