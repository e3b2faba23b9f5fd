#pragma warning disable 1591

namespace MimeRel.Droid
{
	/// <summary>Clase de recursos generada automáticamente para poder acceder a los recursos de la aplicación sin enlazado pesado.
	/// Ejemplo de uso: Resource.String.my_string_name
	/// En gran medida, los nombres de miembros de cada subclase serán los mismos que los de los recursos manuales
	/// pongamos como ejemplo R.string.my_string_name
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.Build.Tasks", "12.1.0.11")]
	public partial class Resource
	{
		static Resource ()
		{
			Android.Runtime.ResourceIdManager.UpdateIdValues ();
		}
	}
}
