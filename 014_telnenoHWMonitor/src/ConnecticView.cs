/*
 * Builds and keeps current a WPF TreeView of the hardware status hierarchy: communication units,
 * platforms, actuator control modules and actuators, each with a 20×20 status light and one child
 * row per active alarm. Activate loads the light images and subscribes to DataManager events. Each
 * status event is marshalled onto the UI thread, stores the new root node and builds a fresh,
 * detached tree, either for the whole root or only for the selected platform's branch. MergeNode
 * then folds that fresh tree into the displayed one by matching label text: existing items are
 * kept and only their light is updated, items that vanished are removed, and new ones are moved
 * in. Alarm colour climbs from an item to its ancestors through SetAlarmParent and is cleared
 * through RemoveAlarmParent, both guided by the InfoTree kept in each item's Tag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace telneno.HWMonitor
{
  public class ConnecticView : IDisposable
  {
    /// <summary>
    /// Per-item marker stored in TreeViewItem.Tag. IsAlertMaster marks a component item, or an
    /// ancestor, whose light has been switched to an alarm colour. IsAlert marks a leaf row that
    /// names a single alarm. The merge and alarm propagation code reads both flags.
    /// </summary>
    public class InfoTree
    {
      public InfoTree(bool bIsAlertMaster, bool bIsAlert)
      {
        IsAlertMaster = bIsAlertMaster;
        IsAlert = bIsAlert;
      }

      public bool IsAlertMaster { set; get; }
      public bool IsAlert { set; get; }
    }

    /// <summary>
    /// Font sizes and header offsets. HEADER2_SIZE is used for component labels and HEADER3_SIZE
    /// for alarm rows.
    /// </summary>
    private const double HEADER2_SIZE = 15;
    private const double HEADER3_SIZE = 12;
    private const double MARGIN1 = 20;
    private const double MARGIN2 = 120;
    private const double MARGIN3 = 80;

    /// <summary>
    /// Set only by the two-argument constructor. When the one-argument constructor is used it stays
    /// null, so the single-platform build yields an empty root.
    /// </summary>
    private readonly Platform oSelectedPlatform;
    /// <summary>
    /// When true, every light drawn on the next rebuild is the Black image instead of the
    /// component's own colour.
    /// </summary>
    private bool bDisconnect;
    /// <summary>
    /// Latest root from GlobalStatusChangedEvent. Rebuilds do nothing while it is null.
    /// </summary>
    private Root m_oRootNode;
    private System.Windows.Controls.TreeView m_oTreeView;

    /// <summary>
    /// Shared light images keyed by colour. SetAlarmParent also uses it in reverse, finding a
    /// colour from the image currently shown, which works only because every light reuses these
    /// same instances.
    /// </summary>
    private Dictionary<Component.eAlarmColor, System.Windows.Media.Imaging.BitmapImage> oDictBitmap;
    /// <summary>
    /// True builds every communication unit. False builds only the branch above and below
    /// oSelectedPlatform.
    /// </summary>
    private bool m_IsFullConnecticEnabled = true;

    /// <summary>
    /// No platform is selected here, so this view is meant for full mode.
    /// </summary>
    public ConnecticView(System.Windows.Controls.TreeView oTreeView)
    {
      this.InitTreeView(oTreeView);
    }

    public ConnecticView(Platform oSelectedPlatform, System.Windows.Controls.TreeView oTreeView)
    {
      this.oSelectedPlatform = oSelectedPlatform;
      this.InitTreeView(oTreeView);
    }

    public bool IsFullConnecticEnabled { get => m_IsFullConnecticEnabled; set => m_IsFullConnecticEnabled = value; }

    /// <summary>
    /// Switching this changes every light to or from Black on the next rebuild.
    /// </summary>
    public bool Disconnect
    {
      get => bDisconnect;
      set
      {
        // Only a real change asks DataManager to resend status, so setting the same value again
        // does not cause an extra refresh.
        if (bDisconnect == value)
        {
          return;
        }

        bDisconnect = value;
        DataManager.Instance.ResendStatusChanged();
      }
    }

    public void Dispose()
    {
      // Only the cached images are released. The event subscriptions are removed by Deactivate.
      if (oDictBitmap != null)
      {
        oDictBitmap.Clear();
      }
    }

    private void InitTreeView(System.Windows.Controls.TreeView oTreeView)
    {
      m_oTreeView = oTreeView;
    }

    /// <summary>
    /// This loads the four status lights once, decoded at 20×20. Each call to Activate reuses the
    /// same dictionary. The keys cover only Green, Red, Yellow and Black, so any other colour
    /// returned by GetAlarmColor would throw KeyNotFoundException.
    /// </summary>
    private void InitImage()
    {
      if (oDictBitmap != null)
      {
        return;
      }

      oDictBitmap = new Dictionary<Component.eAlarmColor, System.Windows.Media.Imaging.BitmapImage>();
      System.Windows.Media.Imaging.BitmapImage oImage = new System.Windows.Media.Imaging.BitmapImage();
      oImage.BeginInit();
      oImage.UriSource = new Uri(@"Resources/StatusLight_Green.PNG", UriKind.RelativeOrAbsolute);
      oImage.DecodePixelWidth = 20;
      oImage.DecodePixelHeight = 20;
      oImage.EndInit();
      oDictBitmap.Add(Component.eAlarmColor.Green, oImage);

      System.Windows.Media.Imaging.BitmapImage oImageRed = new System.Windows.Media.Imaging.BitmapImage();
      oImageRed.BeginInit();
      oImageRed.UriSource = new Uri(@"Resources/StatusLight_Red.PNG", UriKind.RelativeOrAbsolute);
      oImageRed.DecodePixelWidth = 20;
      oImageRed.DecodePixelHeight = 20;
      oImageRed.EndInit();
      oDictBitmap.Add(Component.eAlarmColor.Red, oImageRed);

      System.Windows.Media.Imaging.BitmapImage oImageYellow = new System.Windows.Media.Imaging.BitmapImage();
      oImageYellow.BeginInit();
      oImageYellow.UriSource = new Uri(@"Resources/StatusLight_Yellow.PNG", UriKind.RelativeOrAbsolute);
      oImageYellow.DecodePixelWidth = 20;
      oImageYellow.DecodePixelHeight = 20;
      oImageYellow.EndInit();
      oDictBitmap.Add(Component.eAlarmColor.Yellow, oImageYellow);

      System.Windows.Media.Imaging.BitmapImage oImageOff = new System.Windows.Media.Imaging.BitmapImage();
      oImageOff.BeginInit();
      oImageOff.UriSource = new Uri(@"Resources/StatusLight_OFF.PNG", UriKind.RelativeOrAbsolute);
      oImageOff.DecodePixelWidth = 20;
      oImageOff.DecodePixelHeight = 20;
      oImageOff.EndInit();
      oDictBitmap.Add(Component.eAlarmColor.Black, oImageOff);
    }

    public void Activate()
    {
      // Images must be loaded before subscribing, because every handler path indexes oDictBitmap.
      // The subscriptions are made before ResendStatusChanged is requested.
      InitImage();
      CommunicationController.RealTimePeriodicStatusEnabled = false;
      DataManager.GlobalStatusChangedEvent += DataManager_GlobalStatusChangedEvent;
      DataManager.NodeRemovedEvent += DataManager_NodeRemovedEvent;
      DataManager.Instance.ResendStatusChanged();
    }

    public void Deactivate()
    {
      DataManager.GlobalStatusChangedEvent -= DataManager_GlobalStatusChangedEvent;
      DataManager.NodeRemovedEvent -= DataManager_NodeRemovedEvent;
    }

    private void DataManager_GlobalStatusChangedEvent(object sender, GlobalStatusChangedEventArgs e)
    {
      // Status may arrive off the UI thread. BeginInvoke queues the work on the dispatcher because
      // tree items may only be touched there.
      System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
      {
        try
        {
          // A RootNode that is not a Root fails the cast, and the failure is logged instead of
          // thrown.
          m_oRootNode = (Root)e.RootNode;
          UpdateTreeView();
        }
        catch (Exception oException)
        {
          ErrorClass.GetInstance.Write(oException);
        }
      }));
    }

    private void DataManager_NodeRemovedEvent(object sender, EventArgs e)
    {
      System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
      {
        try
        {
          // Clearing everything makes the next MergeNode see an empty view and add the freshly
          // built root whole.
          this.m_oTreeView.Items.Clear();
        }
        catch (Exception oException)
        {
          ErrorClass.GetInstance.Write(oException);
        }
      }));
    }

    /// <summary>
    /// The root item's header panel has no children. That empty header is what stops the upward
    /// climb in SetAlarmParent (its Count check fails), and SearchNode is never applied to the root
    /// itself.
    /// </summary>
    private static System.Windows.Controls.TreeViewItem createRootItem()
    {
      System.Windows.Controls.TreeViewItem oTreeItemRoot = new System.Windows.Controls.TreeViewItem();
      oTreeItemRoot.Name = "Root";

      System.Windows.Controls.StackPanel panel = new System.Windows.Controls.StackPanel();
      panel.Orientation = System.Windows.Controls.Orientation.Horizontal;
      panel.SetHorizontalOffset(MARGIN1);
      oTreeItemRoot.Header = panel;
      oTreeItemRoot.Tag = new InfoTree(false, false);

      return oTreeItemRoot;
    }

    private void SetAlarmParent(System.Windows.Controls.TreeViewItem parentItem, Component.eAlarmColor oStatus)
    {
      // Expects the standard item header: image at index 0 and label at index 1. Any other shape,
      // such as the root's empty panel, ends the recursion.
      var header = (System.Windows.Controls.StackPanel)parentItem.Header;

      if (header.Children.Count != 2)
      {
        return;
      }

      // A milder colour does not cover a more severe one already shown, as when a yellow alarm
      // follows a red one under the same parent.
      Component.eAlarmColor eShown = oDictBitmap.FirstOrDefault(o => o.Value == ((System.Windows.Controls.Image)header.Children[0]).Source).Key;
      header.Children.RemoveAt(0);
      System.Windows.Controls.Image oImage = new System.Windows.Controls.Image();
      oImage.Source = oDictBitmap[eShown > oStatus ? eShown : oStatus];
      header.Children.Insert(0, oImage);
      ((InfoTree)parentItem.Tag).IsAlertMaster = true;

      // Climbs one level per call. For a tree of unit, platform, ACM and actuator, an actuator
      // alarm repaints the actuator, ACM, platform and unit, then stops at the root.
      if (parentItem.Parent != null)
      {
        SetAlarmParent((System.Windows.Controls.TreeViewItem)parentItem.Parent, oStatus);
      }
    }

    /// <summary>
    /// Clears an ancestor's alarm light back to Green only once none of its direct children is
    /// still marked IsAlertMaster, then repeats the check one level up.
    /// </summary>
    private void RemoveAlarmParent(System.Windows.Controls.TreeViewItem parentItem)
    {
      // The root's Tag has IsAlertMaster false, so the climb always stops there at the latest.
      if (parentItem.Tag == null || !((InfoTree)parentItem.Tag).IsAlertMaster)
      {
        return;
      }

      // Alarm rows carry IsAlert rather than IsAlertMaster, so only component children keep a
      // parent lit here.
      if (parentItem.Items.Cast<System.Windows.Controls.TreeViewItem>().Any(oItem => oItem.Tag != null && ((InfoTree)oItem.Tag).IsAlertMaster))
      {
        return;
      }

      var header = (System.Windows.Controls.StackPanel)parentItem.Header;

      if (header.Children.Count == 2)
      {
        header.Children.RemoveAt(0);
        System.Windows.Controls.Image oImage = new System.Windows.Controls.Image();
        oImage.Source = oDictBitmap[Component.eAlarmColor.Green];
        header.Children.Insert(0, oImage);
        ((InfoTree)parentItem.Tag).IsAlertMaster = false;

        if (parentItem.Parent != null)
        {
          RemoveAlarmParent((System.Windows.Controls.TreeViewItem)parentItem.Parent);
        }
      }
    }

    /// <summary>
    /// Every component item's header is a horizontal panel holding the image and then the label.
    /// SearchNode, SetAlarmParent and both MergeNode overloads index Children[0] and Children[1] on
    /// that layout.
    /// </summary>
    private System.Windows.Controls.TreeViewItem addItem(System.Windows.Controls.TreeViewItem parentItem, Component componentObject, System.Windows.Controls.Image image, System.Windows.Controls.Label label)
    {
      System.Windows.Controls.TreeViewItem itemTreeView = new System.Windows.Controls.TreeViewItem();

      System.Windows.Controls.StackPanel panel = new System.Windows.Controls.StackPanel();
      panel.Orientation = System.Windows.Controls.Orientation.Horizontal;
      panel.Children.Add(image);
      panel.Children.Add(label);

      itemTreeView.Header = panel;
      itemTreeView.IsExpanded = true;
      itemTreeView.Tag = new InfoTree(false, false);

      // The item is attached before its alarms are added so that SetAlarmParent can reach the
      // ancestors through Parent.
      parentItem.Items.Add(itemTreeView);

      // Alarm rows become children of the item itself. Child components are added after this
      // returns, so alarm rows come first.
      AddItemAlarms(itemTreeView, componentObject);

      return itemTreeView;
    }

    /// <summary>
    /// Marks the item as an alarm source when any alarm value is true. It then lights the item and
    /// its ancestors and adds one row per active alarm.
    /// </summary>
    private void AddItemAlarms(System.Windows.Controls.TreeViewItem item, Component componentObject)
    {
      bool bChildAlertStatus = false;

      // This loop only detects whether at least one active alarm exists. For example, alarms
      // {A=false, B=true} give true.
      foreach (Alarm alarm in componentObject.Alarms.Where(alarm => alarm.Value))
      {
        bChildAlertStatus = true;
      }

      ((InfoTree)item.Tag).IsAlertMaster = bChildAlertStatus;

      if (bChildAlertStatus)
      {
        var panel = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        panel.SetHorizontalOffset(MARGIN2);

        System.Windows.Controls.Image oImage = new System.Windows.Controls.Image();

        // While disconnected, the propagated colour is Black. Otherwise it is the component's own
        // alarm colour, which must be one of the four cached keys.
        if (bDisconnect)
        {
          oImage.Source = oDictBitmap[Component.eAlarmColor.Black];
          SetAlarmParent(item, Component.eAlarmColor.Black);
        }
        else
        {
          Component.eAlarmColor eStatus = componentObject.GetAlarmColor();
          oImage.Source = oDictBitmap[eStatus];
          SetAlarmParent(item, eStatus);
        }

        // Opaque grey text, shared by all alarm rows of this item.
        System.Windows.Media.SolidColorBrush mySolidColorBrush = new System.Windows.Media.SolidColorBrush { Color = System.Windows.Media.Color.FromArgb(255, 121, 121, 121) };

        // Rows are added in the order of the Alarms collection, using each alarm's Name as the
        // label.
        foreach (var oAlarm in componentObject.Alarms.Where(alarm => alarm.Value))
        {
          item.Items.Add(AddAlarmItem(mySolidColorBrush, oAlarm.Name));
        }
      }
    }

    /// <summary>
    /// Builds a leaf row for one alarm. The row light is Red regardless of the component's colour,
    /// or Black when disconnected.
    /// </summary>
    private System.Windows.Controls.TreeViewItem AddAlarmItem(System.Windows.Media.SolidColorBrush mySolidColorBrush, string sAlarmName)
    {
      System.Windows.Controls.TreeViewItem itemAlarm = new System.Windows.Controls.TreeViewItem();
      var panel = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
      panel.SetHorizontalOffset(MARGIN3);

      System.Windows.Controls.Image imageAlarm = new System.Windows.Controls.Image();
      imageAlarm.Source = bDisconnect ? oDictBitmap[Component.eAlarmColor.Black] : oDictBitmap[Component.eAlarmColor.Red];

      System.Windows.Controls.Label labelValue = new System.Windows.Controls.Label();
      labelValue.Content = string.Format(CultureInfo.InvariantCulture, "{0}", sAlarmName);
      labelValue.FontSize = HEADER3_SIZE;
      labelValue.Foreground = mySolidColorBrush;

      panel.Children.Add(imageAlarm);
      panel.Children.Add(labelValue);

      itemAlarm.Header = panel;
      itemAlarm.IsExpanded = true;
      // IsAlert true lets the merge place this row among the other alarm rows at the top of its
      // parent.
      itemAlarm.Tag = new InfoTree(false, true);

      return itemAlarm;
    }

    /// <summary>
    /// The parent is expanded so that new children are visible. The label text also becomes the key
    /// SearchNode uses to match this unit across rebuilds.
    /// </summary>
    private System.Windows.Controls.TreeViewItem addComUnitItem(System.Windows.Controls.TreeViewItem parentItem, CommunicationUnit comUnitObject)
    {
      System.Windows.Controls.Image comUnitImage = new System.Windows.Controls.Image();
      comUnitImage.Source = bDisconnect ? oDictBitmap[Component.eAlarmColor.Black] : oDictBitmap[comUnitObject.GetAlarmColor()];

      System.Windows.Controls.Label labelCU = new System.Windows.Controls.Label();
      // The name and type together form the unit's identity in the merge. Two units with identical
      // name and type would match the same displayed item.
      labelCU.Content = string.Format(CultureInfo.InvariantCulture, "Motion Player: {0}, Type: {1}", comUnitObject.Name, comUnitObject.TypeName);
      labelCU.FontSize = HEADER2_SIZE;

      System.Windows.Media.SolidColorBrush mySolidColorBrush = new System.Windows.Media.SolidColorBrush();
      mySolidColorBrush.Color = System.Windows.Media.Color.FromArgb(255, 121, 121, 121);
      labelCU.Foreground = mySolidColorBrush;

      parentItem.IsExpanded = true;

      return addItem(parentItem, comUnitObject, comUnitImage, labelCU);
    }

    /// <summary>
    /// A platform is identified in the merge by its Index only, through the label "Platform Index:
    /// n".
    /// </summary>
    private System.Windows.Controls.TreeViewItem addPlatformItem(System.Windows.Controls.TreeViewItem parentItem, Platform platformObject)
    {
      System.Windows.Controls.Image platformImage = new System.Windows.Controls.Image();
      platformImage.Source = bDisconnect ? oDictBitmap[Component.eAlarmColor.Black] : oDictBitmap[platformObject.GetAlarmColor()];

      System.Windows.Controls.Label labelCU = new System.Windows.Controls.Label();
      labelCU.Content = string.Format(CultureInfo.InvariantCulture, "Platform Index: {0}", platformObject.Index);
      labelCU.FontSize = HEADER2_SIZE;

      System.Windows.Media.SolidColorBrush mySolidColorBrush = new System.Windows.Media.SolidColorBrush();
      mySolidColorBrush.Color = System.Windows.Media.Color.FromArgb(255, 121, 121, 121);
      labelCU.Foreground = mySolidColorBrush;

      parentItem.IsExpanded = true;

      System.Windows.Controls.TreeViewItem p = addItem(parentItem, platformObject, platformImage, labelCU);

      // An undefined configuration is shown as a synthetic "Platform Undefined" alarm row. It
      // forces Red up to the unit even when the platform has no real active alarms.
      if (platformObject.GetConfiguration == Platform.EConfiguration.eUnDefined)
      {
        ((InfoTree)p.Tag).IsAlertMaster = true;
        p.Items.Add(AddAlarmItem(mySolidColorBrush, "Platform Undefined"));
        SetAlarmParent(p, Component.eAlarmColor.Red);
      }
      return p;
    }

    /// <summary>
    /// The label combines index, type and, when present, serial. For example, index 2 with a blank
    /// Id gives "Interface Index: 2, Type: T" with no serial part.
    /// </summary>
    private System.Windows.Controls.TreeViewItem addACMItem(System.Windows.Controls.TreeViewItem parentItem, ActuatorControlModule ACMObject)
    {
      System.Windows.Controls.Image acmImage = new System.Windows.Controls.Image();
      acmImage.Source = bDisconnect ? oDictBitmap[Component.eAlarmColor.Black] : oDictBitmap[ACMObject.GetAlarmColor()];

      System.Windows.Controls.Label labelACM = new System.Windows.Controls.Label();
      labelACM.Content = string.Format(CultureInfo.InvariantCulture, "Interface Index: {0}, Type: {1}", ACMObject.Index, ACMObject.TypeName);
      // A null, empty or whitespace-only Id leaves the serial out, so that ACM's label differs
      // from the same ACM with a serial.
      if (!string.IsNullOrWhiteSpace(ACMObject.Id))
      {
        labelACM.Content += string.Format(CultureInfo.InvariantCulture, ", Serial: {0}", ACMObject.Id);
      }
      labelACM.FontSize = HEADER2_SIZE;

      System.Windows.Media.SolidColorBrush mySolidColorBrush = new System.Windows.Media.SolidColorBrush();
      mySolidColorBrush.Color = System.Windows.Media.Color.FromArgb(255, 121, 121, 121);
      labelACM.Foreground = mySolidColorBrush;

      parentItem.IsExpanded = true;

      return addItem(parentItem, ACMObject, acmImage, labelACM);
    }

    /// <summary>
    /// Actuators are leaves apart from their alarm rows, so nothing is returned.
    /// </summary>
    private void addActuatorItem(System.Windows.Controls.TreeViewItem parentItem, Actuator actuatorObject)
    {
      System.Windows.Controls.Image actuatorImage = new System.Windows.Controls.Image();

      if (bDisconnect)
      {
        actuatorImage.Source = oDictBitmap[Component.eAlarmColor.Black];
      }
      else
      {
        actuatorImage.Source = oDictBitmap[actuatorObject.GetAlarmColor()];
      }

      System.Windows.Controls.Label labelActuator = new System.Windows.Controls.Label();
      // An IndexMotion of -1 drops the location prefix. Otherwise the Location's text is put in
      // front, as "{Location} Actuator (type), Index: n".
      if (actuatorObject.Location.IndexMotion == -1)
      {
        labelActuator.Content = string.Format(CultureInfo.InvariantCulture, "Actuator ({0}), Index: {1}", actuatorObject.TypeName, actuatorObject.Index);
      }
      else
      {
        labelActuator.Content = string.Format(CultureInfo.InvariantCulture, "{0} Actuator ({1}), Index: {2}", actuatorObject.Location, actuatorObject.TypeName, actuatorObject.Index);
      }

      labelActuator.FontSize = HEADER2_SIZE;
      System.Windows.Media.SolidColorBrush mySolidColorBrushActuator = new System.Windows.Media.SolidColorBrush();
      mySolidColorBrushActuator.Color = System.Windows.Media.Color.FromArgb(255, 121, 121, 121);
      labelActuator.Foreground = mySolidColorBrushActuator;

      parentItem.IsExpanded = true;

      addItem(parentItem, actuatorObject, actuatorImage, labelActuator);
    }

    /// <summary>
    /// Already on the dispatcher when called from the status handler. This queues the rebuild as a
    /// further dispatcher operation and logs whatever escapes the retry logic.
    /// </summary>
    private void UpdateTreeView()
    {
      System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
      {
        try
        {
          if (IsFullConnecticEnabled)
          {
            UpdateTreeViewFull(0);
          }
          else
          {
            UpdateTreeViewNotFull(0);
          }
        }
        catch (Exception e)
        {
          ErrorClass.GetInstance.Write(e);
        }
      }));
    }

    /// <summary>
    /// Builds only the unit and the platform that hold oSelectedPlatform, together with the
    /// platform's non-virtual ACMs and actuators, then merges the result into the view.
    /// </summary>
    private void UpdateTreeViewNotFull(int nRetry)
    {
      try
      {
        // Although the branch comes from oSelectedPlatform, nothing is built until a status event
        // has supplied a root.
        if (m_oRootNode != null)
        {
          System.Windows.Controls.TreeViewItem oTreeItemRoot = createRootItem();
          var oPlatform = this.oSelectedPlatform;
          // A platform with no parent results in an empty root. Merging that removes every
          // displayed unit.
          if (oPlatform != null && oPlatform.Parent != null)
          {
            var oCompUnit = oPlatform.Parent as CommunicationUnit;
            if (!oCompUnit.IsVirtual)
            {
              var p = addComUnitItem(oTreeItemRoot, oCompUnit);
              
              if (!oPlatform.IsVirtual)
              {
                var ff = addPlatformItem(p, oPlatform);
                foreach (ActuatorControlModule oAcm in oPlatform.Children.ToList().Cast<ActuatorControlModule>().Where(oAcm => !oAcm.IsVirtual))
                {
                  var a = addACMItem(ff, oAcm);

                  foreach (var oActuator in oAcm.Children.ToList().Cast<Actuator>().Where(oActuator => !oActuator.IsVirtual))
                  {
                    addActuatorItem(a, oActuator);
                  }
                }
              }
            }
          }

          // Merging runs only after the whole detached tree is built. A failed attempt therefore
          // leaves the view untouched.
          MergeNode(m_oTreeView, oTreeItemRoot);
        }
      }
      catch (InvalidOperationException e)
      {
        // Each retry starts again from a fresh root. nRetry values 0, 1 and 2 retry, so there are
        // at most four attempts in total.
        if (nRetry < 3)
        {
          UpdateTreeViewNotFull(nRetry + 1);
        }
        else
        {
          // After the fourth failure the error is rethrown as a plain Exception, which
          // UpdateTreeView catches and logs.
          throw new Exception(e.Message, e);
        }
      }
    }

    /// <summary>
    /// Builds every non-virtual unit, platform, ACM and actuator under m_oRootNode into a detached
    /// tree, then merges it into the view.
    /// </summary>
    private void UpdateTreeViewFull(int nRetry)
    {
      try
      {
        if (m_oRootNode != null)
        {
          System.Windows.Controls.TreeViewItem oTreeItemRoot = createRootItem();
          // Each Children list is copied with ToList before it is walked. The casts assume each
          // level holds only the expected component type.
          foreach (CommunicationUnit oCompUnit in m_oRootNode.Children.ToList().Cast<CommunicationUnit>().Where(oComUnit => !oComUnit.IsVirtual))
          {
            var p = addComUnitItem(oTreeItemRoot, oCompUnit);

            foreach (Platform oPlatform in oCompUnit.Children.ToList().Cast<Platform>().Where(oPlatform => !oPlatform.IsVirtual))
            {
              var p2 = addPlatformItem(p, oPlatform);

              foreach (ActuatorControlModule oAcm in oPlatform.Children.ToList().Cast<ActuatorControlModule>().Where(oAcm => !oAcm.IsVirtual))
              {
                var a = addACMItem(p2, oAcm);

                foreach (var oActuator in oAcm.Children.ToList().Cast<Actuator>().Where(oActuator => !oActuator.IsVirtual))
                {
                  addActuatorItem(a, oActuator);
                }
              }
            }
          }

          MergeNode(m_oTreeView, oTreeItemRoot);
        }
      }
      catch (InvalidOperationException)
      {
        // As in the single-platform build, there are up to four attempts. After the last one the
        // exception is not rethrown, so the displayed tree keeps its previous state.
        if (nRetry < 3)
        {
          UpdateTreeViewFull(nRetry + 1);
        }
      }
    }

    /// <summary>
    /// Finds the first direct child whose label (header index 1) has the same ToString text as the
    /// given element. For a WPF Label this text includes its content, so matching is by label text.
    /// </summary>
    private static System.Windows.Controls.TreeViewItem SearchNode(System.Windows.UIElement oItemValue, System.Windows.Controls.TreeViewItem oTreeViewNode)
    {
      return oTreeViewNode.Items.Cast<System.Windows.Controls.TreeViewItem>().FirstOrDefault(oItem => ((System.Windows.Controls.StackPanel)oItem.Header).Children[1].ToString() == oItemValue.ToString());
    }

    /// <summary>
    /// Unlike the instance overload, this one never changes alarm lights at the top level.
    /// </summary>
    private static void ClearMergeNode(System.Windows.Controls.TreeView m_oTreeView, System.Windows.Controls.TreeViewItem rootItem)
    {
      // This looks at the children of the single top item and removes the unmatched ones from it.
      // ToList takes a snapshot first, so the foreach does not walk a collection while it is being
      // changed.
      foreach (var n in ((System.Windows.Controls.TreeViewItem)m_oTreeView.Items[0]).Items.Cast<System.Windows.Controls.TreeViewItem>().Select(oTreeViewItem => new { oTreeViewItem, Value = ((System.Windows.Controls.StackPanel)oTreeViewItem.Header).Children[1] }).Where(e => SearchNode(e.Value, rootItem) == null).Select(e => e.oTreeViewItem).ToList())
      {
        ((System.Windows.Controls.TreeViewItem)m_oTreeView.Items[0]).Items.Remove(n);
      }
    }

    /// <summary>
    /// Removes the children of a displayed item that no longer appear in the new build. If any were
    /// removed while connected, it tries to turn the item's light back to Green.
    /// </summary>
    private void ClearMergeNode(System.Windows.Controls.TreeViewItem oTreeViewItem, System.Windows.Controls.TreeViewItem rootItem)
    {
      var concernedTreeViewItems = oTreeViewItem.Items.Cast<System.Windows.Controls.TreeViewItem>().Select(oTreeViewItemNode => new { oTreeViewItemNode, oItemValue = ((System.Windows.Controls.StackPanel)oTreeViewItemNode.Header).Children[1] }).Where(e => SearchNode(e.oItemValue, rootItem) == null).Select(e => e.oTreeViewItemNode).ToList();
      // When nothing is removed, the lights are left as they are.
      if (concernedTreeViewItems.Count > 0)
      {
        foreach (var node in concernedTreeViewItems)
        {
          oTreeViewItem.Items.Remove(node);
        }

        // While disconnected all lights are Black, so no Green reset is attempted.
        if (!bDisconnect)
        {
          RemoveAlarmParent(oTreeViewItem);
        }
      }
    }

    /// <summary>
    /// This top-level overload works on the single root item at Items[0] and recurses through the
    /// TreeViewItem overload below it.
    /// </summary>
    private void MergeNode(System.Windows.Controls.TreeView m_oTreeView, System.Windows.Controls.TreeViewItem rootItem)
    {
      // The first build, or the first after NodeRemovedEvent cleared the view, adds the whole new
      // root as it is.
      if (m_oTreeView.Items.Count == 0)
      {
        m_oTreeView.Items.Add(rootItem);
      }
      else
      {
        // Stale items are removed before new ones are matched, so they cannot be found by
        // SearchNode below.
        ClearMergeNode(m_oTreeView, rootItem);

        // The foreach walks rootItem.Items, and moving content into a fresh item instead of
        // re-parenting the source leaves this collection unchanged while it is being walked.
        foreach (System.Windows.Controls.TreeViewItem oItemSource in rootItem.Items)
        {
          var _oHeader = (System.Windows.Controls.StackPanel)oItemSource.Header;
          System.Windows.Controls.TreeViewItem itemFind = SearchNode(_oHeader.Children[1], (System.Windows.Controls.TreeViewItem)m_oTreeView.Items[0]);

          // No displayed item has this label, so the item is new. It is added under the displayed
          // root, which is then fully expanded.
          if (itemFind == null)
          {
            // oItemSource belongs to rootItem, and a TreeViewItem can only have one logical
            // parent. So its header, Tag and children are moved onto a new item attached to the
            // view, and the source item keeps a null Header.
            if (oItemSource.Parent != null)
            {
              System.Windows.Controls.TreeViewItem foo = new System.Windows.Controls.TreeViewItem();
              var info = (System.Windows.Controls.StackPanel)oItemSource.Header;

              oItemSource.Header = null;
              foo.Header = info;
              foo.Tag = oItemSource.Tag;
              foreach (var oChild in oItemSource.Items.Cast<System.Windows.Controls.TreeViewItem>().ToList()) { oItemSource.Items.Remove(oChild); foo.Items.Add(oChild); }

              ((System.Windows.Controls.TreeViewItem)m_oTreeView.Items[0]).Items.Add(foo);
            }
            else
            {
              ((System.Windows.Controls.TreeViewItem)m_oTreeView.Items[0]).Items.Add(oItemSource);
            }
            ((System.Windows.Controls.TreeViewItem)m_oTreeView.Items[0]).ExpandSubtree();
          }
          else
          {
            ((System.Windows.Controls.Image)((System.Windows.Controls.StackPanel)itemFind.Header).Children[0]).Source = ((System.Windows.Controls.Image)_oHeader.Children[0]).Source;
            // A matched item keeps its identity in the view. Only the light image is copied
            // across, and its children are then merged recursively.
            MergeNode(itemFind, oItemSource);
          }
        }
      }
    }

    /// <summary>
    /// Same matching as the top-level overload, one level down. It also places new alarm rows and
    /// relights ancestors when a new alarm source appears.
    /// </summary>
    private void MergeNode(System.Windows.Controls.TreeViewItem oTreeViewItem, System.Windows.Controls.TreeViewItem rootItem)
    {
      // For example, a displayed ACM with actuators 1 and 2, merged with a build holding only 1,
      // loses actuator 2 here before 1 is matched.
      ClearMergeNode(oTreeViewItem, rootItem);

      foreach (System.Windows.Controls.TreeViewItem oItemSource in rootItem.Items)
      {
        var _oHeader = (System.Windows.Controls.StackPanel)oItemSource.Header;
        System.Windows.Controls.TreeViewItem itemFind = SearchNode(_oHeader.Children[1], oTreeViewItem);

        if (itemFind == null)
        {
          if (oItemSource.Parent != null)
          {
            System.Windows.Controls.TreeViewItem foo = new System.Windows.Controls.TreeViewItem();
            var info = (System.Windows.Controls.StackPanel)oItemSource.Header;
            oItemSource.Header = null;
            foo.Header = info;
            foo.Tag = oItemSource.Tag;
            foreach (var oChild in oItemSource.Items.Cast<System.Windows.Controls.TreeViewItem>().ToList()) { oItemSource.Items.Remove(oChild); foo.Items.Add(oChild); }

            // The header, Tag and children are moved here. The Tag decides where to place the new
            // item and whether to light its ancestors.
            InfoTree oTreeViewItemTag = (InfoTree)oItemSource.Tag;
            if (oTreeViewItemTag != null)
            {
              if (oTreeViewItemTag.IsAlert)
              {
                oTreeViewItem.Items.Insert(GetLastAlertIndex(oTreeViewItem), foo);
              }
              else
              {
                oTreeViewItem.Items.Add(foo);
              }

              if (oTreeViewItemTag.IsAlertMaster)
              {
                // A new alarm source repaints this parent and its ancestors Red, or Black when
                // disconnected, even when the component's own colour is different.
                SetAlarmParent(oTreeViewItem, bDisconnect ? Component.eAlarmColor.Black : Component.eAlarmColor.Red);
              }
            }
          }
          else
          {
            oTreeViewItem.Items.Add(oItemSource);
          }
          oTreeViewItem.ExpandSubtree();
        }
        else
        {
          ((System.Windows.Controls.Image)((System.Windows.Controls.StackPanel)itemFind.Header).Children[0]).Source = ((System.Windows.Controls.Image)_oHeader.Children[0]).Source;
          MergeNode(itemFind, oItemSource);
        }
      }
    }

    /// <summary>
    /// Returns the index of the first child that is not an alarm row, so a new alarm row is
    /// inserted after the existing ones. For children [alarmA, alarmB, actuator] the result is 2.
    /// </summary>
    private static int GetLastAlertIndex(System.Windows.Controls.TreeViewItem oItem)
    {
      for (int i = 0; i < oItem.Items.Count; i++)
      {
        System.Windows.Controls.TreeViewItem item = (System.Windows.Controls.TreeViewItem)oItem.Items[i];
        // A child with no Tag counts as a non-alarm, which ends the alarm block.
        if (item.Tag == null || !((InfoTree)item.Tag).IsAlert)
        {
          return i;
        }
      }
      // Both an empty item and one with only alarm rows return 0. In those cases the new row goes
      // first.
      return 0;
    }

    /// <summary>
    /// Saves DataManager's current XML document to a file chosen through a save dialog.
    /// </summary>
    public static void ExportStatus()
    {
      try
      {
        Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
        dlg.Title = "Export System Information...";
        dlg.Filter = @"xml files (*.xml)|*.xml";
        // The default name ends with a 14-digit local timestamp (year through seconds), formatted
        // with the invariant culture.
        dlg.FileName = @"SystemMonitorReport_" + string.Format(CultureInfo.InvariantCulture, "{0:yyyyMMddHHmmss}", DateTime.Now);

        // Saving happens only when the dialog returns true. Cancelling writes nothing.
        if (dlg.ShowDialog().Value)
        {
          DataManager.Instance.XmlDocument.Save(dlg.FileName);
        }
      }
      catch (System.Xml.XmlException oException)
      {
        // Only XmlException is caught here. It is shown to the user and also logged.
        MessageBox.Show(oException.Message, "An error has occurred.", System.Windows.MessageBoxImage.Error);
        ErrorClass.GetInstance.Write(oException);
      }
    }
  }
}
