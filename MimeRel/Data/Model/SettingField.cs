/*
 * Keeps each setting as one SQLite row whose value sits in a text, integer or boolean column, with
 * the setting names gathered as constants.
 */
using SQLite;

namespace MimeRel.Data.Model
{
    /// <summary>
    /// One stored setting, found by Name.
    /// </summary>
    public class SettingField
    {
        public static class Names
        {
            public const string AutoRefreshEnabled = "AutoRefreshEnabled";
            public const string AutoRefreshFrequency = "AutoRefreshFrequency";
            public const string LastUse = "LastUse";
            public const string TravelNumber = "TravelNumber";
            public const string HelpVideoUrl = "HelpVideoUrl";
            public const string TravelDate = "TravelDate";
        }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// SQLite's unique index refuses a second row with the same Name, so each setting has at
        /// most one row.
        /// </summary>
        [Unique]
        public string Name { get; set; }

        public string StringValue { get; set; }

        public int IntValue { get; set; }

        public bool BoolValue { get; set; }
    }
}
