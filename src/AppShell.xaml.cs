/*
 * Sets up the app's Shell, binding it to itself so XAML can reach HelpCommand, and closes an open
 * flyout whenever navigation starts.
 */
using RennoTo.Views;
using System;
using Xamarin.Forms;
using System.Windows.Input;
using Xamarin.Essentials;
using RennoTo.Helpers;

namespace RennoTo
{
    public partial class AppShell : Shell
    {
        /// <summary>
        /// Holds the most recently constructed shell and stays null until the constructor runs.
        /// </summary>
        public static AppShell appShell;
        /// <summary>
        /// Each read of this property builds a new Command.
        /// </summary>
        public ICommand HelpCommand => new Command<string>(async (url) =>  await AppHelper.OpenPage(url));

        public AppShell()
        {
            InitializeComponent();

            this.BindingContext = this;
            appShell = this;
            this.Navigating += Shell_Navigating;
            appShell.addMenu.Title = "Adicionar";
        }

        private void Shell_Navigating(object sender, ShellNavigatingEventArgs e)
        {
            if (Shell.Current.FlyoutIsPresented)
            {   
               Shell.Current.FlyoutIsPresented = false;
            }

        }


    }
}
