/*
 * A SQLite row in the localstorage table pairing a unique key of at most 250 characters with a
 * string value.
 */
using SQLite;

namespace PelnoVo.Classes
{
    [Table("localstorage")]
    public class LocalStorage
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        [Unique, MaxLength(250)]
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
