using Xunit;

// Xamarin.Forms keeps global static state (Application.Current, MessagingCenter, DependencyService), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
