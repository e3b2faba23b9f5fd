using System.Collections.Generic;

namespace MimeRel.Data.Model
{
    /// <summary>
    /// A vehicle inspection. Puntos holds the points of a stored inspection; Row the points sent.
    /// </summary>
    public class CheckList
    {
        public string IdViaje { get; set; }

        public string IdCoche { get; set; }

        public string IdEmpleado { get; set; }

        public string Empleado { get; set; }

        public List<CheckListPoint> Puntos { get; set; }

        public List<CheckListPoint> Row { get; set; }
    }
}
