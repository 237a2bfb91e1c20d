/*
 * Shows a picture gallery page. At load it reads a file list from the site of origin, fills a
 * thumbnail list, and shows the selected picture on a textured 3D plane whose size follows the
 * viewport. A background thread runs ImageLoader.run, and the page hands itself and its list box
 * to ImageLoader and Thumbnail through static fields. Query parameters from the deployment
 * activation URI choose the folder and whether requests go online. Message and upload panels slide
 * in through storyboards that pause the ellipse animation. Uploads run on their own thread and can
 * report back through setProgressUpload, which marshals onto the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Deployment.Application;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Xml;
using Microsoft.Win32;

namespace _3DGallery
{
    /// <summary>
    /// Code-behind for the gallery page; IComponentConnector and IStyleConnector receive the named
    /// elements and event hookups as the markup loads.
    /// </summary>
    public class MainPage : Page, IComponentConnector, IStyleConnector
    {
        #region class variables
        /// <summary>
        /// Every Thumbnail is built with this loader, and the background thread started in
        /// Page_Loaded runs its run method.
        /// </summary>
        private ImageLoader imgLoader;
        public string authority;
        public string path;
        /// <summary>
        /// Counts text entries in the folder listing that lack a recognised image extension; a
        /// nonzero count while online shows the link to the classic view.
        /// </summary>
        private int ignoredFiles;
        /// <summary>
        /// Query parameters of the activation URI, mapped key to value; only "path" is read here.
        /// </summary>
        private Dictionary<String, String> getParams;
        /// <summary>
        /// Set by completeTransition and cleared by changeSelection; while false, the next
        /// selection first copies mat2's picture into mat1.
        /// </summary>
        private bool transitionComplete;
        private System.Windows.Controls.WebBrowser wb;
        /// <summary>
        /// URI the download browser goes to once its first blank page has loaded; null once used.
        /// </summary>
        private Uri navTo;
        /// <summary>
        /// Run by btnMsgbox2 of the two-button message box, then cleared.
        /// </summary>
        private noparam msgboxButtonYesCallback;
        /// <summary>
        /// Set when files are chosen for upload, and cleared here only if opening them fails. While
        /// set, the upload button reopens the panel instead of starting again, and hiding the panel
        /// keeps the file list.
        /// </summary>
        public bool uploading = false;
        private UploadManager mgr;

        internal Grid masterGrid;
        internal Grid mainGrid;
        internal Ellipse myEllipse;
        internal Ellipse myEllipse2;
        internal ListBox lbThumbs;
        internal Ellipse shadowEllipse;
        internal Grid wbgrid;
        internal TextBlock fileName;
        internal Button btnDelete;
        internal Button btnRename;
        internal Button btnNext;
        internal Button btnPrevious;
        internal Button btnDownload;
        internal Button btnUpload;
        internal TextBlock tbLink;
        internal Hyperlink linkClassic;
        internal System.Windows.Controls.Viewport3D vp;
        internal Storyboard sb;
        internal MeshGeometry3D plane3d;
        internal AxisAngleRotation3D rAngle;
        internal Border uploadPnl;
        internal System.Windows.Controls.Viewbox vbUploadPnl;
        internal ProgressBar progressBar;
        internal Border pnl;
        internal System.Windows.Controls.Viewbox vbPnl;
        private bool _contentLoaded;

        /// <summary>
        /// Returns its argument unchanged; the two-button message box takes its captions through
        /// it.
        /// </summary>
        public string getText(string t)
        {
            return t;
        }

        public delegate void noparam();


        #endregion

        #region Application Events

        /// <summary>
        /// Cleared when the activation URI can't be read or parsed. Then thumbnail URIs get no
        /// width parameter, downloads keep the URI as is, and the classic link stays hidden.
        /// </summary>
        private bool online = true;
        public MainPage()
        {
            InitializeComponent();
            // Create the image loader thread.
            this.imgLoader = new ImageLoader();
            // Static, so the loader reaches whichever page was constructed last.
            ImageLoader.mainPage = this;

            // A loader thread from an earlier page has the Background state bit set, so mustStop
            // is raised on the ThreadControl ImageLoader holds now. Page_Loaded puts a fresh
            // ThreadControl in place before starting its own thread.
            if ((ImageLoader.thread != null)
                && ((ImageLoader.thread.ThreadState &
                    ThreadState.Background) != 0)) ImageLoader.threadInfo.mustStop = true;

            getParams = new Dictionary<string, string>();
            try
            {
                // CurrentDeployment throws when the application was not deployed through
                // ClickOnce, and a null ActivationUri fails at ToString. Either way the catch
                // marks the page offline.
                Uri appUri = ApplicationDeployment.CurrentDeployment.ActivationUri;
                string url = appUri.ToString();
                this.authority = appUri.Authority;
                // Everything after the first '?' is the query: for
                // "...app.application?path=photos/summer&x=1", getParams gets path=photos/summer
                // and x=1.
                int n = url.IndexOf('?');
                if (n != -1)
                {
                    string p = url.Substring(n + 1);

                    string[] keyvalues = p.Split('&');

                    string[] KeyValue;

                    foreach (string item in keyvalues)
                    {
                        KeyValue = item.Split('=');

                        // Only the text between the first and second '=' is kept as the value. An
                        // item with no '=' or a repeated key throws; the catch then sets online to
                        // false and leaves the remaining parameters unread.
                        getParams.Add(KeyValue[0], KeyValue[1]);
                    }
                }
            }
            catch (Exception)
            {
                online = false;
            }

        }

        #endregion

        #region UI Events

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //load picture list from path

                path = "C/Windows/Web/Wallpaper/Architecture";
                // A "path" parameter replaces the default folder; trailing slashes are removed so
                // the URIs below don't get a double slash.
                if (getParams.ContainsKey("path")) path = getParams["path"].TrimEnd('/');

                ObjectDataProvider odp = this.Resources["thumbnails"] as ObjectDataProvider;
                ThumbnailCollection thumbnails = odp.Data as ThumbnailCollection;

                // The folder listing is an XML document whose text nodes are file names; element
                // names and attributes are skipped.
                string uri = "pack://siteoforigin:,,,/xml/" + path;
                System.Windows.Resources.StreamResourceInfo sri = System.Windows.Application.GetRemoteStream
                                                                (new Uri(uri));

                XmlTextReader reader = new XmlTextReader(sri.Stream);
                // With no resolver, no external DTD or entity is fetched while reading.
                reader.XmlResolver = null;

                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Text)
                    {
                        // The name is lowercased before the extension test, and the lowercased
                        // name is also what goes into the URI and the caption.
                        string fileName = reader.Value.ToLower();
                        if ((fileName.EndsWith(".jpg") || fileName.EndsWith(".jpeg")
                           || fileName.EndsWith(".png") || fileName.EndsWith(".bmp")
                           || fileName.EndsWith(".gif")))
                        {
                            string targetUri = "pack://siteoforigin:,,,/fs/" + this.path + "/" + fileName
                                + (this.online ? "%3Fw=600" : "");
                            Thumbnail th = new Thumbnail(new Uri(targetUri, UriKind.Absolute), imgLoader);
                            th.Text = fileName;
                            thumbnails.Add(th);
                        }
                        else
                        {
                            ignoredFiles += 1;
                        }
                    }
                }
                // Closing the reader also closes the remote stream under it.
                reader.Close();

                if ((ignoredFiles > 0) & (online == true))
                    linkClassic.NavigateUri =
                        new Uri("http://" + this.authority + "/fs/"
                                + path.Replace('\\', '/').Trim('/') + "/?view=classic");
                else tbLink.Visibility = Visibility.Collapsed;

                // A fresh ThreadControl is put in place before the new thread starts, so that
                // thread begins with its own flags rather than the one the constructor may have
                // raised.
                ImageLoader.threadInfo = new ThreadControl();
                ImageLoader.thread = new Thread(imgLoader.run);
                // A background thread doesn't keep the process alive on exit.
                ImageLoader.thread.IsBackground = true;
                ImageLoader.thread.Start();

                // Static, so every Thumbnail reaches this page's list box.
                Thumbnail.lb = this.lbThumbs;
            }
            catch (Exception ex)
            {
                // Any failure above, from the remote stream to a malformed listing, ends loading
                // here. Thumbnails added so far stay, and the loader thread may not have started.
                showMessage("Error", ex.ToString());
            }
            // Runs whether or not loading failed; openPanel and changeSelection pause this same
            // storyboard, and their completion handlers resume it.
            Storyboard s = (Storyboard)this.myEllipse.Resources["ani"];
            s.Begin(this.myEllipse, true);
        }

        private void lbThumbs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            changeSelection();
        }

        public Thumbnail getSelectedThumb()
        {
            return this.lbThumbs.SelectedItem as Thumbnail;
        }

        public void changeSelection()
        {
            // The ellipse animation pauses while sb runs, and sb_Completed resumes it.
            Storyboard s = (Storyboard)this.myEllipse.Resources["ani"];
            s.Pause(this.myEllipse);

            // mat2's current picture is copied into mat1 before mat2 is given the new one.
            if (!(this.transitionComplete)) this.completeTransition();

            Thumbnail selectedThumb = this.lbThumbs.SelectedItem as Thumbnail;
            // A ctrl-click on the selected thumbnail clears the selection; the plane stays as it is.
            if (selectedThumb == null) return;
            this.fileName.Text = selectedThumb.Text;
            // Finds the Image that is the first child of the Grid drawn by mat2's VisualBrush;
            // that Image receives the new selection's picture.
            Image im = ((this.Resources["mat2"] as DiffuseMaterial).Brush as VisualBrush).Visual
                       as Grid
                       == null
                           ? null
                           : (((this.Resources["mat2"] as DiffuseMaterial).Brush as VisualBrush).Visual
                              as Grid).Children[0] as Image;

            // With no bitmap yet, the picture is blanked and the thumbnail's switchTo flag is set
            // instead.
            if (selectedThumb.Bmp != null) im.Source = selectedThumb.Bmp;
            else
            {
                im.Source = null;
                selectedThumb.switchTo = true;
            }

            // Only completeTransition sets the flag again, so every later selection performs the
            // copy, even after sb has finished.
            this.transitionComplete = false;

            // Removed first, so the handler is added once however many selections are made.
            sb.Completed -= new EventHandler(sb_Completed);
            sb.Completed += new EventHandler(sb_Completed);
            sb.Begin();
        }

        void sb_Completed(object sender, EventArgs e)
        {
            // The ellipse animation resumes only once sb's clock is no longer active.
            if (sb.GetCurrentState() == ClockState.Active) return;
            Storyboard s = (Storyboard)this.myEllipse.Resources["ani"];
            s.Resume(this.myEllipse);
        }

        /// <summary>
        /// Copies mat2's picture into mat1's Image. Both materials must have a Grid visual whose
        /// first child is an Image.
        /// </summary>
        private void completeTransition()
        {
            this.transitionComplete = true;
            Image im2 = ((this.Resources["mat1"] as DiffuseMaterial).Brush as VisualBrush).Visual
                       as Grid
                       == null
                           ? null
                           : (((this.Resources["mat1"] as DiffuseMaterial).Brush as VisualBrush).Visual
                              as Grid).Children[0] as Image;
            Image im = ((this.Resources["mat2"] as DiffuseMaterial).Brush as VisualBrush).Visual
                       as Grid
                       == null
                           ? null
                           : (((this.Resources["mat2"] as DiffuseMaterial).Brush as VisualBrush).Visual
                              as Grid).Children[0] as Image;

            im2.Source = im.Source;
        }

        /// <summary>
        /// Scrolls the thumbnail strip sideways: a standard notch of 120 moves it 6 pixels, and
        /// wheel-up moves it left. e.Delta / 20 is integer division, so deltas under 20 don't move
        /// it.
        /// </summary>
        private void ScrollViewer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            StackPanel stackpanel = (StackPanel)e.Source;
            stackpanel.ScrollOwner.ScrollToHorizontalOffset
                (stackpanel.ScrollOwner.HorizontalOffset - e.Delta / 20);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// With nothing selected, the first item is chosen; otherwise the selection steps right and
        /// stops at the last item. With 5 items at index 4, 5 &gt; 5 fails and the selection stays.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if ((this.lbThumbs.SelectedIndex == -1) && (this.lbThumbs.Items.Count > 0))
            {
                this.lbThumbs.SelectedIndex = 0;
                return;
            }
            if (this.lbThumbs.Items.Count > this.lbThumbs.SelectedIndex + 1) this.lbThumbs.SelectedIndex += 1;
        }

        /// <summary>
        /// Also selects the first item when nothing is selected; otherwise the selection steps left
        /// and stays at index 0.
        /// </summary>
        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            if ((this.lbThumbs.SelectedIndex == -1) && (this.lbThumbs.Items.Count > 0))
            {
                this.lbThumbs.SelectedIndex = 0;
                return;
            }
            if (this.lbThumbs.SelectedIndex - 1 >= 0) this.lbThumbs.SelectedIndex -= 1;
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            if (lbThumbs.SelectedItem == null) showMessage("No file selected", "You must choose a picture to download");
            else
            {
                string uri = (this.lbThumbs.SelectedItem as Thumbnail).ThumbnailUri.AbsoluteUri;
                // Drops the 8 characters "%3Fw=600" that Page_Loaded appended when online, then asks
                // the server for the file itself.
                if (this.online) uri = uri.Substring(0, uri.Length - 8);
                // Example: .../fs/photos/a.jpg%3Fw=600 becomes .../fs/photos/a.jpg?mode=download.
                Uri u = new Uri(uri + "?mode=download");

                // An empty wbgrid means the browser doesn't exist yet. A new WebBrowser first
                // loads a blank page, and wb_LoadCompleted then navigates to navTo. Later clicks
                // navigate at once and clear navTo, so that load's completion does nothing more.
                if (this.wbgrid.Children.Count == 0)
                {
                    this.wb = new System.Windows.Controls.WebBrowser();
                    this.wb.NavigateToString("<html><body></body></html>");
                    this.navTo = u;
                    this.wb.LoadCompleted += new LoadCompletedEventHandler(wb_LoadCompleted);
                    this.wbgrid.Children.Add(this.wb);
                }
                else
                {
                    this.navTo = null;
                    this.wb.Navigate(u);
                }
            }
        }

        private void wb_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // navTo is cleared before navigating, so the load that follows doesn't navigate again.
            if (this.navTo != null)
            {
                Uri u = this.navTo;
                this.navTo = null;
                this.wb.Navigate(u);
            }
        }

        /// <summary>
        /// Shows the message panel with its slide-in storyboard and pauses the ellipse animation
        /// until openPanel_Completed resumes it. Removing the handler before adding it keeps a
        /// single subscription however often the panel opens.
        /// </summary>
        private void openPanel()
        {
            Storyboard s = (Storyboard)this.myEllipse.Resources["ani"];
            s.Pause(this.myEllipse);
            pnl.Visibility = Visibility.Visible;
            (this.pnl.Resources["sbPnl"] as Storyboard).Completed -= new EventHandler(openPanel_Completed);
            (this.pnl.Resources["sbPnl"] as Storyboard).Completed += new EventHandler(openPanel_Completed);
            (this.pnl.Resources["sbPnl"] as Storyboard).Begin();
        }

        private void openPanel_Completed(object sender, EventArgs e)
        {
            Storyboard s = (Storyboard)this.myEllipse.Resources["ani"];
            s.Resume(this.myEllipse);
        }

        /// <summary>
        /// Plays the slide-out storyboard; the panel is collapsed only when that completes, so it
        /// stays visible while animating.
        /// </summary>
        private void closePanel()
        {

            (this.pnl.Resources["sbPnlOut"] as Storyboard).Completed -= new EventHandler(closePanel_Completed);
            (this.pnl.Resources["sbPnlOut"] as Storyboard).Completed += new EventHandler(closePanel_Completed);
            (this.pnl.Resources["sbPnlOut"] as Storyboard).Begin();
        }

        /// <summary>
        /// Works like closePanel for the upload panel; its completion also empties the upload list
        /// unless an upload is running.
        /// </summary>
        private void closePanelUpload()
        {
            (this.uploadPnl.Resources["sbUploadPnlOut"] as Storyboard).Completed
                -= new EventHandler(closePanelUpload_Completed);
            (this.uploadPnl.Resources["sbUploadPnlOut"] as Storyboard).Completed
                += new EventHandler(closePanelUpload_Completed);
            (this.uploadPnl.Resources["sbUploadPnlOut"] as Storyboard).Begin();
        }

        private void closePanel_Completed(object sender, EventArgs e)
        {
            this.pnl.Visibility = Visibility.Collapsed;
        }

        private void closePanelUpload_Completed(object sender, EventArgs e)
        {
            this.uploadPnl.Visibility = Visibility.Collapsed;
            // The list is kept while uploading so the panel can be reopened with the progress
            // intact.
            if (!this.uploading)
            {
                ObjectDataProvider odp = this.Resources["thumbnailsUp"] as ObjectDataProvider;
                ThumbnailUpCollection thumbnailsUp = odp.Data as ThumbnailUpCollection;
                
                thumbnailsUp.Clear();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.closePanel();
        }

        private void btnMsgbox2_Click(object sender, RoutedEventArgs e)
        {
            // Cleared after running so the callback runs once.
            this.msgboxButtonYesCallback();
            this.msgboxButtonYesCallback = null;
        }

        /// <summary>
        /// Two-button box: btnMsgbox1 is captioned "no", and btnMsgbox2 is captioned "yes" and runs
        /// buttonYesCallback. Both overloads fill the same pnlMsgbox panel from pnl's resources, so
        /// a later call replaces an open message.
        /// </summary>
        public void showMessage(string title, string txt, noparam buttonYesCallback)
        {
            StackPanel pnlMsgbox = this.pnl.Resources["pnlMsgbox"] as StackPanel;

            this.vbPnl.Child = pnlMsgbox;

            System.Windows.Controls.TextBlock tbView = (pnlMsgbox.FindName("msgboxTitle")
                                                        as System.Windows.Controls.TextBlock);
            tbView.Text = title;
            tbView = (pnlMsgbox.FindName("msgboxTxt") as System.Windows.Controls.TextBlock);
            tbView.Text = txt;

            Button button = (pnlMsgbox.FindName("btnMsgbox1") as Button);
            button.Content = this.getText("no");
            button = (pnlMsgbox.FindName("btnMsgbox2") as Button);
            button.Content = this.getText("yes");
            button = (pnlMsgbox.FindName("btnMsgbox1") as Button);
            button.Visibility = Visibility.Visible;
            button = (pnlMsgbox.FindName("btnMsgbox2") as Button);
            button.Visibility = Visibility.Visible;

            Image img = (pnlMsgbox.FindName("imgError") as Image);
            img.Visibility = Visibility.Visible;

            this.openPanel();
            // Read and cleared by btnMsgbox2_Click.
            this.msgboxButtonYesCallback = buttonYesCallback;
        }

        /// <summary>
        /// One-button box: btnMsgbox1 says OK and btnMsgbox2 is collapsed, so no callback can run.
        /// The error image is shown for every message.
        /// </summary>
        public void showMessage(string title, string txt)
        {
            StackPanel pnlMsgbox = this.pnl.Resources["pnlMsgbox"] as StackPanel;
            this.vbPnl.Child = pnlMsgbox;

            System.Windows.Controls.TextBlock tbView = (pnlMsgbox.FindName("msgboxTitle")
                                                        as System.Windows.Controls.TextBlock);
            tbView.Text = title;
            tbView = (pnlMsgbox.FindName("msgboxTxt") as System.Windows.Controls.TextBlock);
            tbView.Text = txt;

            Button button = (pnlMsgbox.FindName("btnMsgbox1") as Button);
            button.Content = "OK";
            button.Visibility = Visibility.Visible;
            button = (pnlMsgbox.FindName("btnMsgbox2") as Button);
            button.Visibility = Visibility.Collapsed;
            
            Image img = (pnlMsgbox.FindName("imgError") as Image);
            img.Visibility = Visibility.Visible;

            this.openPanel();
        }

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            this.showMessage("Rename a file",
                             "This feature has not been implemented in this beta version.");
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            this.showMessage("Delete a file",
                             "This feature has not been implemented in this beta version.");
        }

        private delegate void setPU(string f, int p);
        /// <summary>
        /// Lets another thread report upload progress; the update runs on the UI thread through
        /// Dispatcher.Invoke, which waits until it finishes. A file name targets that file's row:
        /// percent 0 means preparing, -1 means uploaded (row percent reset to 0), and anything else
        /// means uploading. A null name targets the overall progress bar, where -1 means the whole
        /// upload ended.
        /// </summary>
        public void setProgressUpload(string filename, int percent)
        {
            setPU updateProgress = new setPU((f, pct) =>
            {
                ObjectDataProvider odp = this.Resources["thumbnailsUp"] as ObjectDataProvider;
                ThumbnailUpCollection thumbnailsUp = odp.Data as ThumbnailUpCollection;
                if (f != null)
                {
                    for (int i = 0; i < thumbnailsUp.Count; i++)
                    {
                        // Only the first row with this name is updated, and the list scrolls to
                        // show it.
                        if (thumbnailsUp[i].Text == filename)
                        {
                            if (pct != -1) thumbnailsUp[i].Percent = pct;
                            else thumbnailsUp[i].Percent = 0;

                            StackPanel pnlUploadStack = uploadPnl.Resources["pnlUploadStack"] as StackPanel;
                            ListBox lb = pnlUploadStack.FindName("lbThumbsUp") as ListBox;
                            if (pct == 0) thumbnailsUp[i].Status = "Preparing ...";
                            else if (pct == -1) thumbnailsUp[i].Status = "Uploaded";
                            else thumbnailsUp[i].Status = "Uploading ...";
                            lb.ScrollIntoView(thumbnailsUp[i]);

                            return;
                        }
                    }
                }
                else
                {
                    // End of the whole upload: with the panel open, the title changes and Cancel
                    // is disabled; with it hidden, the file list is emptied at once.
                    if (pct == -1)
                    {
                        progressBar.Value=0;
                        StackPanel pnlUploadStack = this.uploadPnl.Resources["pnlUploadStack"] as StackPanel;
                        if (uploadPnl.Visibility == Visibility.Visible)
                        {
                            System.Windows.Controls.TextBlock progressTitle = pnlUploadStack.FindName("title") as System.Windows.Controls.TextBlock;
                            progressTitle.Text = "Upload Complete";
                            Button btn = pnlUploadStack.FindName("btnCancel") as Button;
                            btn.IsEnabled = false;
                        }
                        else thumbnailsUp.Clear();
                    }
                    else progressBar.Value = pct;
                }

            });
            this.Dispatcher.Invoke(updateProgress, new object[] { filename, percent });
        }

        /// <summary>
        /// Lets the user pick files and builds a row per file with its size and, for .jpg/.png, a
        /// 120-pixel-high preview. It then starts UploadManager.doUpload on a new thread. The same
        /// opened streams feed both the previews and the UploadManager.
        /// </summary>
        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            ObjectDataProvider odp = this.Resources["thumbnailsUp"] as ObjectDataProvider;
            ThumbnailUpCollection thumbnailsUp = odp.Data as ThumbnailUpCollection;
            if (uploading) showUploadPanel();
            else
            {
                thumbnailsUp.Clear();

                OpenFileDialog openFileDialog1 = new OpenFileDialog();

                openFileDialog1.Multiselect = true;

                openFileDialog1.Filter =
                    "Pictures|*.jpg;*.png;*.gif;*.bmp|Music|*.mp3;*.wma;*.asf|All Files|*.*";
                // FilterIndex is 1-based, so 3 picks "All Files" as the starting filter.
                openFileDialog1.FilterIndex = 3;

                Stream[] fileStream = null;
                try
                {
                    if (openFileDialog1.ShowDialog() == true)
                    {
                        // Set first; the catch below clears it again if anything fails.
                        uploading = true;
                        fileStream = openFileDialog1.OpenFiles();

                        Thread thr;

                        // The loop below pairs SafeFileNames[i] with fileStream[i] by index.
                        mgr = new UploadManager(fileStream, openFileDialog1.SafeFileNames, this);

                        thr = new Thread(mgr.doUpload);

                        StackPanel pnlUploadStack = this.uploadPnl.Resources["pnlUploadStack"] as StackPanel;
                        vbUploadPnl.Child = pnlUploadStack;
                        System.Windows.Controls.TextBlock progressTitle = pnlUploadStack.FindName("title") as
                                                                          System.Windows.Controls.TextBlock;
                        progressTitle.Text = "Upload in progress ...";
                        Button btn = pnlUploadStack.FindName("btnHide") as Button;
                        btn.Content = "Hide";
                        btn = pnlUploadStack.FindName("btnCancel") as Button;
                        btn.Content = "Cancel";
                        btn.IsEnabled = true;

                        for (int i = 0; i < openFileDialog1.SafeFileNames.Length; i++)
                        {
                            ThumbnailUp th = new ThumbnailUp(null, openFileDialog1.SafeFileNames[i]);
                            if (openFileDialog1.SafeFileNames[i].ToLower().EndsWith(".jpg")
                               || openFileDialog1.SafeFileNames[i].ToLower().EndsWith(".png"))
                            {
                                System.Windows.Media.Imaging.BitmapImage myBitmapImage =
                                    new System.Windows.Media.Imaging.BitmapImage();
                                myBitmapImage.BeginInit();
                                // Decoding at 120 pixels high with OnLoad caching reads the data
                                // during EndInit; Freeze makes the bitmap usable from other
                                // threads.
                                myBitmapImage.DecodePixelHeight = 120;
                                myBitmapImage.CacheOption =
                                    System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                                myBitmapImage.StreamSource = fileStream[i];
                                myBitmapImage.EndInit();
                                myBitmapImage.Freeze();
                                th.Bmp = myBitmapImage;
                            }
                            // Example: 1500 bytes is 1.46 KB, rounded up to "2 KB"; an empty file
                            // shows "0 KB".
                            th.Size = Math.Ceiling(fileStream[i].Length / 1024.0F) + " KB";
                            thumbnailsUp.Add(th);
                        }
                        showUploadPanel();
                        // The thread starts only after the loop has read the previews from the
                        // shared streams, so the two never read the same stream at once.
                        thr.Start();
                    }
                }
                catch (Exception ex)
                {
                    // A file that can't be opened or a preview that can't be decoded: no upload
                    // started, so the streams are closed and the button may start another.
                    uploading = false;
                    if (fileStream != null) foreach (Stream s in fileStream) s.Close();
                    showMessage("Error", ex.ToString());
                }
            }
        }

        private void showUploadPanel()
        {
            Storyboard s = (Storyboard)this.myEllipse.Resources["ani"];
            s.Pause(this.myEllipse);
            uploadPnl.Visibility = Visibility.Visible;
            (this.uploadPnl.Resources["sbUploadPnl"] as Storyboard).Completed -= new EventHandler(openPanel_Completed);
            (this.uploadPnl.Resources["sbUploadPnl"] as Storyboard).Completed += new EventHandler(openPanel_Completed);
            (this.uploadPnl.Resources["sbUploadPnl"] as Storyboard).Begin();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Only raises the manager's cancel flag; the button stays disabled until a new upload
            // enables it.
            mgr.cancel = true;
            (sender as Button).IsEnabled = false;
        }

        private void btnHide_Click(object sender, RoutedEventArgs e)
        {
            this.closePanelUpload();
        }

        /// <summary>
        /// Sizes the picture plane to the viewport: w and h keep its aspect ratio, with w² + h² =
        /// 2.4². An 800×600 viewport gives w = 1.92 and h = 1.44, so both Grids become 192×144 and
        /// the plane spans 3.84 by 2.88. A zero-size viewport makes both NaN.
        /// </summary>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width, height, w, h;
            width = this.vp.ActualWidth;
            height = this.vp.ActualHeight;
            w = 2.4 * width / (Math.Sqrt(height * height + width * width));
            h = 2.4 * height / (Math.Sqrt(height * height + width * width));
            ((((this.Resources["mat2"] as DiffuseMaterial).Brush as VisualBrush).Visual as Grid)).Width = 100 * w;
            ((((this.Resources["mat2"] as DiffuseMaterial).Brush as VisualBrush).Visual as Grid)).Height = 100 * h;
            ((((this.Resources["mat1"] as DiffuseMaterial).Brush as VisualBrush).Visual as Grid)).Width = 100 * w;
            ((((this.Resources["mat1"] as DiffuseMaterial).Brush as VisualBrush).Visual as Grid)).Height = 100 * h;

            // Six corners form two triangles, (-w,-h),(w,-h),(w,h) and (w,h),(-w,h),(-w,-h),
            // covering a rectangle centred on the origin.
            Point3DCollection p = new Point3DCollection();

            p.Add(new Point3D(-1 * w, -1 * h, 0));
            p.Add(new Point3D(1 * w, -1 * h, 0));
            p.Add(new Point3D(1 * w, 1 * h, 0));
            p.Add(new Point3D(1 * w, 1 * h, 0));
            p.Add(new Point3D(-1 * w, 1 * h, 0));
            p.Add(new Point3D(-1 * w, -1 * h, 0));
            this.plane3d.Positions = p;
        }

        #endregion

        #region IComponentConnector Members

        /// <summary>
        /// Loads mainpage.xaml into this page once; while loading, the framework calls the Connect
        /// methods below.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded) return;
            _contentLoaded = true;
            System.Uri resourceLocater =
                new System.Uri("/3DGallery;component/mainpage.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// Maps each connection id from the markup to a field or an event hookup. Ids 7 and 24 come
        /// through IStyleConnector instead, and any other unlisted id sets _contentLoaded.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                // The page itself: loading fills the gallery, and resizing reshapes the plane.
                case 1:
                    ((MainPage)(target)).Loaded += new RoutedEventHandler(this.Page_Loaded);
                    ((MainPage)(target)).SizeChanged += new SizeChangedEventHandler(this.Page_SizeChanged);
                    break;
                case 2:
                    this.masterGrid = ((Grid)(target));
                    break;
                case 3:
                    this.mainGrid = ((Grid)(target));
                    break;
                case 4:
                    this.myEllipse = ((Ellipse)(target));
                    break;
                case 5:
                    this.myEllipse2 = ((Ellipse)(target));
                    break;
                case 6:
                    this.lbThumbs = ((ListBox)(target));
                    this.lbThumbs.SelectionChanged += new SelectionChangedEventHandler(this.lbThumbs_SelectionChanged);
                    break;
                case 8:
                    this.shadowEllipse = ((Ellipse)(target));
                    break;
                case 9:
                    this.wbgrid = ((Grid)(target));
                    break;
                case 10:
                    this.fileName = ((TextBlock)(target));
                    break;
                case 11:
                    this.btnDelete = ((Button)(target));
                    this.btnDelete.Click += new RoutedEventHandler(this.btnDelete_Click);
                    break;
                case 12:
                    this.btnRename = ((Button)(target));
                    this.btnRename.Click += new RoutedEventHandler(this.btnRename_Click);
                    break;
                case 13:
                    this.btnNext = ((Button)(target));
                    this.btnNext.Click += new RoutedEventHandler(this.btnNext_Click);
                    break;
                case 14:
                    this.btnPrevious = ((Button)(target));
                    this.btnPrevious.Click += new RoutedEventHandler(this.btnPrevious_Click);
                    break;
                case 15:
                    this.btnDownload = ((Button)(target));
                    this.btnDownload.Click += new RoutedEventHandler(this.btnDownload_Click);
                    break;
                case 16:
                    this.btnUpload = ((Button)(target));
                    this.btnUpload.Click += new RoutedEventHandler(this.btnUpload_Click);
                    break;
                case 17:
                    this.tbLink = ((TextBlock)(target));
                    break;
                case 18:
                    this.linkClassic = ((Hyperlink)(target));
                    break;
                case 19:
                    this.vp = ((System.Windows.Controls.Viewport3D)(target));
                    break;
                case 20:
                    this.sb = ((Storyboard)(target));
                    break;
                case 21:
                    this.plane3d = ((MeshGeometry3D)(target));
                    break;
                case 22:
                    this.rAngle = ((AxisAngleRotation3D)(target));
                    break;
                case 23:
                    this.uploadPnl = ((Border)(target));
                    break;
                case 25:
                    ((Button)(target)).Click += new RoutedEventHandler(this.btnHide_Click);
                    break;
                case 26:
                    ((Button)(target)).Click += new RoutedEventHandler(this.btnCancel_Click);
                    break;
                case 27:
                    this.vbUploadPnl = ((System.Windows.Controls.Viewbox)(target));
                    break;
                case 28:
                    this.progressBar = ((ProgressBar)(target));
                    break;
                case 29:
                    this.pnl = ((Border)(target));
                    break;
                case 30:
                    ((Button)(target)).Click += new RoutedEventHandler(this.btnMsgbox2_Click);
                    break;
                case 31:
                    ((Button)(target)).Click += new RoutedEventHandler(this.btnClose_Click);
                    break;
                case 32:
                    this.vbPnl = ((System.Windows.Controls.Viewbox)(target));
                    break;
                default:
                    this._contentLoaded = true;
                    break;
            }
        }

        #endregion

        #region IStyleConnector Members

        /// <summary>
        /// Both ids are StackPanels given the same wheel handler.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode, EditorBrowsable(EditorBrowsableState.Never)]
        void IStyleConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 7:
                    ((StackPanel)(target)).MouseWheel += new MouseWheelEventHandler(this.ScrollViewer_MouseWheel);
                    break;
                case 24:
                    ((StackPanel)(target)).MouseWheel += new MouseWheelEventHandler(this.ScrollViewer_MouseWheel);
                    break;
            }
        }

        #endregion
    }
}
