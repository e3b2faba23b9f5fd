/*
 * Makes a Xamarin.Forms grid row that shows an unchecked image and, on tap, passes its bound
 * NewRow to an async removal function supplied by the caller. The tap does nothing while the row
 * is read-only or the image is disabled.
 */
using System;
using System.Threading.Tasks;
using MimeRel.Data.Model;
using MimeRel.Resources;
using Xamarin.Forms;

namespace MimeRel.UI.Controls
{
	public partial class ucNewsNew : Grid
	{
		/// <summary>
		/// Loaded once and shared by every instance.
		/// </summary>
		private static ImageSource UNCHECK = ImageUtils.GetImage("uncheck.png");
		public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create("IsReadOnly", typeof(bool), typeof(ucNewsNew), false, BindingMode.TwoWay);
		public static readonly BindableProperty FuncRemoveProperty = BindableProperty.Create("FuncRemove", typeof(Func<NewRow, Task<bool>>), typeof(ucNewsNew), null, BindingMode.TwoWay);

		public bool IsReadOnly
		{
			get { return (bool)GetValue(IsReadOnlyProperty); }
			set
			{
				if (IsReadOnly == value) return; SetValue(IsReadOnlyProperty, value); OnPropertyChanged();
			}
		}

		public Func<NewRow, Task<bool>> FuncRemove
		{
			get { return (Func<NewRow, Task<bool>>)GetValue(FuncRemoveProperty); }
			set
			{
				if (Equals(FuncRemove, value)) return; SetValue(FuncRemoveProperty, value); OnPropertyChanged();
			}
		}

		public Color RowColor
		{
			get { return F1.BackgroundColor; }
			set
			{
				// Reads from F1 only but writes to both F1 and F2, so the two keep the same color.
				if (RowColor == value) return; F1.BackgroundColor = F2.BackgroundColor = value; OnPropertyChanged();
			}
		}

		public ucNewsNew()
		{
			InitializeComponent();
			imgBtn.Source = UNCHECK;
		}

		private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			if (!IsReadOnly && imgBtn.IsEnabled && FuncRemove != null)
			{
				// The bool result is ignored. A BindingContext that is not a NewRow is passed as
				// null.
				await FuncRemove(BindingContext as NewRow);
			}
		}
	}
}
