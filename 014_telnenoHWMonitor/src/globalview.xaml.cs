/*
 * A WPF window that shows one table per monitored platform and opens a detail window when a table
 * is selected. The constructor logs the connection settings, hooks the global exception handlers
 * and the static DataManager events, and starts a background thread that keeps trying to connect.
 * Once connected, this window is registered as a message handler. DataManager events arrive off
 * the UI thread and are passed through Dispatcher.BeginInvoke to rebuild wrapPanel1, whose tables
 * are matched to platforms by Guid. A thread-pool loop calls DataManager.UpdateLayout every 30
 * seconds until bIsRunning is cleared or the quit event is set. Export and record playback run
 * only on button clicks.
 */
using telneno.Tools;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;
using System.Globalization;

namespace telneno.HWMonitor
{
  /// <summary>
  /// Logique d'interaction pour GlobalView.xaml
  /// </summary>
  [SupportedOSPlatform("windows")]
  public partial class GlobalView : Window, IDispatchable
  {
    /// <summary>
    /// Notification popups raised by ProcessNetworkError; closed first in Window_Closing.
    /// </summary>
    readonly WPFGrowlNotification.GrowlNotifiactions growlNotifications = new WPFGrowlNotification.GrowlNotifiactions();
    const int THREAD_STOP_TIMEOUT = 3000;
    /// <summary>
    /// Created unsignaled in the constructor; RunUpdateLayout waits on it between passes and
    /// StopWatch sets it to end the wait early.
    /// </summary>
    readonly ManualResetEvent m_oQuitEvent;

    /// <summary>
    /// Maps a platform Guid to its open detail window, so each platform has at most one.
    /// HandleChildSignal adds entries, ClosingOpenWindows removes them, and CloseAllWindows clears
    /// them.
    /// </summary>
    readonly Dictionary<string, MainWindow> oDictOpenWindows = new Dictionary<string, MainWindow>();

    Thread m_oRunInitaleConnection;
    /// <summary>
    /// Null while no connectic view is open; GlobalConnecticView_Closed sets it back to null.
    /// </summary>
    GlobalConnecticView oGlobalConnecticView;
    /// <summary>
    /// Cleared by InitError and Window_Closing; applyChanges and RunUpdateLayout check it to stop
    /// work after shutdown has begun.
    /// </summary>
    private bool bIsRunning = true;
    /// <summary>
    /// The token passed to Task.Run only prevents the task from starting; once the loop is running,
    /// it exits only through bIsRunning or m_oQuitEvent.
    /// </summary>
    CancellationTokenSource m_oRunUpdateLayoutCancellationTokenSource;
    /// <summary>
    /// Time of the last successful enumeration. It starts at DateTime.MinValue, so before any
    /// enumeration UpdateMessage sees far more than 30 seconds and shows "No Motion Player
    /// Detected".
    /// </summary>
    DateTime oLastReset;

    public GlobalView()
    {
      // Created before the try block, so Window_Closing and StopWatch can still cancel it if a
      // later step throws.
      m_oRunUpdateLayoutCancellationTokenSource = new CancellationTokenSource();

      CommunicationController oCommunicationController = CommunicationController.Instance;
      try
      {
        // Logs the service name, address and port before anything can fail, so an error log shows
        // which endpoint was used.
        InitLogFile(oCommunicationController);

        m_oQuitEvent = new ManualResetEvent(false);
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
        ExceptionDispatcher.ExceptionRaised += ExceptionDispatcher_ExceptionRaised;

        InitializeComponent();

        m_GlobalConnecticButton.Focusable = false;
        m_ExportButton.Focusable = false;

        // These static subscriptions are the ones InitError detaches again.
        DataManager.GlobalStatusChangedEvent += DataManager_GlobalStatusChangedEvent;
        DataManager.NodeRemovedEvent += DataManager_NodeRemovedEvent;
        DataManager.StatusEmpty += DataManager_StatusEmpty;

        // A background thread keeps the retry loop off the UI thread and does not keep the process
        // alive at exit.
        m_oRunInitaleConnection = new Thread(() =>
        {
          TryToConnect(oCommunicationController);
        }) { IsBackground = true };
        m_oRunInitaleConnection.Start();
        // Show the version
        System.Version version = Assembly.GetExecutingAssembly().GetName().Version;
        m_oVersionLabel.Content = string.Format(CultureInfo.InvariantCulture, "Version: {0}.{1} ({2})", version.Major.ToString(CultureInfo.InvariantCulture)
          , version.Minor.ToString(CultureInfo.InvariantCulture)
          , version.Revision.ToString(CultureInfo.InvariantCulture));
      }
      catch (System.Net.Sockets.SocketException)
      {
        // A connection attempt failed because the connected party did not properly respond after a period of time, or established connection failed because connected host has failed to respond
        // No server available.
        MessageBox.Show(string.Format("No communication with {0}.\nCheck if the service is running on {1}", oCommunicationController.ServiceName, TcpClient.GetComputerCommunication(oCommunicationController.IpAddress)), "An error has occurred.", MessageBoxImage.Error);
      }
      catch (Exception ex)
      {
        // Any other construction failure is reported, then InitError detaches handlers, disposes
        // the controllers and shuts the application down.
        MessageBox.Show(ex.Message, "An error has occurred.", MessageBoxImage.Error);
        InitError(ex);
      }
    }

    /// <summary>
    /// Receives messages from the communication dispatcher once TryToConnect has registered this
    /// window. Error messages update the tables, and a successful enumeration resets the view.
    /// Every message, including errors, is appended to Record.
    /// </summary>
    public void HandleMessage(IMessage message)
    {
      if (message is GetErrorMessage)
        ProcessNetworkError((GetErrorMessage)message);
      else if (message is EnumerateMessage && ((EnumerateMessage)message).GetError() == 0)
      {
        // Stamping the reset time makes UpdateMessage show "Refreshing" instead of "No ...
        // Detected" for the next 30 seconds.
        oLastReset = DateTime.Now;
        DataManager.Instance.ClearRoot();
        CloseAllWindows();
      }

      Record.Add(message);
    }

    /// <summary>
    /// Repeats the whole connect sequence after each SocketException until one pass succeeds. Any
    /// other exception leaves the loop and this thread, and it reaches the AppDomain
    /// unhandled-exception handler.
    /// </summary>
    private void TryToConnect(CommunicationController oController)
    {
      bool bTryToConnect = true;
      while (bTryToConnect)
      {
        try
        {
          oController.Init();
          oController.GetDispatcher.RegisterHandler(this);
          DataManager.Instance.Init();
          // Sets the default animation frame rate for every Timeline to 20. This runs only once
          // because the loop exits right after a successful pass.
          Timeline.DesiredFrameRateProperty.OverrideMetadata(
          typeof(Timeline),
          new FrameworkPropertyMetadata { DefaultValue = 20 });

          // Invoke waits for the UI thread, because IsTelneNo changes a control's visibility.
          Dispatcher.Invoke(new Action(() => IsTelneNo()));
          bTryToConnect = false;
        }
        catch (System.Net.Sockets.SocketException)
        {

        }
      }


    }

    private void IsTelneNo()
    {
      // The Play Record button is shown only when the program is started with the exact argument
      // "TelneNo".
      foreach (string sArg in Environment.GetCommandLineArgs().Where(sArg => (sArg == "TelneNo")))
      {
        m_btnRecordPlay.Visibility = System.Windows.Visibility.Visible;
      }
    }
    private static void InitLogFile(CommunicationController oCommunicationController)
    {
      ErrorClass.GetInstance.Write(string.Format("Service Name: {0}; IP: {1}; Port: {2}", oCommunicationController.ServiceName, oCommunicationController.IpAddress, oCommunicationController.Port));
    }

    /// <summary>
    /// Shutdown path for construction failures: it stops the update logic, logs the exception and
    /// unhooks the domain handler and the three DataManager events. It then disposes the data and
    /// communication singletons before ending the application.
    /// </summary>
    private void InitError(Exception ex)
    {
      bIsRunning = false;
      ErrorClass.GetInstance.Write(ex);
      AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
      DataManager.GlobalStatusChangedEvent -= DataManager_GlobalStatusChangedEvent;
      DataManager.NodeRemovedEvent -= DataManager_NodeRemovedEvent;
      DataManager.StatusEmpty -= DataManager_StatusEmpty;
      DataManager.Dispose();
      CommunicationController.Dispose();
      Application.Current.Shutdown();
    }

    /// <summary>
    /// Forwards the new root node; applyChanges does the null and shutdown checks and moves the
    /// work to the UI thread.
    /// </summary>
    void DataManager_GlobalStatusChangedEvent(object sender, GlobalStatusChangedEventArgs e)
    {
      applyChanges(e.RootNode);
    }

    /// <summary>
    /// Runs on the UI thread; exceptions are logged here instead of reaching the dispatcher's
    /// unhandled-exception handler.
    /// </summary>
    void DataManager_StatusEmpty(object sender, EventArgs e)
    {
      Dispatcher.BeginInvoke(new Action(() =>
      {
        try
        {
          StatusEmpty();
        }
        catch (Exception ex)
        {
          ErrorClass.GetInstance.Write(ex);
        }
      }));
    }

    /// <summary>
    /// Removes every table and closes any detail window open for its platform. The tables are first
    /// copied into a dictionary, because removing from Children while enumerating it would throw.
    /// Duplicate Guids make ToDictionary throw, and the caller's try block logs that.
    /// </summary>
    void StatusEmpty()
    {
      Dictionary<string, GlobalControlDetailTable> dictodremove = wrapPanel1.Children.OfType<GlobalControlDetailTable>().ToDictionary(oGlobalControl => oGlobalControl.Platform.Guid);
      foreach (KeyValuePair<string, GlobalControlDetailTable> oKeyValue in dictodremove)
      {
        wrapPanel1.Children.Remove(oKeyValue.Value);
        //to close
        MainWindow oWindowToClose;
        if (oDictOpenWindows.TryGetValue(oKeyValue.Value.Platform.Guid, out oWindowToClose))
          oWindowToClose.Close();
      }
      UpdateMessage();
    }

    void DataManager_NodeRemovedEvent(object sender, EventArgs e)
    {
      Dispatcher.BeginInvoke(new Action(() =>
      {
        try
        {
          RemoveNode();
        }
        catch (Exception ex)
        {
          ErrorClass.GetInstance.Write(ex);
        }
      }));
    }

    /// <summary>
    /// Unlike StatusEmpty, this also detaches the Selected handler and disposes each table. The
    /// panel is cleared in one step after the loop, so the enumeration is not invalidated. Closing
    /// a window raises its Closed event, which removes its dictionary entry.
    /// </summary>
    private void RemoveNode()
    {
      foreach (GlobalControlDetailTable oGlobalControlDetailTable in wrapPanel1.Children.OfType<GlobalControlDetailTable>())
      {
        //to close
        MainWindow oWindowToClose;
        if (oDictOpenWindows.TryGetValue(oGlobalControlDetailTable.Platform.Guid, out oWindowToClose))
          oWindowToClose.Close();
        //remove from the wrapPanel
        oGlobalControlDetailTable.Selected -= HandleChildSignal;
        oGlobalControlDetailTable.Dispose();
      }
      wrapPanel1.Children.Clear();
      if (oGlobalConnecticView != null)
      {
        oGlobalConnecticView.Close();
      }
    }

    /// <summary>
    /// The null and running checks happen on the calling thread; the rebuild itself is queued to
    /// the UI thread.
    /// </summary>
    void applyChanges(object rootNode)
    {
      if (rootNode == null || !bIsRunning)
        return;

      Dispatcher.BeginInvoke(new Action(() =>
      {
        try
        {
          ViewDetails(rootNode);
        }
        catch (Exception ex)
        {
          ErrorClass.GetInstance.Write(ex);
        }
      }));
    }

    /// <summary>
    /// Reconciles the panel with the platform tree. Every existing table starts as a removal
    /// candidate keyed by Guid. Each platform in the tree either refreshes its table and is struck
    /// off, or gets a new table. Leftovers are removed and their windows closed. Example: panel A,B
    /// and tree B,C gives B refreshed, C added, and A removed.
    /// </summary>
    private void ViewDetails(object rootNode)
    {
      Dictionary<string, GlobalControlDetailTable> dictodremove = wrapPanel1.Children.OfType<GlobalControlDetailTable>().ToDictionary(oGlobalControl => oGlobalControl.Platform.Guid);
      Composite oRootComposite = (Composite)rootNode;
      try
      {
        //first make the structure
        foreach (CommunicationUnit oCommunicationUnit in oRootComposite.Children)
        {
          // A communication unit with no platforms gets a Platform built from the unit itself,
          // which changes the shared tree, so the unit still shows up as a table.
          if (oCommunicationUnit.Children.Count == 0)
            oCommunicationUnit.Children.Add(new Platform(oCommunicationUnit));
          foreach (Platform oPlatform in oCommunicationUnit.Children)
          {
            // Platforms without a parent get no table; if one already had a table, that table
            // stays a removal candidate.
            if (oPlatform.Parent != null)
            {
              {
                //ajout d'une table
                string sPlatformGuid = oPlatform.Guid;
                GlobalControlDetailTable oGlobalControlDetailTable;
                if (dictodremove.TryGetValue(sPlatformGuid, out oGlobalControlDetailTable))
                {
                  // An existing table is refreshed in place, keeping its Selected subscription and
                  // any open detail window.
                  oGlobalControlDetailTable.UpdateStatus();
                  oGlobalControlDetailTable.ApplyChanges();
                  dictodremove.Remove(sPlatformGuid);
                }
                else
                {
                  oGlobalControlDetailTable = new GlobalControlDetailTable(oPlatform);
                  oGlobalControlDetailTable.HorizontalAlignment = HorizontalAlignment.Center;
                  oGlobalControlDetailTable.VerticalAlignment = VerticalAlignment.Center;
                  oGlobalControlDetailTable.UpdateStatus();
                  // Selecting the table opens or focuses its detail window through
                  // HandleChildSignal.
                  oGlobalControlDetailTable.Selected += HandleChildSignal;
                  oGlobalControlDetailTable.Focusable = false;
                  wrapPanel1.Children.Add(oGlobalControlDetailTable);
                }
              }
            }
          }
        }

        //remove empty platforms
        foreach (KeyValuePair<string, GlobalControlDetailTable> oKeyValue in dictodremove)
        {
          wrapPanel1.Children.Remove(oKeyValue.Value);
          //to close
          MainWindow oWindowToClose;
          Platform oPlatform = oKeyValue.Value.Platform;
          if (oDictOpenWindows.TryGetValue(oPlatform.Guid, out oWindowToClose))
            oWindowToClose.Close();
        }
        UpdateMessage();
      }
      catch (InvalidOperationException)
      {
        // The whole pass restarts from a fresh snapshot. Tables added before the exception are
        // already in Children, so the new snapshot finds them and they are not added twice.
        ViewDetails(rootNode);
      }

    }
    /// <summary>
    /// With no tables, the label shows and the connectic button is disabled. Within 30 seconds of
    /// oLastReset the text is "Refreshing". Example: a reset at 10:00:00 and an empty panel at
    /// 10:00:20 give 20 s and "Refreshing"; at 10:00:45 the 45 s gives "No Motion Player Detected".
    /// </summary>
    private void UpdateMessage()
    {
      if (wrapPanel1.Children.Count == 0)
      {
        m_LblMessage.Visibility = Visibility.Visible;
        if (DateTime.Now.Subtract(oLastReset).TotalSeconds < 30)
          m_LblMessage.Content = "Refreshing Motion Player List";
        else
          m_LblMessage.Content = "No Motion Player Detected";
        m_GlobalConnecticButton.IsEnabled = false;
      }
      else
      {
        m_LblMessage.Visibility = Visibility.Collapsed;
        m_GlobalConnecticButton.IsEnabled = true;
      }
    }

    /// <summary>
    /// Focuses the platform's existing window if there is one; otherwise opens a new one, records
    /// it under the Guid and watches for its closing.
    /// </summary>
    void HandleChildSignal(object sender, EventArgs e)
    {
      Platform oPlat = (sender as GlobalControlDetailTable).Platform;
      string sPlatformGuid = oPlat.Guid;

      MainWindow oMainWindow;
      if (oDictOpenWindows.TryGetValue(sPlatformGuid, out oMainWindow))
      {
        oDictOpenWindows[sPlatformGuid].Focus();
        return;
      }

      MainWindow oWindow = new MainWindow(oPlat);
      oWindow.Show();
      oDictOpenWindows.Add(sPlatformGuid, oWindow);
      oWindow.Closed += ClosingOpenWindows;
    }

    /// <summary>
    /// Drops the closed window's dictionary entry and detaches this handler. The key check covers
    /// entries already removed, for example by CloseAllWindows.
    /// </summary>
    void ClosingOpenWindows(object sender, EventArgs e)
    {
      MainWindow oWindow = (MainWindow)sender;
      string sPlatformGuid = oWindow.GetPlatform.Guid;
      if (oDictOpenWindows.ContainsKey(sPlatformGuid))
      {
        oDictOpenWindows.Remove(sPlatformGuid);
        oWindow.Closed -= ClosingOpenWindows;
      }
    }

    static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      // Non-Exception objects thrown across the domain are ignored; otherwise the error is shown
      // and logged, the log is finished and the record saved before shutting down.
      Exception exception = e.ExceptionObject as Exception;
      if (exception == null)
        return;
      MessageBox.Show(exception.Message, "An error has occurred.", MessageBoxImage.Error);
      ErrorClass.GetInstance.Write(exception);
      ErrorClass.GetInstance.Finish();
      Record.SaveRecord();
      Application.Current.Shutdown();
    }

    static void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
    {
      MessageBox.Show(e.Exception.Message, "An error has occurred.", MessageBoxImage.Error);
      ErrorClass.GetInstance.Write(e.Exception);
      ErrorClass.GetInstance.Finish();
      Record.SaveRecord();
      // The log is reopened after Finish so later writes still have a target. Handled stays false,
      // so WPF's default handling of the exception goes on.
      ErrorClass.GetInstance.Init();
      e.Handled = false;
    }

    void ExceptionDispatcher_ExceptionRaised(ExceptionDispatcher sender, ExceptionEventArgs EventArgs)
    {
      // May be raised off the UI thread, hence the dispatch. Only a non-null sender marked
      // IsCritical also finishes the log, saves the record and shuts down.
      Dispatcher.BeginInvoke(new Action(() =>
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
        catch (Exception ex)
        {
          ErrorClass.GetInstance.Write(ex);
        }
      }));
    }

    /// <summary>
    /// Clears bIsRunning before disposing the data and communication controllers, so applyChanges
    /// and the layout loop stop using them. StopWatch then wakes the loop from its 30-second wait.
    /// </summary>
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      growlNotifications.Close();
      bIsRunning = false;
      ErrorClass.GetInstance.Finish();
      DataManager.Dispose();
      CommunicationController.Dispose();
      StopWatch();
      if (!m_oRunUpdateLayoutCancellationTokenSource.IsCancellationRequested)
        m_oRunUpdateLayoutCancellationTokenSource.Cancel();

      Application.Current.Shutdown();
    }

    /// <summary>
    /// Sets the quit event and cancels the token; the finally block returns the event to the
    /// unsignaled state even if Cancel throws.
    /// </summary>
    void StopWatch()
    {
      try
      {
        m_oQuitEvent.Set();
        m_oRunUpdateLayoutCancellationTokenSource.Cancel();
      }
      finally
      {
        m_oQuitEvent.Reset();
      }
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // Turns off real-time periodic status before starting the 30-second layout loop on the
      // thread pool.
      CommunicationController.RealTimePeriodicStatusEnabled = false;
      Task.Run(() => RunUpdateLayout(), m_oRunUpdateLayoutCancellationTokenSource.Token);
    }

    /// <summary>
    /// Calls UpdateLayout at once and then after each 30-second wait. WaitOne returns true when the
    /// quit event is set, which ends the loop, and false on timeout, which loops again. The second
    /// flag check skips the wait when shutdown began during UpdateLayout.
    /// </summary>
    private void RunUpdateLayout()
    {
      while (bIsRunning)
      {
        DataManager.UpdateLayout();  // Call our rendering code here.

        if (!bIsRunning)
          return;
        if (m_oQuitEvent.WaitOne(30000))
          break;    // <-- event has been signaled, exit.
      }
    }

    private void m_GlobalConnecticButton_Click(object sender, RoutedEventArgs e)
    {
      m_GlobalConnecticButton.Focusable = false;
      // Only one connectic view exists at a time; a later click focuses it.
      if (oGlobalConnecticView == null)
      {
        oGlobalConnecticView = new GlobalConnecticView();
        oGlobalConnecticView.Closed += GlobalConnecticView_Closed;
        oGlobalConnecticView.Show();
      }
      else
      {
        oGlobalConnecticView.Focus();
      }
    }

    private void GlobalConnecticView_Closed(object sender, EventArgs e)
    {
      oGlobalConnecticView.Closed -= GlobalConnecticView_Closed;
      oGlobalConnecticView = null;
    }

    private void m_ExportButton_Click(object sender, RoutedEventArgs e)
    {
      ExportStatus();
    }

    /// <summary>
    /// Static, so it can run without this window. The Yes result saves the full record, No saves
    /// the current XML snapshot, and any other result does nothing.
    /// </summary>
    public static void ExportStatus()
    {
      switch (MessageBoxQuestion.Show("Please select an Export type", "Record (Max: 20 MB)", "Snapshot (Max: 10 KB)"))
      {
        case MessageBoxResult.Yes:
          {
            try
            {
              Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
              dlg.Title = "Export System Record...";
              dlg.Filter = "dsmz files (*.dsmz)|*.dsmz"; // Filter files by extension
              
              // The yyyyMMddHHmmss format gives 14 digits, year first on a 24-hour clock, so names
              // sort in time order.
              dlg.FileName = "SystemMonitorRecord_" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:yyyyMMddHHmmss}", DateTime.Now);

              bool? result = dlg.ShowDialog(); // Show save file dialog box
              if (result == true) // Save document
              {
                Record.SaveRecord(dlg.FileName);
                MessageBox.Show("Recording Complete", "TELNENO", MessageBoxImage.Warning);
              }
            }
            catch (Exception exception) when (exception is XmlException || exception is System.IO.IOException || exception is UnauthorizedAccessException)
            {
              MessageBox.Show(exception.Message, "An error has occurred.", MessageBoxImage.Error);
              ErrorClass.GetInstance.Write(exception);
            }
            break;
          }
        case MessageBoxResult.No:
          {
            try
            {
              Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
              dlg.Title = "Export System Snapshot...";
              dlg.Filter = "dsmx files (*.dsmx)|*.dsmx"; // Filter files by extension

              dlg.FileName = "SystemMonitorSnapShot_" + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:yyyyMMddHHmmss}", DateTime.Now);

              bool? result = dlg.ShowDialog(); // Show save file dialog box
              if (result == true) // Save document
              {
                // A snapshot is DataManager's current XmlDocument, saved as it is.
                DataManager.Instance.XmlDocument.Save(dlg.FileName);
                MessageBox.Show("Snapshot Complete", "TELNENO", MessageBoxImage.Warning);
              }
            }
            catch (Exception exception) when (exception is XmlException || exception is System.IO.IOException || exception is UnauthorizedAccessException)
            {
              MessageBox.Show(exception.Message, "An error has occurred.", MessageBoxImage.Error);
              ErrorClass.GetInstance.Write(exception);
            }
            break;
          }
      }
    }

    private void m_oBtnHelp_Click(object sender, RoutedEventArgs e)
    {
      Help.Instance().Start();
    }

    /// <summary>
    /// For every table, Disconnect becomes true when the status is Error and false otherwise. The
    /// notification title follows the same state. Contains skips a title and message pair already
    /// shown, so several tables produce one popup. An empty panel shows nothing.
    /// </summary>
    private void ProcessNetworkError(GetErrorMessage oMessage)
    {
      Dispatcher.BeginInvoke(new Action(() =>
      {
        try
        {
          foreach (var oObject in wrapPanel1.Children)
          {
            if (oObject is GlobalControlDetailTable)
            {
              bool bState = oMessage.Status == GetErrorMessage.StatusType.Error;
              string sTitle = bState ? "An error has occured." : "The error is corrected.";
              if (!growlNotifications.Contains(sTitle, oMessage.Message))
                growlNotifications.AddNotification(new WPFGrowlNotification.Notification() { Title = sTitle, ImageUrl = "pack://application:,,,/syvoRix;component/Resources/telneno24.png", Message = oMessage.Message });
              ((GlobalControlDetailTable)oObject).Disconnect = bState;
            }
          }
        }
        catch (Exception ex)
        {
          ErrorClass.GetInstance.Write(ex);
        }
      }));
    }

    /// <summary>
    /// Lets the user pick a record file, switches the TCP client to simulation, closes all detail
    /// windows and plays the record. Progress events drive the progress bar, and the play button
    /// stays disabled until playback reports 100.
    /// </summary>
    private void m_btnRecordPlay_Click(object sender, RoutedEventArgs e)
    {
      Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

      // Set filter for file extension and default file extension 
      dlg.DefaultExt = ".dsmz";
      dlg.Filter = "Record Motion Files (*.dsmz)|*.dsmz";
      dlg.InitialDirectory = ErrorClass.GetInstance.GetDefaultPath();
      bool? oResult = dlg.ShowDialog();

      if (oResult == true)
      {
        CommunicationController.Instance.GetTcpClient.SimulationStart();
        CloseAllWindows();

        // Play Record File
        Record oRecord = new Record();
        oRecord.Progress += ProgressRecord;
        oRecord.ProgressInit += ProgressRecordInit;
        m_oProgress.Value = 0;
        // The current-position label starts from the text of the left label.
        m_oProgressNow.Content = m_oProgressLeft.Content;
        m_oGridProgress.Visibility = Visibility.Visible;
        m_btnRecordPlay.IsEnabled = false;

        oRecord.Start(dlg.FileName);
      }
    }

    void ProgressRecordInit(Record sender, TimeSpan oDuration)
    {
      // Unsubscribes first, so only the first duration report is shown.
      sender.ProgressInit -= ProgressRecordInit;
      Dispatcher.BeginInvoke(new Action(() =>
      {
        try
        {
          // The format gives minutes, seconds and hundredths; 65.25 seconds displays as
          // "01:05:25".
          m_oProgressRight.Content = oDuration.ToString("mm':'ss':'FF");
        }
        catch (Exception ex)
        {
          ErrorClass.GetInstance.Write(ex);
        }
      }));
    }

    void ProgressRecord(Record sender, double nValue, TimeSpan oDuration)
    {
      Dispatcher.BeginInvoke(new Action(() =>
      {
        try
        {
          // A value of 100 or more ends playback in the UI: the grid hides, the handler is
          // detached and the play button is enabled again. The final value is still written below.
          if (nValue >= 100.0)
          {
            m_oGridProgress.Visibility = Visibility.Collapsed;
            sender.Progress -= ProgressRecord;
            m_btnRecordPlay.IsEnabled = true;
          }
          m_oProgress.Value = nValue;
          m_oProgressNow.Content = oDuration.ToString("mm':'ss':'FF");
        }
        catch (Exception ex)
        {
          ErrorClass.GetInstance.Write(ex);
        }
      }));
    }

    /// <summary>
    /// Closes every detail window, then clears the dictionary and the panel and closes any
    /// connectic view.
    /// </summary>
    private void CloseAllWindows()
    {
      // The values are copied with ToList because each Close raises ClosingOpenWindows, which
      // removes entries from the dictionary during the loop.
      foreach (var oWindow in oDictOpenWindows
          .Select(openWindows => openWindows.Value)
          .ToList())
      {
        oWindow.Close();
      }
      oDictOpenWindows.Clear();
      wrapPanel1.Children.Clear();
      if (oGlobalConnecticView != null)
      {
        oGlobalConnecticView.Close();
      }
    }

  }
}
