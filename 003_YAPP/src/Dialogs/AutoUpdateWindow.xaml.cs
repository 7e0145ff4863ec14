/*
 * Checks a remote XML feed for a newer version and shows this window only when one exists. The
 * constructor wires a background worker and starts a check at once. DoWork loads the XML from the
 * UpdateURL setting into the shared myXMLDocument field. RunWorkerCompleted then reads that
 * document on the UI thread, compares major, minor and build with the running assembly's file
 * version, and saves any new feed URL for the next check. The button opens a download page, and
 * closing only hides the window so it can be shown again.
 */
using System;
using System.Windows;
using log4net;
using System.Xml;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using YAPP;
using YAPP.Properties;

namespace YAPP.Dialogs
{
    /// <summary>
    /// Interaction logic for AutoUpdateWindow.xaml
    /// </summary>
    public partial class AutoUpdateWindow : Window
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Written only by DoWork and read afterwards by RunWorkerCompleted and Button_Click, so
        /// the completion handler must not run before a load has started.
        /// </summary>
        XmlDocument myXMLDocument;

        private BackgroundWorker backgroundWorker1 = new BackgroundWorker();

        public AutoUpdateWindow()
        {         
            InitializeComponent();

            backgroundWorker1.DoWork += new DoWorkEventHandler(backgroundWorker1_DoWork);
            backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);                        
            // The window stays hidden here; only the completion handler calls Show, and only when
            // a newer version is found.
            CheckForUpdates(false);
        }

        void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // test version ?
                XmlNode verMajor = myXMLDocument.SelectSingleNode("//root/current/major");
                XmlNode verMinor = myXMLDocument.SelectSingleNode("//root/current/minor");
                XmlNode verBuild = myXMLDocument.SelectSingleNode("//root/current/build");

                if (null != verMajor && null != verMinor && null != verBuild)
                {
                    System.Reflection.Assembly asm = Assembly.GetExecutingAssembly();
                    // Reads the version resource of the assembly file on disk; the comparison
                    // below uses its File*Part numbers, while the log line prints ProductVersion.
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(asm.Location);

                    logger.Debug("latest version is " + verMajor.InnerText + "." + verMinor.InnerText + "." + verBuild.InnerText);
                    logger.Debug("our app version is " + fvi.ProductVersion);

                    bool showUpdateWindow = false;

                    // Compares part by part, with major deciding first. For example, app 1.4.2
                    // against feed 1.5.0 has equal majors and 4 < 5, so an update is shown; app
                    // 1.5.3 against 1.5.2 shows nothing. Non-numeric text makes int.Parse throw to
                    // the outer catch, which also skips the URL step.
                    if (fvi.FileMajorPart < int.Parse(verMajor.InnerText))
                        showUpdateWindow = true;
                    else if (fvi.FileMajorPart == int.Parse(verMajor.InnerText))
                    {
                        if (fvi.FileMinorPart < int.Parse(verMinor.InnerText))
                            showUpdateWindow = true;
                        else if (fvi.FileMinorPart == int.Parse(verMinor.InnerText))
                        {
                            if (fvi.FileBuildPart < int.Parse(verBuild.InnerText))
                                showUpdateWindow = true;
                        }
                    }

                    logger.Debug("Is update needed ? : " + showUpdateWindow);
                    if (showUpdateWindow)
                    {
                        // add version message info here
                        XmlNode msg = myXMLDocument.SelectSingleNode("//root/message");
                        // Falls back to a fixed notice when the feed has no message node.
                        if (null != msg)
                            richTextBox1.AppendText(msg.InnerText);
                        else
                            richTextBox1.AppendText("There is a new version of YAPP available\r\nPlease visit the support site"); // in case message missing
                        Show();
                    }
                }

                // test url ?
                XmlNode url = myXMLDocument.SelectSingleNode("//root/url");

                if (null != url)
                {

                    logger.Debug("update url is " + url.InnerText);
                    // An empty url node keeps the previously saved URL.
                    if (!String.IsNullOrEmpty(url.InnerText))
                    {
                        // store new url in settings. Its used for the next update check
                        try
                        {
                            // DoWork reads this value on the next check, so the feed can redirect
                            // later checks.
                            YAPP.Properties.Settings.Default.UpdateURL = url.InnerText;
                            YAPP.Properties.Settings.Default.Save();
                        }
                        catch (Exception exc)
                        {
                            logger.Error("problem when checking new url", exc);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // If the load failed, myXMLDocument is still the empty document created in DoWork,
                // so every lookup returns null and the window stays hidden.
                logger.Error("problem when testing document", exc);
            }
        }

        public void CheckForUpdates(bool showAfter)
        {            
            // BackgroundWorker throws InvalidOperationException if it is called while a check is
            // still running.
            backgroundWorker1.RunWorkerAsync();
        }
        void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // The document is created before the load, so a failed load leaves it empty instead of
            // null.
            myXMLDocument = new XmlDocument();
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs in the feed are ignored rather than processed.
            settings.DtdProcessing = DtdProcessing.Ignore;
            using (XmlReader reader = XmlReader.Create(YAPP.Properties.Settings.Default.UpdateURL, settings))
                myXMLDocument.Load(reader);
        }         
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string defaultUrl = @"http://updates.example";
            string url = defaultUrl;
            try
            {
                XmlNode urlUpdate = myXMLDocument.SelectSingleNode("//root/urlUpdate");
                // A missing urlUpdate node gives a null node, so InnerText throws and the catch
                // keeps the default URL.
                url = urlUpdate.InnerText;
            }
            catch (Exception exc)
            {
                logger.Error("Problem getting update url", exc);
            }

            // only open web addresses
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                url = defaultUrl;

            // Process.Start hands the URL to the shell's default handler.
            Process.Start(url);
            Visibility = Visibility.Hidden;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps this instance alive, so a later check can Show it again.
            e.Cancel = true;
            Visibility = Visibility.Hidden;
        }


    }
}
