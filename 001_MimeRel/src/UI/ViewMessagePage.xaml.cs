using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MimeRel.Data.Model;

namespace MimeRel.UI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewMessagePage : PopupPage
    {
        public ViewMessagePage(VBNotifMessage message)
        {
            InitializeComponent();

            // The message is the binding context, so the XAML bindings to Title, Message and
            // ImageLocalName read straight from it.
            this.BindingContext = message;
            this.CloseWhenBackgroundIsClicked = true;
        }

        public void OnClose(object sender, EventArgs eventArgs)
        {
            // Pops the topmost popup.
            PopupNavigation.Instance.PopAsync();
        }
    }
}
