/*
 * Reads command-line switches into Globals and checks that .NET 4.5.1 or later and IIS 7.0 or
 * higher are present, showing a message box and shutting down if either is missing. Otherwise it
 * picks the product from the product switch, falling back to "tm1connect". It registers two
 * MahApps accents, shows that product's splash image on a background thread, applies the matching
 * accent over the detected base theme and opens MainWindow. Any exception is logged through Lgr
 * and ends the application.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Media;
using RenneNia;
using MahApps.Metro;
using Microsoft.Web.Administration;
using Mono.Options;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace ServerConfiguration
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Each Add lists alternative spellings of one switch separated by "|", and the trailing
        /// ":" makes the value optional in Mono.Options. Each callback writes its value straight
        /// into a Globals field, so parsing must finish before anything reads them; for example
        /// "-p=es" sets ProductSwitch to "es".
        /// </summary>
        private OptionSet option_set = new OptionSet()
              .Add("p:|product:|Product:|PRODUCT:|P:", "Product: The configuration utility you want to run",
                  option => { Globals.ProductSwitch = option; })
              .Add("v:|viewmode:|mode:|m:|Mode:|MODE:|view:|View:|VIEW:", "Mode you want to run",
                  option => { Globals.ViewMode = option; })
              .Add("TM1Connect:", "Optional: If TM1ConnectServer Installed",
                  option => { Globals.TM1ConnectServerInstall = option; })
              .Add("DataAgent:", "Optional: If Data Agent Installed",
                  option => { Globals.DataAgentInstall = option; })
              .Add("StartupMode:", "Optional",
                  option => { Globals.StartupMode = option; })
              ;
        public static bool IsFirstRun;

        protected void  OnStartup(StartupEventArgs e)
        {
             MainWindow window = new MainWindow();
            window.Show();
            base.OnStartup(e);
            log4net.Config.XmlConfigurator.Configure();
        }

        /// <summary>
        /// The requirement checks run in sequence, so when .NET is too old only that message
        /// appears even if IIS is also missing.
        /// </summary>
        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            try
            {
                // Mono.Options returns any unrecognised arguments from Parse, and they are ignored
                // here.
                option_set.Parse(e.Args);
                // The IIS check below reads NoRequiredIISVersionInstalled, so version detection is
                // called first.
                Globals.GetIISVersions();
                    if (!Globals.HasDotNet451OrLater())
                    {
                        MessageBox.Show("System requirement .NET v4.5.1 or later not installed");
                        Current.Shutdown();
                    }
                    else if (Globals.NoRequiredIISVersionInstalled)
                    {
                        MessageBox.Show("System requirement IIS 7.0 or higher not found");
                        Current.Shutdown();
                    }
                    else
                    {
                        // A missing or empty product switch, as when no -p argument is given,
                        // selects the tm1connect branch.
                        if (string.IsNullOrEmpty(Globals.ProductSwitch))
                            Globals.ProductSwitch = "tm1connect";

                        // These accents must be registered under these names before GetAccent
                        // looks them up in the switch below.
                        ThemeManager.AddAccent("TM1Connect",
                            new Uri("pack://application:,,,/ServerConfiguration;component/Styles/TM1Connect.xaml"));
                        ThemeManager.AddAccent("ES", new Uri("pack://application:,,,/ServerConfiguration;component/Styles/ES.xaml"));

                        // Item1 of the detected style is the current base theme, which is kept
                        // while only the accent is changed.
                        var themeData = ThemeManager.DetectAppStyle(Current);

                        SplashScreen screen = null;

                        // String matching is case-sensitive, so a value like "ES" is not the "es"
                        // case and falls through to the tm1connect defaults.
                        switch (Globals.ProductSwitch)
                        {
                            case "es":
                                Globals.ProductName = "Enterprise Services Configuration";
                                Globals.ParentProduct = "Enterprise Services";
                                Globals.ProductIcon = "pack://application:,,,/ServerConfiguration;component/Resources/logo-es.ico";
                                Globals.ProductColorBrush = new SolidColorBrush(Color.FromArgb(255, 03, 92, 164));
                                // The splash image is created and shown on its own thread, which
                                // then sleeps for 2000 ms, while the theme and main window are set
                                // up on the UI thread.
                                var t = new System.Threading.Thread(() =>
                                {
                                    screen = new SplashScreen("Resources/SplashScreen2.png");
                                    screen.Show(true);
                                    System.Threading.Thread.Sleep(2000);
                                });
                                t.Start();
                                ThemeManager.ChangeAppStyle(Current,
                               ThemeManager.GetAccent("ES"),
                               themeData.Item1);

                                MainWindow mainWindow3 = new MainWindow();
                                mainWindow3.Show();
                                break;
                            case "tm1connect":
                            default:
                                Globals.ProductColorBrush = new SolidColorBrush(Color.FromArgb(255, 234, 114, 45));
                                Globals.ProductName = "TM1Connect Configuration";
                                Globals.ProductIcon = "pack://application:,,,/ServerConfiguration;component/Resources/favicon.ico";
                                var t2 = new System.Threading.Thread(() =>
                               {
                                   screen = new SplashScreen("Resources/SplashScreen1.png");
                                   screen.Show(true);
                                   System.Threading.Thread.Sleep(2000);
                               });
                                t2.Start();

                                // Only the exact string "true" installs the data agent service,
                                // and only in this branch; "True" or "1" does not.
                                if (Globals.DataAgentInstall == "true")
                                {
                                    DataAgent.InstallService();
                                }

                                ThemeManager.ChangeAppStyle(Current, ThemeManager.GetAccent("TM1Connect"), themeData.Item1);
                                MainWindow mainWindow = new MainWindow();
                                mainWindow.Show();
                                break;
                        }
                    } 
            }
            catch (Exception error)
            {
                // Logging the message with the exception and then shutting down keeps a startup
                // failure from leaving a half-configured application running.
                Lgr.LogError(error.Message, error);
                Current.Shutdown();
            }
        }
    }
}
