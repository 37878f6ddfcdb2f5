using PelnoVo.Data;
using PelnoVo.Views;
using Xamarin.Forms;

namespace PelnoVo
{
    /// <summary>
    /// The start: the host hands in the database path, the repos open on it and Sign On shows.
    /// </summary>
    public class App : Application
    {
        public static LocalStorageRepo LocalStorageRepo { get; private set; }
        public static StartManifestRepo StartManifestRepo { get; private set; }
        public static EndManifestRepo EndManifestRepo { get; private set; }
        public static ManifestStopRepo ManifestStopRepo { get; private set; }
        public static ManifestOrderRepo ManifestOrderRepo { get; private set; }
        public static PhotoRepo PhotoRepo { get; private set; }
        public static StopConfirmedRepo StopConfirmedRepo { get; private set; }

        public App(string dbPath)
        {
            // LocalStorageRepo comes first: every other repo reads it in a field initializer.
            LocalStorageRepo = new LocalStorageRepo(dbPath);
            StartManifestRepo = new StartManifestRepo(dbPath);
            EndManifestRepo = new EndManifestRepo(dbPath);
            ManifestStopRepo = new ManifestStopRepo(dbPath);
            ManifestOrderRepo = new ManifestOrderRepo(dbPath);
            PhotoRepo = new PhotoRepo(dbPath);
            StopConfirmedRepo = new StopConfirmedRepo(dbPath);

            MainPage = new NavigationPage(new Login());
        }
    }
}
