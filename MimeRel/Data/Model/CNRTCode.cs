namespace MimeRel.Data.Model
{
    /// <summary>
    /// The CNRT passenger list of the trip. ErrorMessage is set on the client when the server has
    /// none, and IdViajeCNRT is then null.
    /// </summary>
    public class CNRTCode
    {
        public string IdViajeCNRT { get; set; }

        /// <summary>
        /// URL of the QR image.
        /// </summary>
        public string ImageQR { get; set; }

        public string ErrorMessage { get; set; }
    }
}
