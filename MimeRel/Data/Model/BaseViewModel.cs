using System.ComponentModel;

namespace MimeRel.Data.Model
{
    /// <summary>
    /// Base of the models bound while shown. It is a plain class, not a BindableObject, so SQLite
    /// tables can derive from it without gaining columns.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
