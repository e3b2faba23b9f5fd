using System;
using SQLite;

namespace MimeRel.Data.Model
{
    public class UsefulPhone
    {
        public string Name { get; set; }

        /// <summary>
        /// One number, or several joined by " - ".
        /// </summary>
        public string Number { get; set; }

        [Ignore]
        public bool ShowName => !String.IsNullOrEmpty(Name);
    }
}
