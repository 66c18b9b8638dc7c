/*
 * The application root, with no App.xaml. The constructor creates the data folders, registers the
 * shared margins, converter and version text, applies the saved or system theme, and defines the
 * Shell base style. It then creates the services that pages reach through the static fields, and
 * finally shows AppShell.
 */
using RennoTo.Helpers;
using RennoTo.Services;
using Xamarin.Forms;

namespace RennoTo.Views
{
    /// <summary>
    /// The application. There is no App.xaml: the shared resources are built here.
    /// </summary>
    public class App : Application
    {
        public static PluginList PL;
        public static CheckEncomendas CE;
        public static OneDriveService ServiceInstance;
        public static GDriveService GDServiceInstance;

        public App()
        {
            AppSettings.CreateFolders();

            Resources["GridSpace"] = new Thickness(10, 5);
            Resources["ListMargin"] = new Thickness(8, 4);
            Resources["DetailMargin"] = new Thickness(10, 8);
            Resources["ListDetailMargin"] = new Thickness(10, 2);
            Resources["DialogSpace"] = new Thickness(20);
            Resources["DialogSpaceAndroid"] = new Thickness(20, 40);
            Resources["TransportadoraMargin"] = new Thickness(15, 40);
            Resources["TimeConversor"] = new TimeConverter();
            Resources["AppVersion"] = "v" + HelperClass.GetFullVersion();
            var tema = AppSettings.get("Tema", 0);
            // Tema 2 forces dark, and Tema 0 follows the system's requested theme; any other
            // value, such as 1, gives light.
            AppTheme.SetTheme(tema == 2 || tema == 0 && RequestedTheme == OSAppTheme.Dark ? Theme.DARK : Theme.LIGHT);
            var baseStyle = new Style(typeof(Shell));
            // A dynamic resource, so the Shell bar follows Primary when SetTheme later swaps the
            // colour set.
            baseStyle.Setters.Add(new Setter { Property = Shell.BackgroundColorProperty, Value = new Xamarin.Forms.Internals.DynamicResource("Primary") });
            baseStyle.Setters.Add(new Setter { Property = Shell.ForegroundColorProperty, Value = Color.White });
            baseStyle.Setters.Add(new Setter { Property = Shell.TitleColorProperty, Value = Color.White });
            Resources["BaseStyle"] = baseStyle;

            // Resources and services come before MainPage, because the pages built under AppShell
            // read DetailMargin, TimeConversor and other keys during construction.
            PL = new PluginList(this);
            CE = new CheckEncomendas(PL);
            ServiceInstance = new OneDriveService();
            GDServiceInstance = new GDriveService();

            MainPage = new AppShell();
        }
    }
}
