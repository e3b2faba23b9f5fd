namespace MimeRel.Data.Model
{
    /// <summary>
    /// The driver: body of the sign-in, password and change-password requests and the user part
    /// of their reply. CodAccion is "1" sign in, "2" forgot password, "3" change password.
    /// </summary>
    public class User
    {
        public string CodAccion { get; set; }

        public string DNI { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Kept on the phone: the sign-in form is filled from the stored user.
        /// </summary>
        public bool Remember { get; set; }

        public string Legajo { get; set; }

        public string Nombre { get; set; }

        public string CodResp { get; set; }

        public string Descripcion { get; set; }
    }
}
