/*
 * Shows one status table per platform found under the data tree's communication units, and opens a
 * detail window per platform when asked. The constructor logs the connection settings, hooks
 * global exception and data events, and starts a background thread that retries connecting until
 * it succeeds and registers this window as the message handler. Data events raised elsewhere are
 * posted to the UI dispatcher, where ViewDetails matches the panel's tables against the tree by
 * platform Guid. oDictOpenWindows maps each Guid to its open detail window so vanished platforms
 * can close it, and a Task started on load refreshes the layout every 30 seconds until bIsRunning
 * clears or the quit event is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using WPFGrowlNotification;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Main window showing the status of each detected platform.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public partial class GlobalView : Window, IDispatchable
    {
        #region Attributes
        /// <summary>
        /// Allow growl notification
        /// </summary>
        private readonly GrowlNotifiactions growlNotifications = new GrowlNotifiactions();

        /// <summary>
        /// Timeout for thread stopping
        /// </summary>
        private const int THREAD_STOP_TIMEOUT = 3000;

        /// <summary>
        /// Event to stop the thread
        /// </summary>
        private readonly ManualResetEvent m_oQuitEvent;

        /// <summary>
        /// Thread running the initial connection.
        /// </summary>
        private Thread m_oRunInitaleConnection;

        /// <summary>
        /// Dictionary cross window/platform informations for later close (when platform disconnect for example)
        /// </summary>
        private readonly Dictionary<string, MainWindow> oDictOpenWindows = new();

        /// <summary>
        /// The one shared connection view, or null while none is open; the button handler creates
        /// at most one and GlobalConnecticView_Closed sets this back to null.
        /// </summary>
        private GlobalConnecticView oGlobalConnecticView;

        /// <summary>
        /// Cancellation request for thread close
        /// </summary>
        private CancellationTokenSource m_oRunUpdateLayoutCancellationTokenSource;

        /// <summary>
        /// Cleared on window close or on a failed start; it ends the layout loop and makes
        /// applyChanges drop further status updates.
        /// </summary>
        bool bIsRunning = true;

        /// <summary>
        /// Tell the last time the Status Table was reset
        /// </summary>
        private DateTime oLastReset;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public GlobalView()
        {
            // Created before the try so it exists whichever later step throws, since Window_Loaded
            // and Window_Closing both use it.
            this.m_oRunUpdateLayoutCancellationTokenSource = new CancellationTokenSource();

            // Fetched outside the try so the SocketException handler can still read the service
            // name and address.
            CommunicationController oCommunicationController = CommunicationController.Instance;
            try
            {
                InitLogFile(oCommunicationController);


                // Starts unsignalled; RunUpdateLayout waits on it between layout passes and
                // StopWatch signals it.
                this.m_oQuitEvent = new ManualResetEvent(false);

                // Three global handlers: non-UI-thread exceptions end the application, dispatcher
                // exceptions are logged and saved, and ExceptionDispatcher reports are shown and
                // end the application only when critical.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
                ExceptionDispatcher.ExceptionRaised += ExceptionDispatcher_ExceptionRaised;

                // Must run before any access to the XAML-named controls that follow.
                this.InitializeComponent();

                this.m_GlobalConnecticButton.Focusable = false;
                this.m_ExportButton.Focusable = false;

                // These may be raised off the UI thread; each handler posts to the Dispatcher
                // before touching the panel.
                DataManager.GlobalStatusChangedEvent += DataManager_GlobalStatusChangedEvent;
                DataManager.NodeRemovedEvent += DataManager_NodeRemovedEvent;
                DataManager.StatusEmpty += DataManager_StatusEmpty;


                // A background thread, so retrying does not keep the process alive once the window
                // has closed.
                this.m_oRunInitaleConnection = new Thread(() => TryToConnect(oCommunicationController)) { IsBackground = true };
                this.m_oRunInitaleConnection.Start();

                Version oVersion = Assembly.GetExecutingAssembly().GetName().Version;
                this.m_oVersionLabel.Content = string.Format(CultureInfo.InvariantCulture, "Version: {0}.{1} ({2})", oVersion.Major.ToString(CultureInfo.InvariantCulture), oVersion.Minor.ToString(CultureInfo.InvariantCulture), oVersion.Revision.ToString(CultureInfo.InvariantCulture));
            }
            catch (SocketException)
            {
                // Only a SocketException thrown synchronously by the steps above lands here, and
                // the window stays open; the retry thread catches its own. The second value is
                // text built from the controller's IP address.
                string sExceptionMessage = string.Format("No communication with {0}.\nCheck if the service is running on {1}", oCommunicationController.ServiceName, TcpClient.GetComputerCommunication(oCommunicationController.IpAddress));
                MessageBox.Show(sExceptionMessage, "An error has occurred.", MessageBoxImage.Error);
            }
            catch (Exception oException)
            {
                // Any other failure is shown first, then InitError logs it, unhooks handlers,
                // disposes the data and communication layers and shuts the application down.
                MessageBox.Show(oException.Message, "An error has occurred.", MessageBoxImage.Error);
                InitError(oException);
            }
        }

        /// <summary>
        /// DispatchableMessage from TCP/IP Comm to MainWindow
        /// </summary>
        /// <param name="message">DispatchableMessage</param>
        public void HandleMessage(IMessage message)
        {
            // Called by the communication dispatcher once TryToConnect has registered this window;
            // UI work is posted to the Dispatcher rather than done here.
            if (message is GetErrorMessage)
            {
                // Loss and recovery of a connection update every table's Disconnect flag and may
                // raise one notification.
                ProcessNetworkError((GetErrorMessage)message);
            }
            else if ((message is EnumerateMessage) && ((EnumerateMessage)message).GetError() == 0)
            {
                // An error-free enumeration clears the tree and every window, on the UI thread that
                // owns them. Its time drives the 30-second "Refreshing" message in UpdateMessage.
                oLastReset = DateTime.Now;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DataManager.Instance.ClearRoot(); 
                    CloseAllWindows();
                }));
            }
            // Every message is recorded, including enumerations that carry an error and types not
            // matched above.
            Record.Add(message);
        }

        /// <summary>
        /// Repeats Init, handler registration and DataManager.Init with no pause until one pass
        /// finishes without a SocketException; any other exception leaves the thread and reaches
        /// CurrentDomain_UnhandledException.
        /// </summary>
        private void TryToConnect(CommunicationController oController)
        {
            bool bLoop = true;
            while (bLoop)
            {
                try
                {
                    oController.Init();
                    oController.GetDispatcher.RegisterHandler(this);
                    DataManager.Instance.Init();
                    // Sets the default animation frame rate of every Timeline to 20; reached only
                    // on the pass that succeeds, so it runs once.
                    Timeline.DesiredFrameRateProperty.OverrideMetadata(
                        typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 20 });
                    // Invoke blocks this thread until the UI thread has run the check, because the
                    // button belongs to the UI thread.
                    this.Dispatcher.Invoke(() =>
                    {
                        IsTelneNo();
                    });
                    bLoop = false;
                }
                catch (SocketException)
                {
                }
            }
        }

        private void IsTelneNo()
        {
            // Only an argument exactly equal to "TelneNo" (case-sensitive) shows the Play Record
            // button. Repeats just set it again.
            IEnumerable<string> oArgs = Environment.GetCommandLineArgs().Where(sArg => sArg == "TelneNo");


            foreach (string arg in oArgs)
            {
                this.m_btnRecordPlay.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The logged line has the form "Service Name: ...; IP: ...; Port: ...".
        /// </summary>
        private static void InitLogFile(CommunicationController oCommunicationController)
        {
            ErrorClass.GetInstance.Write(string.Format("Service Name: {0}; IP: {1}; Port: {2}",
                oCommunicationController.ServiceName, oCommunicationController.IpAddress, oCommunicationController.Port));
        }

        private void InitError(Exception ex)
        {

            // Cleared first so the layout loop and applyChanges stop before the layers below are
            // disposed.
            this.bIsRunning = false;
            ErrorClass.GetInstance.Write(ex);

            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;

            DataManager.GlobalStatusChangedEvent -= DataManager_GlobalStatusChangedEvent;
            DataManager.NodeRemovedEvent -= DataManager_NodeRemovedEvent;

            DataManager.StatusEmpty -= DataManager_StatusEmpty;

            // Disposed before Shutdown so the data and communication layers are released while the
            // application still runs.
            DataManager.Dispose();
            CommunicationController.Dispose();

            Application.Current.Shutdown();
        }

        private void DataManager_GlobalStatusChangedEvent(object sender, GlobalStatusChangedEventArgs e)
        {
            // Want feedback, don't care if busy
            applyChanges(e.RootNode);
        }

        /// <summary>
        /// Posted without waiting; a failure inside is logged and does not reach the caller that
        /// raised the event.
        /// </summary>
        private void DataManager_StatusEmpty(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    StatusEmpty();
                }
                catch (Exception E)
                {
                    ErrorClass.GetInstance.Write(E);
                }
            }), null);
        }

        /// <summary>
        /// Removes every status table, closes the detail window open for each, then shows the
        /// empty-list message.
        /// </summary>
        private void StatusEmpty()
        {
            // Copied into a dictionary first so removing from wrapPanel1.Children does not disturb
            // the enumeration; ToDictionary throws if two tables share a Guid, and that is caught
            // and logged by the caller.
            Dictionary<string, GlobalControlDetailTable> oDictGlobalControls = new (this.wrapPanel1.Children.OfType<GlobalControlDetailTable>().ToDictionary(oGlobalControl => oGlobalControl.Platform.Guid));

            foreach (KeyValuePair<string, GlobalControlDetailTable> oKeyValuePair in oDictGlobalControls)
            {
                this.wrapPanel1.Children.Remove(oKeyValuePair.Value);

                if (this.oDictOpenWindows.TryGetValue(oKeyValuePair.Value.Platform.Guid, out MainWindow oMainWindow))
                {
                    oMainWindow.Close();
                }
            }

            UpdateMessage();
        }

        private void DataManager_NodeRemovedEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    RemoveNode();
                }
                catch (Exception E)
                {
                    ErrorClass.GetInstance.Write(E);
                }
            }), null);
        }

        /// <summary>
        /// Besides closing detail windows, unhooks Selected and disposes each table before the
        /// panel is cleared, then closes the connection view.
        /// </summary>
        private void RemoveNode()
        {
            foreach (GlobalControlDetailTable oGlobalControlDetail in this.wrapPanel1.Children.OfType<GlobalControlDetailTable>())
            {
                if (this.oDictOpenWindows.TryGetValue(oGlobalControlDetail.Platform.Guid, out MainWindow oMainWindow))
                {
                    oMainWindow.Close();
                }
                oGlobalControlDetail.Selected -= HandleChildSignal;
                oGlobalControlDetail.Dispose();
            }
            // Clearing once after the loop, not inside it, keeps the enumeration of Children
            // valid.
            this.wrapPanel1.Children.Clear();
            this.oGlobalConnecticView?.Close();
        }

        /// <summary>
        /// Drops the update when the root is null or the window is shutting down; otherwise posts
        /// ViewDetails to the UI thread without waiting for it.
        /// </summary>
        private void applyChanges(object rootNode)
        {
            if (rootNode != null && this.bIsRunning)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        ViewDetails(rootNode);
                    }
                    catch (Exception e)
                    {
                        ErrorClass.GetInstance.Write(e);
                    }
                }), null);
            }
        }

        private void ViewDetails(object rootNode)
        {
            // Tables currently shown, keyed by Guid; each one matched below is removed, so
            // whatever remains afterwards belongs to a platform no longer in the tree.
            Dictionary<string, GlobalControlDetailTable> dictGlobalControls = new (this.wrapPanel1.Children.OfType<GlobalControlDetailTable>().ToDictionary(oGlobalControl => oGlobalControl.Platform.Guid));

            // A root that is not a Composite throws here; applyChanges' handler logs it and the
            // panel is left unchanged.
            Composite root = (Composite)rootNode;
            try
            {
                foreach (CommunicationUnit communicationUnit in root.Children)
                {
                    // A unit with no children gets a Platform built from itself, so every unit
                    // yields at least one entry to show.
                    if (communicationUnit.Children.Count == 0)
                    {
                        communicationUnit.Children.Add(new Platform(communicationUnit));
                    }

                    foreach (Component component in communicationUnit.Children)
                    {
                        Platform platform = component as Platform;
                        // A platform without a parent gets no table; if it had one, that table
                        // stays in the leftover set and is removed below.
                        if (platform.Parent != null)
                        {
                            string strGuid = platform.Guid;
                            if (dictGlobalControls.TryGetValue(strGuid, out GlobalControlDetailTable oGlobalControlDetailTable))
                            {
                                // An existing table is refreshed in place rather than rebuilt,
                                // which keeps its Selected subscription and position.
                                oGlobalControlDetailTable.UpdateStatus();
                                oGlobalControlDetailTable.ApplyChanges();
                                dictGlobalControls.Remove(strGuid);
                            }
                            else
                            {
                                oGlobalControlDetailTable = new GlobalControlDetailTable(platform)
                                {
                                    HorizontalAlignment = HorizontalAlignment.Stretch,
                                    VerticalAlignment = VerticalAlignment.Stretch,
                                };
                                oGlobalControlDetailTable.UpdateStatus();
                                // Clicking the table opens or focuses this platform's detail
                                // window through HandleChildSignal.
                                oGlobalControlDetailTable.Selected += HandleChildSignal;
                                oGlobalControlDetailTable.Focusable = false;
                                this.wrapPanel1.Children.Add(oGlobalControlDetailTable);
                            }
                        }
                    }
                }

                // Leftover tables are removed together with their detail windows; closing a window
                // edits oDictOpenWindows, not the dictionary being iterated.
                foreach (KeyValuePair<string, GlobalControlDetailTable> keyValuePair in dictGlobalControls)
                {
                    this.wrapPanel1.Children.Remove(keyValuePair.Value);
                    Platform oPlatform = keyValuePair.Value.Platform;
                    if (this.oDictOpenWindows.TryGetValue(oPlatform.Guid, out MainWindow oMainWindow))
                    {
                        oMainWindow.Close();
                    }
                }

                UpdateMessage();
            }
            catch (System.InvalidOperationException)
            {
                // Raised when the tree changes during enumeration; the whole pass reruns with the
                // same root. The table dictionary is rebuilt from the panel, so tables added
                // before the failure are matched on the retry, not duplicated.
                ViewDetails(rootNode);
            }
        }

        /// <summary>
        /// Example with no tables: 10 seconds after an error-free enumeration the label reads the
        /// refreshing text, 45 seconds after it reads the not-detected text; before any enumeration
        /// oLastReset is DateTime.MinValue, so the second text shows. The connection button is
        /// enabled only while at least one table is shown.
        /// </summary>
        private void UpdateMessage()
        {
            if (this.wrapPanel1.Children.Count == 0)
            {
                this.m_LblMessage.Visibility = Visibility.Visible;
                if (DateTime.Now.Subtract(oLastReset).TotalSeconds < 30)
                {
                    this.m_LblMessage.Content = "Refreshing Motion Player List";
                }
                else
                {
                    this.m_LblMessage.Content = "No Motion Player Detected";
                }
                this.m_GlobalConnecticButton.IsEnabled = false;
            }
            else
            {
                this.m_LblMessage.Visibility = Visibility.Hidden;
                this.m_GlobalConnecticButton.IsEnabled = true;
            }
        }

        private void HandleChildSignal(object sender, EventArgs e)
        {
            Platform oPlatform = (sender as GlobalControlDetailTable).Platform;
            string strGuid = oPlatform.Guid;
            // One detail window per Guid: a repeat click focuses the open one instead of creating
            // another.
            if (this.oDictOpenWindows.TryGetValue(strGuid, out MainWindow _))
            {
                this.oDictOpenWindows[strGuid].Focus();
            }
            else
            {
                MainWindow oMainWindow = new MainWindow(oPlatform);

                oMainWindow.Show();
                // Added after Show, and ClosingOpenWindows takes the entry out again when the
                // window closes.
                this.oDictOpenWindows.Add(strGuid, oMainWindow);
                oMainWindow.Closed += ClosingOpenWindows;
            }
        }

        /// <summary>
        /// Finds the entry by the closed window's platform Guid and unsubscribes only when the
        /// entry is still present, so a window whose entry is already gone is tolerated.
        /// </summary>
        private void ClosingOpenWindows(object sender, EventArgs e)
        {
            MainWindow oSender = (MainWindow)sender;
            string strGuid = oSender.GetPlatform.Guid;
            if (this.oDictOpenWindows.ContainsKey(strGuid))
            {
                this.oDictOpenWindows.Remove(strGuid);
                oSender.Closed -= ClosingOpenWindows;
            }
        }

        /// <summary>
        /// Last-chance handler for exceptions on non-UI threads, such as the connection thread:
        /// shows, logs, finishes the log, saves the record and shuts down. A thrown object that is
        /// not an Exception is ignored.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;

            if (ex == null)
                return;

            MessageBox.Show(ex.Message, "An error has occurred.", MessageBoxImage.Error);
            ErrorClass.GetInstance.Write(ex);
            ErrorClass.GetInstance.Finish();

            Record.SaveRecord();

            Application.Current.Shutdown();
        }

        /// <summary>
        /// Shows, logs and closes the log, saves the record, then reopens the log with Init;
        /// Handled stays false, so WPF does not treat the exception as dealt with.
        /// </summary>
        private static void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message, "An error has occurred.", MessageBoxImage.Error);
            ErrorClass.GetInstance.Write(e.Exception);
            ErrorClass.GetInstance.Finish();

            Record.SaveRecord();
            ErrorClass.GetInstance.Init();
            e.Handled = false;
        }

        private void ExceptionDispatcher_ExceptionRaised(ExceptionDispatcher sender, ExceptionEventArgs EventArgs)
        {
            // Posted to the UI thread because the event may come from any thread; only a critical
            // sender ends the application, after the log is finished and the record saved.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    MessageBox.Show(EventArgs.Exception.Message, "An error has occurred.", MessageBoxImage.Error);
                    ErrorClass.GetInstance.Write(EventArgs.Exception);
                    if (sender != null && sender.IsCritical)
                    {
                        ErrorClass.GetInstance.Finish();

                        Record.SaveRecord();
                        Application.Current.Shutdown();
                    }
                }
                catch (Exception e)
                {
                    ErrorClass.GetInstance.Write(e);
                }
            }), null);
        }

        #region Closing Events

        /// <summary>
        /// Handler for Window Closing event.
        /// </summary>
        /// <param name="sender">Object who signaled the event.</param>
        /// <param name="e">Event Arguments.</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Notifications close first, then bIsRunning is cleared so no new layout pass or
            // ViewDetails post begins, then the log is finished before the data and communication
            // layers are disposed.
            growlNotifications.Close();
            this.bIsRunning = false;
            ErrorClass.GetInstance.Finish();

            DataManager.Dispose();
            CommunicationController.Dispose();


            // StopWatch wakes the layout loop and cancels the token, so the check below finds it
            // already cancelled and skips a second Cancel.
            StopWatch();
            if (!this.m_oRunUpdateLayoutCancellationTokenSource.IsCancellationRequested)
            {
                this.m_oRunUpdateLayoutCancellationTokenSource.Cancel();
            }

            Application.Current.Shutdown();
        }

        /// <summary>
        /// Stop the thread.
        /// </summary>
        private void StopWatch()
        {
            try
            {
                // Set wakes a RunUpdateLayout that is waiting in WaitOne; the finally returns the
                // event to unsignalled straight away.
                this.m_oQuitEvent.Set();
                this.m_oRunUpdateLayoutCancellationTokenSource.Cancel();
            }
            finally
            {
                this.m_oQuitEvent.Reset();

            }
        }

        #endregion

        #region Loaded Events

        /// <summary>
        /// Handler for window loaded event.
        /// </summary>
        /// <param name="sender">Object who signaled the event.</param>
        /// <param name="e">Event Arguments.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Turns off the controller's real-time periodic status before the layout loop starts.
            CommunicationController.RealTimePeriodicStatusEnabled = false;

            // The layout loop runs on the thread pool so the UI thread is never blocked by
            // DataManager.UpdateLayout.
            Task.Run(()=>RunUpdateLayout(), this.m_oRunUpdateLayoutCancellationTokenSource.Token);
            
        }

        /// <summary>
        /// Run Handler for window loaded event.
        /// </summary>
        private void RunUpdateLayout()
        {
            // Each pass calls DataManager.UpdateLayout, then waits up to 30,000 ms
            // (THREAD_STOP_TIMEOUT × 10); the loop ends when bIsRunning is false or the quit event
            // is set during the wait.
            while (this.bIsRunning)
            {
                DataManager.UpdateLayout();
                // Rechecked after the update so a close that happened during it skips the
                // 30-second wait.
                if (!this.bIsRunning)
                {
                    break;
                }
                if (this.m_oQuitEvent.WaitOne(THREAD_STOP_TIMEOUT * 10))
                {
                    break;
                }
            }
        }

        #endregion



        private void m_GlobalConnecticButton_Click(object sender, RoutedEventArgs e)
        {
            this.m_GlobalConnecticButton.Focusable = false;
            // At most one connection view exists; a repeat click focuses it, and its Closed
            // handler clears the field so the next click builds a new one.
            if (this.oGlobalConnecticView == null)
            {
                this.oGlobalConnecticView = new GlobalConnecticView();
                this.oGlobalConnecticView.Closed += GlobalConnecticView_Closed;
                this.oGlobalConnecticView.Show();
            }
            else
            {
                this.oGlobalConnecticView.Focus();
            }
        }

        private void GlobalConnecticView_Closed(object sender, EventArgs e)
        {
            this.oGlobalConnecticView.Closed -= GlobalConnecticView_Closed;
            this.oGlobalConnecticView = null;
        }

        private void m_ExportButton_Click(object sender, RoutedEventArgs e)
        {
            ExportStatus();
        }
        public static void ExportStatus()
        {
            // Yes exports the full record as a .dsmz file, No saves DataManager's XML document as
            // a .dsmx snapshot, and any other result does nothing.
            MessageBoxResult oResult = MessageBoxQuestion.Show("Please select an Export type", "Record (Max: 20 MB)", "Snapshot (Max: 10 KB)");

            switch (oResult)
            {
                case MessageBoxResult.Yes:
                    try
                    {
                        // The default name ends with the current time formatted yyyyMMddHHmmss
                        // under the invariant culture, so exported names sort in time order.
                        SaveFileDialog saveFileDialog = new SaveFileDialog
                        {
                            Title = "Export System Record...",
                            Filter = "dsmz files (*.dsmz)|*.dsmz",

                            FileName = "SystemMonitorRecord_" + string.Format(CultureInfo.InvariantCulture, "{0:yyyyMMddHHmmss}", DateTime.Now)
                        };

                        if (saveFileDialog.ShowDialog() == true)
                        {
                            Record.SaveRecord(saveFileDialog.FileName);
                            MessageBox.Show("Recording Complete", "TELNENO", MessageBoxImage.Warning);
                        }
                    }
                    catch (Exception IOXML) when (IOXML is System.Xml.XmlException || IOXML is System.IO.IOException || IOXML is UnauthorizedAccessException)
                    {
                        MessageBox.Show(IOXML.Message, "An error has occurred.", MessageBoxImage.Error);
                        ErrorClass.GetInstance.Write(IOXML);
                    }
                    break;
                case MessageBoxResult.No:
                    try
                    {
                        SaveFileDialog saveFileDialog = new SaveFileDialog
                        {
                            Title = "Export System Snapshot...",
                            Filter = "dsmx files (*.dsmx)|*.dsmx",
                        
                            FileName = "SystemMonitorSnapShot_" + string.Format(CultureInfo.InvariantCulture, "{0:yyyyMMddHHmmss}", DateTime.Now)
                        };

                        if (saveFileDialog.ShowDialog() == true)
                        {
                            DataManager.Instance.XmlDocument.Save(saveFileDialog.FileName);
                            MessageBox.Show("Snapshot Complete", "TELNENO", MessageBoxImage.Warning);
                        }
                    }
                    catch (Exception IOXML) when (IOXML is System.Xml.XmlException || IOXML is System.IO.IOException || IOXML is UnauthorizedAccessException)
                    {
                        MessageBox.Show(IOXML.Message, "An error has occurred.", MessageBoxImage.Error);
                        ErrorClass.GetInstance.Write(IOXML);
                    }
                    break;
            }

        }

        private void m_oBtnHelp_Click(object sender, RoutedEventArgs e)
        {
            Help.Instance().Start();
        }

        private void ProcessNetworkError(GetErrorMessage oMessage)
        {
            // For each table, the same status sets the title; a notification is added only if one
            // with that title and message is not already shown, so several tables produce at most
            // one, and an empty panel produces none. Any status other than LOST_CONNECTION counts
            // as recovered and clears Disconnect.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    foreach (object child in this.wrapPanel1.Children)
                    {
                        if (child is GlobalControlDetailTable)
                        {
                            bool bIsError = oMessage.Status == GetErrorMessage.StatusType.LOST_CONNECTION;
                            string strTitle = bIsError ? "An error has occured." : "The error is corrected.";
                            if (!growlNotifications.Contains(strTitle, oMessage.Message))
                            {
                                WPFGrowlNotification.Notification oNotification = new WPFGrowlNotification.Notification()
                                {
                                    Title = strTitle,
                                    ImageUrl = "pack://application:,,,/syvoRix;component/Resources/telneno24.png",
                                    Message = oMessage.Message
                                };
                                growlNotifications.AddNotification(oNotification);
                            }
                            ((GlobalControlDetailTable)child).Disconnect = bIsError;

                        }
                    }
                }
                catch (Exception E)
                {
                    ErrorClass.GetInstance.Write(E);
                }
            }), null);
        }

        private void m_btnRecordPlay_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog oFileDialog = new OpenFileDialog
            {
                DefaultExt = ".dsmz",
                Filter = "Record Motion Files (*.dsmz)|*.dsmz",
                InitialDirectory = ErrorClass.GetInstance.GetDefaultPath()
            };

            if (oFileDialog.ShowDialog() == true)
            {
                // Switches the TCP client to simulation and clears all windows and tables before
                // playback starts, so only the replayed data is shown.
                CommunicationController.Instance.GetTcpClient.SimulationStart();
                CloseAllWindows();
                Record oRecord = new Record();
                oRecord.Progress += ProgressRecord;
                oRecord.ProgressInit += ProgressRecordInit;
                this.m_oProgress.Value = 0;
                this.m_oProgressNow.Content = this.m_oProgressLeft.Content;
                this.m_oGridProgress.Visibility = Visibility.Visible;
                // Disabled until ProgressRecord sees a value of 100 or more, which stops a second
                // playback starting over the first.
                this.m_btnRecordPlay.IsEnabled = false;
                oRecord.Start(oFileDialog.FileName);
            }
        }

        /// <summary>
        /// Handles only the first report and unsubscribes at once. Example: a duration of 83.5
        /// seconds shows as 01:23:5, because FF drops trailing zeros; mm is only the minutes part,
        /// so hours are not shown.
        /// </summary>
        private void ProgressRecordInit(Record sender, TimeSpan oDuration)
        {
            sender.ProgressInit -= ProgressRecordInit;
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    this.m_oProgressRight.Content = oDuration.ToString(@"mm\:ss\:FF");
                }
                catch (Exception e)
                {
                    ErrorClass.GetInstance.Write(e);
                }
            }), null);
        }

        private void ProgressRecord(Record sender, double nValue, TimeSpan oDuration)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // At 100 or more the grid hides, the handler unsubscribes and the button is
                    // enabled again; the final value and time are still written below.
                    if (nValue >= 100)
                    {
                        this.m_oGridProgress.Visibility = Visibility.Hidden;
                        sender.Progress -= ProgressRecord;

                        this.m_btnRecordPlay.IsEnabled = true;
                    }

                    this.m_oProgress.Value = nValue;
                    this.m_oProgressNow.Content = oDuration.ToString(@"mm\:ss\:FF");
                }
                catch (Exception e)
                {
                    ErrorClass.GetInstance.Write(e);
                }
            }), null);
        }

        private void CloseAllWindows()
        {
            // Iterates over a copied list because closing a window can remove its entry through
            // ClosingOpenWindows; the dictionary is cleared afterwards either way.
            foreach (MainWindow oMainWindow in this.oDictOpenWindows.Select(openWindows => openWindows.Value).ToList())
                oMainWindow.Close();

            this.oDictOpenWindows.Clear();

            // Tables are removed here without being disposed or unhooked; the next ViewDetails
            // builds fresh ones for the platforms still present.
            this.wrapPanel1.Children.Clear();
            // Closing the connection view raises its Closed handler, which sets
            // oGlobalConnecticView back to null.
            this.oGlobalConnecticView?.Close();

        }
    }
}
