// Stand-in for XamEffects' Commands (the XamEffects package is not served here): the Tap attached
// command runs when the view is tapped, through a TapGestureRecognizer the property keeps on the view.
using System.Windows.Input;
using Xamarin.Forms;

namespace XamEffects
{
    public static class Commands
    {
        public static readonly BindableProperty TapProperty =
            BindableProperty.CreateAttached("Tap", typeof(ICommand), typeof(Commands), null,
                propertyChanged: TapChanged);

        // The recognizer this class added to a view, so a later SetTap replaces its command.
        static readonly BindableProperty TapRecognizerProperty =
            BindableProperty.CreateAttached("TapRecognizer", typeof(TapGestureRecognizer), typeof(Commands), null);

        public static void SetTap(BindableObject view, ICommand value)
        {
            view.SetValue(TapProperty, value);
        }

        public static ICommand GetTap(BindableObject view)
        {
            return (ICommand)view.GetValue(TapProperty);
        }

        static void TapChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = bindable as View;
            if (view == null)
                return;

            var recognizer = (TapGestureRecognizer)view.GetValue(TapRecognizerProperty);
            var command = newValue as ICommand;
            if (command == null)
            {
                if (recognizer != null)
                {
                    view.GestureRecognizers.Remove(recognizer);
                    view.ClearValue(TapRecognizerProperty);
                }
                return;
            }

            if (recognizer == null)
            {
                recognizer = new TapGestureRecognizer();
                view.GestureRecognizers.Add(recognizer);
                view.SetValue(TapRecognizerProperty, recognizer);
            }
            recognizer.Command = command;
        }
    }
}
