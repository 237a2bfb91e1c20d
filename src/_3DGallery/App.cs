/*
 * Starts the application: Main creates the App and loads its markup once, with MainPage.xaml set
 * as the first page.
 */
using System;
using System.Windows;

namespace _3DGallery
{
    public class App : Application
    {
        /// <summary>
        /// Set on the first InitializeComponent call so later calls do nothing.
        /// </summary>
        private bool _contentLoaded;

        public App()
        {
            
        }

        

        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            this.StartupUri = new System.Uri("MainPage.xaml", System.UriKind.Relative);
            System.Uri resourceLocater = new System.Uri("/3DGallery;component/app.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// Application entry point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.STAThread]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
        }
    }
}
