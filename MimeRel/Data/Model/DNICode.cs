using SQLite;

namespace MimeRel.Data.Model
{
    /// <summary>
    /// The data read from a DNI barcode. Dates are "yyyy-MM-dd"; serie, boleto and butaca are
    /// filled from the route sheet after a successful check.
    /// </summary>
    public class DNICode
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string dni { get; set; }

        public string name { get; set; }

        public string lastName { get; set; }

        public string gender { get; set; }

        public string copy { get; set; }

        public string birthDate { get; set; }

        public string nationality { get; set; }

        public string expiryDate { get; set; }

        public string issuedDate { get; set; }

        public string transactionNum { get; set; }

        public string fullCode { get; set; }

        public string travelNumber { get; set; }

        public string serie { get; set; }

        public string boleto { get; set; }

        public string butaca { get; set; }
    }
}
