/*
 * Displays a list of NewRow items in a Frame through its itms element. It exposes a two-way
 * bindable read-only flag and holds a removal callback supplied by the host. SetNews replaces the
 * shown list, and GetNewRows hands back the same list reference.
 */
using MimeRel.Data.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

namespace MimeRel.UI.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucNews : Frame
    {
        /// <summary>
        /// Defaults to false and binds two-way, so a change made inside the control flows back to
        /// the bound source.
        /// </summary>
        public static readonly BindableProperty IsReadOnlyProperty =
            BindableProperty.Create("IsReadOnly", typeof(bool),
                typeof(ucNews), false, BindingMode.TwoWay);
        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set
            {
                // An unchanged value returns early, so the explicit notification below fires only
                // on a real change.
                if (IsReadOnly == value)
                    return;

                SetValue(IsReadOnlyProperty, value);

                OnPropertyChanged("IsReadOnly");
            }
        }

        private Func<NewRow, Task<bool>> funcRemove;
        private List<NewRow> news;

        public Func<NewRow, Task<bool>> FuncRemove
        {
            get { return funcRemove; }
            set
            {
                // The same guard applies here: assigning an equal delegate raises no notification.
                if (Equals(FuncRemove, value)) return;
                funcRemove = value;
                OnPropertyChanged(nameof(FuncRemove));
            }
        }

        public ucNews()
        {
            InitializeComponent();
        }

        public void SetNews(List<NewRow> news)
        {
            // Clearing first means that passing the same list instance again still resets the
            // displayed items instead of being seen as no change.
            itms.ItemsSource = null;

            this.news = news;

            itms.ItemsSource = this.news;
        }

        public List<NewRow> GetNewRows()
        {
            // Returns null until SetNews is called. Otherwise it returns the caller's own list,
            // not a copy.
            return news;
        }
    }
}
