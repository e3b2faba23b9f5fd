/*
 * Shows a news object's item list in the frame's itms element and exposes a two-way bindable
 * read-only flag. SetNews replaces whatever was shown before with the new items, or with nothing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MimeRel.UI.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucNewsOld : Frame
    {
        #region Properties
        /// <summary>
        /// Defaults to false and binds two-way, so a value set on the control also flows back to
        /// the bound source.
        /// </summary>
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create(propertyName: "IsReadOnly",
                                                                                              returnType: typeof(bool),
                                                                                              declaringType: typeof(ucNewsOld),
                                                                                              defaultValue: false,
                                                                                              defaultBindingMode: BindingMode.TwoWay);
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set
            {
                // An unchanged value skips both SetValue and the extra change notice.
                if (IsReadOnly != value)
                {
                    SetValue(IsReadOnlyProperty, value);
                    OnPropertyChanged(nameof(IsReadOnly));
                }
            }
        }
        #endregion

        public ucNewsOld()
        {
            InitializeComponent();    
        }

        public void SetNews(Data.Model.NewsBus newsOld)
        {
            // Cleared first, so a null news object, null Items or an empty list leave nothing
            // shown instead of the previous items.
            itms.ItemsSource = null;
            if (newsOld != null)
            {
                if (newsOld.Items != null)
                {
                    if (newsOld.Items.Count > 0)
                    {
                        itms.ItemsSource = newsOld.Items;
                    }
                }
            }
        }
    }
}
