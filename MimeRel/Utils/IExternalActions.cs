namespace MimeRel.Utils
{
    /// <summary>
    /// Implemented by each platform head (DependencyService): hands a destination to the
    /// navigation app, or opens its installer when it is missing.
    /// </summary>
    public interface IExternalActions
    {
        /// <summary>
        /// False when the navigation app could not be opened.
        /// </summary>
        bool OpenNavigation(double latitude, double longitude);

        void OpenNavigationInstaller();
    }
}
