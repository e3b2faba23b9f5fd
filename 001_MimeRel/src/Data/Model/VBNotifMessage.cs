namespace MimeRel.Data.Model
{
    /// <summary>
    /// Row shown on the messages screen; DisplayTime is displayed as stored.
    /// </summary>
    public class VBNotifMessage
    {
        public string Title { get; set; }

        public string ImageLocalName { get; set; }
        
        public string Message { get; set; }

        public bool Opened { get; set; }

        public string DisplayTime { get; set; }
    }
}
