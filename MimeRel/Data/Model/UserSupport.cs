namespace MimeRel.Data.Model
{
    /// <summary>
    /// A driver found by DNI for a support user.
    /// </summary>
    public class UserSupport
    {
        public string IdEmpleado { get; set; }

        public string Empleado { get; set; }
    }
}
