/*
 * Tints the row's three cells light green whenever its binding context becomes a NewsBusRow whose
 * Usuario equals the logged-in user's Legajo.
 */
using MimeRel.Data.Model;

using Xamarin.Forms;

namespace MimeRel.UI.Controls
{
	public partial class ucNewsOldRow : Grid
	{
		public ucNewsOldRow()
		{
			InitializeComponent ();

			this.BindingContextChanged += (s, e) => 
			{
				// An empty or null Usuario skips the comparison and leaves the colors unchanged.
				if(this.BindingContext is NewsBusRow row && 
					!string.IsNullOrEmpty(row.Usuario) && 
					row.Usuario.Equals(App.TimeUserLogged.Item.Legajo))
				{
					F1.BackgroundColor = Color.LightGreen;
					F2.BackgroundColor = Color.LightGreen;
					F3.BackgroundColor = Color.LightGreen;
				}
			};
		}
	}
}
