/*
 * Shows one stored image full screen in a zoomable view, with a toolbar button that closes the
 * page by popping the top modal page.
 */
using System;
using System.IO;
using Xamarin.Forms;
using MimeRel.Localization;
using MimeRel.Utils;

namespace MimeRel.UI
{
	public class FullScreenImagePage : ContentPage
	{
		/// <summary>
		/// For example, "a.png" resolves to LocalApplicationData/images/a.png, but Path.Combine
		/// returns fileName unchanged when it is an absolute path.
		/// </summary>
		public FullScreenImagePage(string fileName)
		{
            // Cargar desde la carpeta interna compartida "images"
            string filePath = System.IO.Path.Combine(
                System.IO.Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                    "images"
                ),
                fileName
            );

            // AspectFit keeps the whole image visible, letterboxed on black.
            var image = new Image
            {
                Source = ImageSource.FromFile(filePath),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Black,
                Aspect = Aspect.AspectFit
            };

            Content = new ZoomableContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = image
            };

            // Order 0 places this item first among primary items.
            ToolbarItems.Add(new ToolbarItem(AppResources.Close, "ic_action_close", () => 
            {
                Navigation.PopModalAsync();
            }, ToolbarItemOrder.Default, 0));
        }
		/// <summary>
		/// Does the same close step as the toolbar action.
		/// </summary>
		void CerrarClicked()
		{
			Navigation.PopModalAsync();
		}
	}
}
