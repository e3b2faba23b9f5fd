/*
 * A Xamarin.Forms frame that shows checklist points in its itms list and lets callers load, update
 * and read them. SetPoints stores a filtered, sorted list; SetValuePoints writes results into that
 * stored list, and GetPoints returns it, edits included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MimeRel.Data.Model;

namespace MimeRel.UI.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ucChecklist : Frame
    {
        public static readonly BindableProperty IsReadOnlyProperty = BindableProperty.Create("IsReadOnly", typeof(bool), typeof(ucChecklist), false,
            BindingMode.TwoWay);

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set
            {
                // Skips raising PropertyChanged when the value is unchanged.
                if (IsReadOnly == value)
                    return;
                SetValue(IsReadOnlyProperty, value);
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        public static readonly BindableProperty CanFixProperty = BindableProperty.Create("CanFix", typeof(bool), typeof(ucChecklist), false,
            BindingMode.TwoWay);

        public bool CanFix
        {
            get => (bool)GetValue(CanFixProperty);
            set
            {
                if (CanFix == value)
                    return;
                SetValue(CanFixProperty, value);
                OnPropertyChanged(nameof(CanFix));
            }
        }

        private Func<CheckListPoint, Task<bool>> funcFix;
        public Func<CheckListPoint, Task<bool>> FuncFix
        {
            get => funcFix;
            set
            {
                if (object.Equals(FuncFix, value))
                    return;
                funcFix = value;
                OnPropertyChanged(nameof(FuncFix));
            }
        }

        private List<CheckListPoint> points;

        public ucChecklist()
        {
            InitializeComponent();
        }

        public void SetPoints(List<CheckListPoint> points)
        {
            // Clearing ItemsSource first makes the view rebind even when the same list instance is
            // reassigned.
            itms.ItemsSource = null;
            if (points != null && points.Count > 0)
            {
                // Points with a null Orden are dropped; Orden values 3, null, 1 yield a list
                // ordered 1, 3.
                this.points = points.Where(p => p.Orden != null).OrderBy(p => p.Orden).ToList();
            }
            else
            {
                // With no stored list, SetValuePoints changes nothing and GetPoints returns null.
                this.points = null;
            }
            itms.ItemsSource = this.points;
        }

        public void SetValuePoints(List<CheckListPoint> points)
        {
            itms.ItemsSource = null;
            if (points != null && points.Count > 0 && this.points != null)
            {
                // Each stored point whose IdPunto matches takes Resultado and Solucionado from the
                // input point. Unmatched input points are ignored. With duplicate input ids, the
                // last one wins.
                foreach (var p in points)
                {
                    foreach (var t in this.points)
                    {
                        if (t.IdPunto.Equals(p.IdPunto))
                        {
                            t.Resultado = p.Resultado;
                            t.Solucionado = p.Solucionado;
                        }
                    }
                }
            }
            itms.ItemsSource = this.points;
        }

        public List<CheckListPoint> GetPoints()
        {
            // Returns the stored list itself, not a copy.
            return points;
        }
    }
}
