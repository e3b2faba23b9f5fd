namespace MimeRel.Data.Model
{
    /// <summary>
    /// One inspection point. Resultado is null until answered; Solucionado is 1 once repaired.
    /// </summary>
    public class CheckListPoint
    {
        public int IdPunto { get; set; }

        public string Punto { get; set; }

        public int? Orden { get; set; }

        public int? Resultado { get; set; }

        public int? Solucionado { get; set; }

        public string IdViaje { get; set; }

        public string IdCoche { get; set; }

        public string IdEmpleado { get; set; }
    }
}
