namespace MimeRel.Data.Model
{
    /// <summary>
    /// Server reply to a ticket or DNI check.
    /// </summary>
    public class QrCodeValidationTO
    {
        public bool status { get; set; }

        public string message { get; set; }

        /// <summary>
        /// Null when the server does not say whether the ticket was checked before.
        /// </summary>
        public bool? validadoPreviamente { get; set; }
    }
}
