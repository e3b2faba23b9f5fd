namespace MimeRel.Data.Model
{
    /// <summary>
    /// Error body of the driver search.
    /// </summary>
    public class UserSupportError
    {
        public string MessageDetail { get; set; }
    }
}
