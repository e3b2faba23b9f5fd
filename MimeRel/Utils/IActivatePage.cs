namespace MimeRel.Utils
{
    /// <summary>
    /// A tab page told when its tab becomes the current one (true) and when it stops being it
    /// (false).
    /// </summary>
    public interface IActivatePage
    {
        void Active(bool active);
    }
}
