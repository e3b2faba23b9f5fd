namespace MimeRel.Utils
{
    /// <summary>
    /// Implemented by each platform head (DependencyService).
    /// </summary>
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
