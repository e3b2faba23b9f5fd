namespace MimeRel.Droid {
    
    
    /// <summary>
    ///  Clase auto-generada para recuperar referencias de los recursos de la aplicación.
    ///  No hacer modificaciones en esta clase ya que podrían llevar a un comportamiento incorrecto y se perderán si el código
    ///  es vuelve a generar.
    /// </summary>
    public partial class Resource {
 
        public partial class Style {
            
            static Style() {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            private Style() {
            }
        }
    }
}
