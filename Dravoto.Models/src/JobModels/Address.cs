/*
 * Address row stored through SQLite-net, with AutoIncrement giving Id its value on insert.
 * Customer and Site link to it through a nullable AddressId.
 */
using Dravoto.Models.Lib;

using SQLite;

namespace Dravoto.Models.JobModels
{
    [Table("Address")]
    public class Address : IEntity
    {
        public Address()
        {
        }

        [PrimaryKey,AutoIncrement]
        public int Id { get; set; }
        /// <summary>
        /// The address name
        /// </summary>
        public string Name { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        /// <summary>
        /// The coordinates are nullable, so a missing position is stored as NULL instead of 0.
        /// </summary>
        public double? Longitude { get; set; }
        public double? Latitude { get; set; }
        public string IsoCountryCode { get; set; }
        public string CountryName { get; set; }
    }
}
