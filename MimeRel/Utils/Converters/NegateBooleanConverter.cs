namespace MimeRel.Utils
{
    /// <summary>
    /// The name PendingQRListPage's XAML uses for InverseBoolConverter.
    /// </summary>
    public class NegateBooleanConverter : InverseBoolConverter
    {
    }
}
