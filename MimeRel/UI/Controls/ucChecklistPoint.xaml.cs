/*
 * A grid control that shows one checklist point's result and lets the user mark it as fixed.
 * Whenever the binding context changes to a CheckListPoint, SetValueResult maps its Resultado and
 * Solucionado values onto the chkNA checkbox, the F2 background and the imgBtn image. Tapping the
 * image awaits FuncFix and, if it returns true, switches to the fixed look through SetFixed.
 * IsReadOnly and CanFix are read only during that mapping, so they must be set before the binding
 * context arrives to take effect.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MimeRel.Data.Model;

namespace MimeRel.UI.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucChecklistPoint : Grid
    {
        /// <summary>
        /// Copied into chkNA.IsReadOnly on each SetValueResult call; changing it afterwards does
        /// not update the checkbox.
        /// </summary>
        public readonly static BindableProperty IsReadOnlyProperty = BindableProperty.Create("IsReadOnly", typeof(bool), typeof(ucChecklistPoint), false);
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set
            {
                if (IsReadOnly == value)
                    return;

                SetValue(IsReadOnlyProperty, value);
                OnPropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// Read only in SetValueResult, where it decides whether a failed result offers the fix
        /// image.
        /// </summary>
        public readonly static BindableProperty CanFixProperty = BindableProperty.Create("CanFix", typeof(bool), typeof(ucChecklistPoint), false);
        public bool CanFix
        {
            get { return (bool)GetValue(CanFixProperty); }
            set
            {
                if (CanFix == value)
                    return;

                SetValue(CanFixProperty, value);
                OnPropertyChanged("CanFix");
            }
        }

        public View Row => F1;


        /// <summary>
        /// Invoked by the tap handler with the bound point; a true result switches the row to the
        /// fixed look.
        /// </summary>
        public readonly static BindableProperty FuncFixProperty = BindableProperty.Create("FuncFix", typeof(Func<CheckListPoint, Task<bool>>), typeof(ucChecklistPoint), null);
        public Func<CheckListPoint, Task<bool>> FuncFix
        {
            get { return (Func<CheckListPoint, Task<bool>>)GetValue(FuncFixProperty); }
            set
            {
                if (object.Equals(FuncFix, value))
                    return;

                SetValue(FuncFixProperty, value);
                OnPropertyChanged("FuncFix");
            }
        }

        /// <summary>
        /// Static, so the image is loaded once and shared by every instance.
        /// </summary>
        static ImageSource FIX = MimeRel.Resources.ImageUtils.GetImage("fix.png");

        public ucChecklistPoint()
        {
            InitializeComponent();

            imgBtn.Source = FIX;

            // A context that is not a CheckListPoint is ignored, which leaves the previous visuals
            // in place.
            BindingContextChanged += (s,e)=> {
                  SetChecklistPoint();
            };
        }

        void SetChecklistPoint()
        {
            if (BindingContext != null)
            {
                var item = BindingContext as CheckListPoint;
                if (item != null)
                {
                    SetValueResult(item);
                }
            }
        }

        public void SetValueResult(CheckListPoint value)
        {
            chkNA.IsReadOnly = IsReadOnly;

            // A missing result leaves the checkbox indeterminate.
            if (value == null || !value.Resultado.HasValue) {
                chkNA.Value = null;
                return;
            }
                

            // For example, Resultado 0 gives Value true, and any other non-null result gives
            // false.
            if (value.Resultado.Equals(0))
            {
                chkNA.Value = true;
                return;
            }

            chkNA.Value = false;
            if (CanFix)
            {
                // An unresolved failed point (Solucionado null or 0) turns yellow and shows the
                // fix image beside a one-column checkbox.
                if (!value.Solucionado.HasValue || value.Solucionado.Value.Equals(0))
                {
                    F2.BackgroundColor = Color.Yellow;
                    chkNA.IsVisible = true;
                    imgBtn.IsVisible = true;
                    Grid.SetColumnSpan(chkNA,1);
                }
            }
            else
            {
                imgBtn.IsVisible = false;
                chkNA.IsVisible = true;
            }

            // Solucionado 1 overrides the layout above with the fixed look, even when CanFix is
            // false.
            if (value.Solucionado.HasValue)
            {
                if (value.Solucionado.Value.Equals(1))
                {
                    SetFixed();
                }
            }
        }

        void SetFixed()
        {
            // The image spans both columns and is disabled, so the tap handler ignores any later
            // taps.
            F2.BackgroundColor = Color.Green;
            chkNA.IsVisible = false;

            Grid.SetColumn(imgBtn, 0);
            Grid.SetColumnSpan(imgBtn, 2);
            imgBtn.IsVisible = true;
            imgBtn.IsEnabled = false;
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The IsEnabled check stops a point that is already fixed from being fixed again.
            if (imgBtn.IsEnabled && FuncFix != null)
            {
                var result = await FuncFix.Invoke(BindingContext as CheckListPoint);
                if (result)
                {
                    SetFixed();
                }
            }
        }
    }
}
