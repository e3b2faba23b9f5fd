/*
 * Builds the validator page's view tree in code: a main stack holds a scrolling valid-ticket
 * panel, invalid, pending, read-only and in-progress panels, and a close button. Panels and value
 * labels are kept in fields so other code can switch visibility and fill in text. Only the
 * in-progress panel starts visible.
 */
using Xamarin.Forms;

using MimeRel.Localization;
using MimeRel.Resources;

namespace MimeRel.UI
{
    public partial class QrCodeValidatorPage : ContentPage
    {

        #region layout

        // The named elements InitializeComponent builds; the page has no XAML to declare them.
        StackLayout LayMain, LayTicketNumber, LayPassenger, LayQrData, LayPrevValidated;
        StackLayout LayTicketInvalid, LayTicketPending, LayTicketOperator, LayValidating;
        ScrollView LayScrollTicketInfo;
        Label LblButacaHeader, LblTicketNumberTitle, LblTicketNumber, LblName, LblDNI, LblButaca, LblDateTime;
        Label LblEmpresa, LblViaje, LblTramoOrigen, LblTramoDestino, LblValidadoPrev, LblTicketInvalidTitle, LblTicketInvalidMsg;
        Button BtnClose;

        private void InitializeComponent()
        {
            Title = Translate("TitleValidacionBoleto");

            Style formTitleStyle = new Style(typeof(Label));
            formTitleStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            formTitleStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 10, 0, 0) });
            Style formFieldStyle = new Style(typeof(Label));
            Resources.Add("FormTitleStyle", formTitleStyle);
            Resources.Add("FormFieldStyle", formFieldStyle);

            LayMain = new StackLayout { Spacing = 5 };

            // Ticket information
            LayScrollTicketInfo = new ScrollView
            {
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            StackLayout layTicketInfo = new StackLayout
            {
                Padding = new Thickness(20, 10, 20, 10),
                IsVisible = true
            };

            layTicketInfo.Children.Add(new Image
            {
                Source = ImageResource("icon_sucess.png"),
                WidthRequest = 50,
                HeightRequest = 50
            });
            layTicketInfo.Children.Add(new Label
            {
                Text = Translate("LblTicketValid"),
                FontAttributes = FontAttributes.Bold,
                TextColor = ResourceColor("GreenSuccess"),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            });

            LayTicketNumber = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical };
            LblButacaHeader = new Label
            {
                FontAttributes = FontAttributes.Bold,
                TextColor = ResourceColor("BlueNro"),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };
            LayTicketNumber.Children.Add(LblButacaHeader);
            LblTicketNumberTitle = new Label { Style = formTitleStyle, Text = Translate("LblNroBoleto") };
            LayTicketNumber.Children.Add(LblTicketNumberTitle);
            LblTicketNumber = new Label { Style = formFieldStyle, Text = "000" };
            LayTicketNumber.Children.Add(LblTicketNumber);
            layTicketInfo.Children.Add(LayTicketNumber);

            LayPassenger = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical };
            LayPassenger.Children.Add(new Label { Style = formTitleStyle, Text = Translate("LblNombre") });
            LblName = new Label { Style = formFieldStyle, Text = "---" };
            LayPassenger.Children.Add(LblName);
            LayPassenger.Children.Add(new Label { Style = formTitleStyle, Text = Translate("LblDNI") });
            LblDNI = new Label { Style = formFieldStyle, Text = "00.000.000" };
            LayPassenger.Children.Add(LblDNI);
            layTicketInfo.Children.Add(LayPassenger);

            LayQrData = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical };
            LayQrData.Children.Add(new Label { Style = formTitleStyle, Text = Translate("LblButaca") });
            LblButaca = new Label { Style = formFieldStyle, Text = "00" };
            LayQrData.Children.Add(LblButaca);
            LayQrData.Children.Add(new Label { Style = formTitleStyle, Text = Translate("LblFechaHora") });
            LblDateTime = new Label { Style = formFieldStyle, Text = "00-00-00 00:00" };
            LayQrData.Children.Add(LblDateTime);
            LayQrData.Children.Add(new Label { Style = formTitleStyle, Text = Translate("LblEmpresa") });
            LblEmpresa = new Label { Style = formFieldStyle, Text = "---" };
            LayQrData.Children.Add(LblEmpresa);
            LayQrData.Children.Add(new Label { Style = formTitleStyle, Text = Translate("LblViaje") });
            LblViaje = new Label { Style = formFieldStyle, Text = "---" };
            LayQrData.Children.Add(LblViaje);
            LayQrData.Children.Add(new Label { Style = formTitleStyle, Text = Translate("LblTramoOrigen") });
            LblTramoOrigen = new Label { Style = formFieldStyle, Text = "---" };
            LayQrData.Children.Add(LblTramoOrigen);
            LayQrData.Children.Add(new Label { Style = formTitleStyle, Text = Translate("LblTramoDestino") });
            LblTramoDestino = new Label { Style = formFieldStyle, Text = "---" };
            LayQrData.Children.Add(LblTramoDestino);
            layTicketInfo.Children.Add(LayQrData);

            LayPrevValidated = new StackLayout { Orientation = StackOrientation.Vertical };
            LayPrevValidated.Children.Add(new Label { Style = formTitleStyle, Text = Translate("LblValidatedPrev") });
            LblValidadoPrev = new Label { Style = formFieldStyle, Text = "00" };
            LayPrevValidated.Children.Add(LblValidadoPrev);
            layTicketInfo.Children.Add(LayPrevValidated);

            Button btnAddLuggage = new Button { Text = Translate("AddLuggage"), Margin = new Thickness(5) };
            btnAddLuggage.Clicked += AddLuggage;
            layTicketInfo.Children.Add(btnAddLuggage);

            LayScrollTicketInfo.Content = layTicketInfo;
            LayMain.Children.Add(LayScrollTicketInfo);

            // Invalid ticket
            LayTicketInvalid = new StackLayout
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            LayTicketInvalid.Children.Add(new BoxView { VerticalOptions = LayoutOptions.FillAndExpand });
            LayTicketInvalid.Children.Add(new Image
            {
                Source = ImageResource("icon_error.png"),
                WidthRequest = 50,
                HeightRequest = 50,
                Margin = new Thickness(0, 10, 0, 10)
            });
            LblTicketInvalidTitle = new Label
            {
                Text = Translate("LblTicketInvalid"),
                FontAttributes = FontAttributes.Bold,
                TextColor = ResourceColor("RedError"),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            LayTicketInvalid.Children.Add(LblTicketInvalidTitle);
            LblTicketInvalidMsg = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            LayTicketInvalid.Children.Add(LblTicketInvalidMsg);
            LayTicketInvalid.Children.Add(new BoxView { VerticalOptions = LayoutOptions.FillAndExpand });
            LayMain.Children.Add(LayTicketInvalid);

            // Pending ticket
            LayTicketPending = new StackLayout
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15)
            };
            LayTicketPending.Children.Add(new BoxView { VerticalOptions = LayoutOptions.FillAndExpand });
            LayTicketPending.Children.Add(new Image
            {
                Source = ImageResource("icon_warning.png"),
                WidthRequest = 50,
                HeightRequest = 50,
                Margin = new Thickness(0, 10, 0, 10)
            });
            LayTicketPending.Children.Add(new Label
            {
                Text = Translate("LblTicketPending"),
                FontAttributes = FontAttributes.Bold,
                TextColor = ResourceColor("OrangeWarning"),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0)
            });
            LayTicketPending.Children.Add(new Label
            {
                Text = Translate("LblTicketPendingMsg"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            });
            LayTicketPending.Children.Add(new BoxView { VerticalOptions = LayoutOptions.FillAndExpand });
            LayMain.Children.Add(LayTicketPending);

            // Read-only operator mode
            LayTicketOperator = new StackLayout
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15)
            };
            LayTicketOperator.Children.Add(new BoxView { VerticalOptions = LayoutOptions.FillAndExpand });
            LayTicketOperator.Children.Add(new Image
            {
                Source = ImageResource("icon_warning.png"),
                WidthRequest = 50,
                HeightRequest = 50,
                Margin = new Thickness(0, 10, 0, 10)
            });
            LayTicketOperator.Children.Add(new Label
            {
                Text = "Lectura de QR correcta en modo solo lectura. No se validará contra el servidor.",
                FontAttributes = FontAttributes.Bold,
                TextColor = ResourceColor("OrangeWarning"),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0)
            });
            LayTicketOperator.Children.Add(new BoxView { VerticalOptions = LayoutOptions.FillAndExpand });
            LayMain.Children.Add(LayTicketOperator);

            // Validation in progress
            LayValidating = new StackLayout
            {
                IsVisible = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            LayValidating.Children.Add(new BoxView { VerticalOptions = LayoutOptions.FillAndExpand });
            LayValidating.Children.Add(new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, IsRunning = true });
            LayValidating.Children.Add(new Label { Text = "Validando Boleto...", HorizontalOptions = LayoutOptions.Center });
            LayValidating.Children.Add(new BoxView { VerticalOptions = LayoutOptions.FillAndExpand });
            LayMain.Children.Add(LayValidating);

            // Bottom buttons
            StackLayout layButtons = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Spacing = 0
            };
            BtnClose = new Button { Text = Translate("Close"), Margin = new Thickness(5) };
            BtnClose.Clicked += OnClose;
            layButtons.Children.Add(BtnClose);
            LayMain.Children.Add(layButtons);

            Content = LayMain;
        }

        private static string Translate(string key)
        {
            // Calls the markup extension directly, with no XAML service provider.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static ImageSource ImageResource(string file)
        {
            return new ImageResourceExtension { Source = file }.ProvideValue(null);
        }

        private static Color ResourceColor(string key)
        {
            // The key must map to a Color in the application's resources, or the lookup or the
            // cast fails.
            return (Color)Application.Current.Resources[key];
        }

        #endregion
    }
}
