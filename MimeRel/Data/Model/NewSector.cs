/*
 * A fixed lookup of report sectors keyed by code, where each entry holds that same code and a
 * description.
 */
using System.Collections.Generic;

namespace MimeRel.Data.Model
{
    public class NewSector
    {
        /// <summary>
        /// The dictionary is static and shared by all callers. Each key equals its entry's Sector,
        /// so a row's sector code finds its description; an unknown code makes the indexer throw
        /// KeyNotFoundException, while TryGetValue returns false.
        /// </summary>
        public static Dictionary<string, NewSector> Sectores = new Dictionary<string, NewSector>() {
            { "0001",  new NewSector(){ Sector = "0001", Descripcion = "AIRE ACONDICIONADO" }},
            { "0002", new NewSector(){ Sector = "0002", Descripcion = "CARROCERÍA" } },
            { "0003", new NewSector(){ Sector = "0003", Descripcion = "ELECTRICIDAD" } },
            { "0004", new NewSector(){ Sector = "0004", Descripcion = "CALEFACCIÓN" } },
            { "0005", new NewSector(){ Sector = "0005", Descripcion = "MECÁNICA" } },
            { "0006", new NewSector(){ Sector = "0006", Descripcion = "AUDIO Y VIDEO"} },
            { "0007", new NewSector(){ Sector = "0007", Descripcion = "GOMERÍA" } },
            { "0008", new NewSector(){ Sector = "0008", Descripcion = "LIMPIEZA" } },
            { "SINN", new NewSector(){ Sector = "SINN", Descripcion = "SIN NOVEDAD" } },
          };

        public string Sector { get; set; }
        public string Descripcion { get; set; }
    }
}
