/*
 * Drives a live 3D view of a motion platform in a HelixToolkit viewport, plus optional
 * per-actuator value boxes on the tab's canvas. Activate starts a BackgroundWorker. When the
 * platform configuration is undefined, it shows a message label and polls once a second until the
 * configuration becomes known; it then builds the scene on the UI dispatcher and enters a 100 ms
 * loop. Each pass reads actuator positions under a lock on the platform, fills in missing corners
 * from the configuration with a plane fit, and queues the redraw of the tilted plane, alarm states
 * and light on the dispatcher. The worker and the UI share bRunThread, m_bIsViewport3DInitialized
 * and m_eConfiguration. Deactivate clears bRunThread to end the loop, and queued redraws check it
 * again before touching the scene.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Dispose empties the viewport's children and lights through Clear, but it leaves the value
    /// boxes on the tab canvas in place.
    /// </summary>
    public class Overview : IDisposable
    {
        /// <summary>
        /// Pause in milliseconds between passes of the Run loop.
        /// </summary>
        private const short REFRESH_RATE = 100;
        /// <summary>
        /// Pause in milliseconds between configuration checks while RunUndefined waits.
        /// </summary>
        private const int UNDEFINED_REFRESH_RATE = 1000;
        private readonly bool bShowBoxOverview;
        /// <summary>
        /// 3D actuators keyed by Actuator.Index. SetAlarmFromHardware looks them up here, so
        /// actuators left out of this collection, such as the TypeId 2 ones, never get an alarm
        /// state.
        /// </summary>
        protected readonly Dictionary<int, Actuator3D> m_oActuator3DCollection;
        /// <summary>
        /// Value boxes shown on the tab canvas; Clear does not empty this list.
        /// </summary>
        private readonly List<ActuatorOverview> oListActuatorOverview = new List<ActuatorOverview>();
        /// <summary>
        /// Axis labels keyed by a unit direction, (0,0,-1) for Front and (0,0,1) for Back, so
        /// Switch can find and move them.
        /// </summary>
        private readonly Dictionary<Point3D, TextVisual3D> m_oListText = new Dictionary<Point3D, TextVisual3D>();
        private readonly TabItem m_oTabItem;
        private readonly HelixViewport3D m_oViewport3D;
        /// <summary>
        /// Single light visual reused by Light, which removes it before adding it again.
        /// </summary>
        private readonly ModelVisual3D oLight = new ModelVisual3D();
        private readonly Platform oSelectedPlatform;
        protected bool bDisconnect;
        /// <summary>
        /// Read by the worker loop and by queued dispatcher calls; false ends both loops and makes
        /// pending redraws return early.
        /// </summary>
        protected bool bRunThread = true;
        private Plane3DModel currentPlane3D;
        /// <summary>
        /// True when the view is seen from the other end: the camera, light direction, Front and
        /// Back labels and box columns are all mirrored.
        /// </summary>
        private bool isSwitch;
        /// <summary>
        /// Set only at the end of CreateViewport3D and reset by Clear. While it is false, Run skips
        /// drawing and Switch only stores its flag.
        /// </summary>
        private bool m_bIsViewport3DInitialized;
        private Platform.EConfiguration m_eConfiguration;
        private BackgroundWorker oBackgroundWorker;
        private Label oLabelUndefined;
        /// <summary>
        /// Name of the field shown in every value box. Null means none is selected, and the boxes
        /// are then only repositioned.
        /// </summary>
        private string sFieldNameSelected;

        /// <summary>
        /// Only stores its arguments; nothing is drawn until Activate.
        /// </summary>
        public Overview(Platform oSelectedPlatform, TabItem m_oTabItem, HelixViewport3D oViewport3D, bool bShowBoxOverview)
        {
            this.oSelectedPlatform = oSelectedPlatform;
            m_oViewport3D = oViewport3D;
            this.m_oTabItem = m_oTabItem;
            m_oActuator3DCollection = new Dictionary<int, Actuator3D>();
            this.bShowBoxOverview = bShowBoxOverview;
        }

        public bool Disconnect
        {
            get { return bDisconnect; }
            set
            {
                // Relights only when the value changes. The field is written first because Light
                // reads bDisconnect to pick a dark gray or a white light.
                if (bDisconnect != value)
                {
                    bDisconnect = value;
                    Light(oSelectedPlatform.GetConfiguration != Platform.EConfiguration.eUnDefined);
                }
            }
        }

        public void Dispose()
        {
            Clear();
        }

        public virtual void Activate()
        {
            // Force "Real Time Status" communication
            CommunicationController.RealTimePeriodicStatusEnabled = true;

            // Reset here because Deactivate clears it, and a new worker would otherwise stop at
            // once.
            bRunThread = true;

            m_eConfiguration = oSelectedPlatform.GetConfiguration;
            // A new worker is made per activation. CancelAsync in Deactivate only raises a flag
            // that the loops here do not read, so bRunThread is what ends them.
            oBackgroundWorker = new BackgroundWorker {WorkerSupportsCancellation = true};
            // With an undefined configuration the scene is not built yet; RunUndefined builds it
            // itself once the configuration becomes known.
            if (m_eConfiguration == Platform.EConfiguration.eUnDefined)
                oBackgroundWorker.DoWork += RunUndefined;
            else
            {
                InitViewport();
                oBackgroundWorker.DoWork += Run;
            }
            oBackgroundWorker.RunWorkerAsync();

            // Overview value
            foreach (var oActuatorOverview in oListActuatorOverview)
            {
                // Boxes made later by CreateActuatorOverview subscribe themselves. This loop
                // re-attaches the handlers that Deactivate removed from boxes kept from an earlier
                // activation.
                oActuatorOverview.FieldSelectedEvent += FieldChange;
                oActuatorOverview.RetreiveFieldSelectedEvent += RetreiveFieldChange;
            }
        }

        private void InitViewport()
        {
            // The scene is built on the UI thread because it creates and adds WPF visuals. The
            // check skips the rebuild when an earlier activation already built it.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (!m_bIsViewport3DInitialized)
                    CreateViewport3D(oSelectedPlatform);
            }));
            // Called right away, without waiting for the queued build to run.
            DataManager.Instance.ResendStatusChanged();
        }

        public virtual void Deactivate()
        {
            // Overview value
            foreach (var oActuatorOverview in oListActuatorOverview)
            {
                oActuatorOverview.FieldSelectedEvent -= FieldChange;
                oActuatorOverview.RetreiveFieldSelectedEvent -= RetreiveFieldChange;
            }
            // Ends the Run or RunUndefined loop within one sleep period; queued dispatcher work
            // also checks this flag.
            bRunThread = false;
            if (oBackgroundWorker != null)
            {
                // Removing a handler that was never attached does nothing, so both are removed
                // whichever one Activate chose.
                oBackgroundWorker.DoWork -= RunUndefined;
                oBackgroundWorker.DoWork -= Run;
                oBackgroundWorker.CancelAsync();
                oBackgroundWorker.Dispose();
            }

            // Remove LabelUndefined
            if (oLabelUndefined != null)
            {
                (oLabelUndefined.Parent as Grid).Children.Remove(oLabelUndefined);
                // Cleared so a later Deactivate does not try to remove the label again.
                oLabelUndefined = null;
            }
        }

        #region Init

        private void CreateViewport3D(Platform oPlatform)
        {
            // Empties the viewport first, lights included, so a rebuild does not duplicate visuals
            // or hit duplicate keys in m_oListText. Light adds the light back later.
            Clear();

            if (oPlatform != null)
            {
                // Actuator 
                foreach (var oActuator in oPlatform.ChildrenClone.Cast<ActuatorControlModule>().SelectMany(oAcm => oAcm.ChildrenClone.Cast<Actuator>()))
                {
                    // Every actuator of every control module gets a 3D model; the value box is
                    // optional.
                    CreateActuator(oActuator);
                    if (bShowBoxOverview) CreateActuatorOverview(oActuator);
                }
            }

            // Add function
            DrawGround();
            DrawText();
            DrawPivot();
            DrawPlane();

            // Set before Switch is applied, because Switch returns early while the flag is false.
            // This way a Switch call made before the scene existed takes effect now.
            m_bIsViewport3DInitialized = true;

            // Switch Initialization
            if (isSwitch)
                Switch(isSwitch);
        }

        private void DrawPlane()
        {
            // For e1 all four corners lie on the X = 0 line, so the shape has no width along X.
            // Other configurations start as a 6 x 6 square at height 0.2. The last argument is the
            // error flag, in the same position where ReDrawPlatform passes haveError.
            currentPlane3D = new Plane3DModel();
            if (m_eConfiguration == Platform.EConfiguration.e1)
                currentPlane3D.Init(new Point3D(0.0, 0.2, -3), new Point3D(0, 0, -3), new Point3D(0, 0, 3), new Point3D(0, 0, 3), m_eConfiguration, false);
            else
                currentPlane3D.Init(new Point3D(-3, 0.2, -3), new Point3D(3, 0.2, -3), new Point3D(-3, 0.2, 3), new Point3D(3, 0.2, 3), m_eConfiguration, false);
            m_oViewport3D.Children.Add(currentPlane3D);
        }

        private void DrawPivot()
        {
            // Only e2Front and e2Back get a pivot; every other configuration draws none.
            switch (m_eConfiguration)
            {
                case Platform.EConfiguration.e2Front:
                    CreatePivot(0, -1);
                    break;
                case Platform.EConfiguration.e2Back:
                    CreatePivot(0, 2);
                    break;
            }
        }

        private void DrawText()
        {
            // Skipped for e1, so Switch finds no Front or Back key and only moves the camera.
            if (m_eConfiguration != Platform.EConfiguration.e1)
            {
                // WriteText adds each label to the viewport, and it is also kept here so Switch
                // can later swap the Front and Back placements.
                m_oListText.Add(new Point3D(-1, 0, 0), WriteText("Left", -4, 2, 0));
                m_oListText.Add(new Point3D(1, 0, 0), WriteText("Right", 4, 2, 0));
                m_oListText.Add(new Point3D(0, 0, -1), WriteText("Front", 0, 2, -4));
                m_oListText.Add(new Point3D(0, 0, 1), WriteText("Back", 0, 0.5, 5));
            }
        }

        private void DrawGround()
        {
            // A 10 x 10 square at Y = 0, larger than the ±3 platform plane.
            var oGround3DModel = new Ground3DModel(new Point3D(-5, 0, -5), new Point3D(5, 0, -5), new Point3D(-5, 0, 5), new Point3D(5, 0, 5));
            m_oViewport3D.Children.Add(oGround3DModel);
        }

        private void Clear()
        {
            // Reset first so Run skips its drawing passes until CreateViewport3D sets it again.
            m_bIsViewport3DInitialized = false;

            m_oActuator3DCollection.Clear();
            // The value boxes on the tab canvas and oListActuatorOverview are not touched here.
            m_oViewport3D.Children.Clear();
            m_oListText.Clear();
            m_oViewport3D.Lights.Children.Clear();
        }

        private TextVisual3D WriteText(string sText, double dX, double dY, double dZ)
        {
            // Height 0.4 is in scene units. The label is added to the viewport and returned so the
            // caller can change its transform later.
            var oTextVisual3D = new TextVisual3D();
            oTextVisual3D.Foreground = new SolidColorBrush(Colors.LightGray);
            oTextVisual3D.Text = sText;
            oTextVisual3D.Height = 0.4;
            oTextVisual3D.Transform = MoveTextVisual3D(dX, dY, dZ);
            m_oViewport3D.Children.Add(oTextVisual3D);
            return oTextVisual3D;
        }

        private static Transform3DGroup MoveTextVisual3D(double dX, double dY, double dZ)
        {
            var oTransform3DGroup = new Transform3DGroup();
            // Transform3DGroup applies its children in order. The text is therefore first turned
            // 270 degrees about the X axis through the origin, and only then moved to (dX, dY,
            // dZ). Swapping the two would swing the label around the scene centre instead.
            oTransform3DGroup.Children.Add(new RotateTransform3D
            {
                CenterX = 0.0,
                CenterY = 0.0,
                CenterZ = 0.0,
                Rotation = new AxisAngleRotation3D
                {
                    Axis = new Vector3D(1, 0, 0),
                    Angle = 270
                }
            });
            oTransform3DGroup.Children.Add(new TranslateTransform3D(dX, dY, dZ));
            return oTransform3DGroup;
        }

        private void CreateActuator(Actuator oActuator)
        {
            var oActuator3D = new Actuator3D(oActuator);
            ModelVisual3D oModelVisual3D = oActuator3D;

            // Positionnement
            var oTranslateTransform3D = new Transform3DGroup();
            // Actuator3D.Position is scaled by 3 onto the ±3 plane and Z is negated; for example,
            // Position (1, y, 1) becomes (3, 0, -3).
            oTranslateTransform3D.Children.Add(new TranslateTransform3D(oActuator3D.Position.X * 3, 0, -oActuator3D.Position.Z * 3));

            // Returns before the model is placed or stored, so such actuators appear nowhere in
            // the scene and SetAlarmFromHardware ignores them.
            if (oActuator.TypeId == 2) return; // Subwoofer

            oModelVisual3D.Transform = oTranslateTransform3D;
            m_oViewport3D.Children.Add(oModelVisual3D);

            // A second actuator with the same Index throws from Dictionary.Add, and that exception
            // is ignored. The first actuator therefore stays registered, while the later model is
            // still shown in the viewport.
            try
            {
                m_oActuator3DCollection.Add(oActuator.Index, oActuator3D);
            }
            catch (Exception)
            { }
        }

        private void CreateActuatorOverview(Actuator oActuator)
        {
            // Same TypeId exclusion as CreateActuator.
            if (oActuator.TypeId == 2) return; // Subwoofer

            var oActuatorOverview = new ActuatorOverview(oActuator);

            // The tab content is cast to Canvas, which throws if it holds anything else.
            // SetPosActuatorOverview places the box horizontally, and it sits 20 units from the
            // top.
            var oChildren = (Canvas)m_oTabItem.Content;
            SetPosActuatorOverview(oActuatorOverview);
            Canvas.SetTop(oActuatorOverview, 20);
            oChildren.Children.Add(oActuatorOverview);

            oListActuatorOverview.Add(oActuatorOverview);

            // Subscribed at creation, so boxes created after Activate's subscription loop has run
            // still react to field selection.
            oActuatorOverview.FieldSelectedEvent += FieldChange;
            oActuatorOverview.RetreiveFieldSelectedEvent += RetreiveFieldChange;
        }

        private void RefreshActuatorOverview()
        {
            // With a selected field, each box shows that field's value as text. A box whose
            // actuator lacks the field keeps its previous text.
            if (sFieldNameSelected != null)
            {
                foreach (var oActuatorOverview in oListActuatorOverview)
                {
                    // Positions are recomputed on each refresh, so a Switch flip moves the boxes
                    // too.
                    SetPosActuatorOverview(oActuatorOverview);

                    var oField = oActuatorOverview.Actuator.FindField(sFieldNameSelected);
                    if (oField != null)
                        oActuatorOverview.SetFieldValue(oField.ValueToString());
                }
            }
            else
            {
                foreach (var oActuatorOverview in oListActuatorOverview)
                {
                    SetPosActuatorOverview(oActuatorOverview);
                }
            }
        }

        private void SetPosActuatorOverview(ActuatorOverview oActuatorOverview)
        {
            var nX = oActuatorOverview.Actuator.Location.X;
            var nY = oActuatorOverview.Actuator.Location.Y;

            // When switched, both coordinates are negated so the boxes change sides with the view.
            if (isSwitch)
            {
                nX *= -1;
                nY *= -1;
            }

            // X picks the column: -1 gives 40, 0 gives 350 and 1 gives 675, and Y = 1 pulls the
            // box one box width toward the centre. With Width 150, Location (1, 1) gives Left 525;
            // switched, it becomes (-1, -1) and Left 40. Any other X leaves Left unchanged.
            switch (nX)
            {
                case -1:
                    if (nY == 1)
                        oActuatorOverview.Left = 40 + oActuatorOverview.Width;
                    else
                        oActuatorOverview.Left = 40;
                    break;
                case 0:
                    oActuatorOverview.Left = 350;
                    break;
                case 1:
                    if (nY == 1)
                        oActuatorOverview.Left = 675 - oActuatorOverview.Width;
                    else
                        oActuatorOverview.Left = 675;
                    break;
            }

            oActuatorOverview.Refresh();
        }

        private void CreatePivot(double nXPosition, double nZPosition)
        {
            var oPivot3D = new Pivot3D(nXPosition, nZPosition);
            ModelVisual3D oModelVisual3D = oPivot3D;

            // Positionnement
            var oTranslateTransform3D = new Transform3DGroup();
            // The rotation is centred on the pivot's own (nXPosition, 0, nZPosition) and comes
            // before the translation. The translation uses the same ×3 scaling as the actuators,
            // plus 1 on Z.
            oTranslateTransform3D.Children.Add(new RotateTransform3D
            {
                CenterX = nXPosition,
                CenterY = 0.0,
                CenterZ = nZPosition,
                Rotation = new AxisAngleRotation3D
                {
                    Axis = new Vector3D(1, 0, 0),
                    Angle = 270
                }
            });
            oTranslateTransform3D.Children.Add(new TranslateTransform3D(oPivot3D.Position.X * 3, 0, -oPivot3D.Position.Z * 3 + 1));

            oModelVisual3D.Transform = oTranslateTransform3D;
            m_oViewport3D.Children.Add(oModelVisual3D);
        }

        #endregion

        #region Run

        private void RunUndefined(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.Name = "Overview RunUndefined";
            Grid oResultGrid = null;
            oLabelUndefined = null;
            // The label is built on the UI thread; its grid comes back through the closure in
            // oResultGrid, which the removal below uses.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    oResultGrid = RunUndefinedSetGrid();
                }
                catch (Exception be)
                {
                    ErrorClass.GetInstance.Write(be);
                }
            }));

            // Polls once per UNDEFINED_REFRESH_RATE. On the first defined configuration it removes
            // the label, builds the scene and continues in Run on this same thread, so the break
            // is reached only after Run returns.
            while (bRunThread)
            {
                m_eConfiguration = oSelectedPlatform.GetConfiguration;
                if (m_eConfiguration != Platform.EConfiguration.eUnDefined)
                {
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            oResultGrid.Children.Remove(oLabelUndefined);
                            oLabelUndefined = null;
                        }
                        catch (Exception be)
                        {
                            ErrorClass.GetInstance.Write(be);
                        }
                    }));
                    // m_eConfiguration was already updated above, so CreateViewport3D draws the
                    // plane, text and pivot for the new configuration.
                    InitViewport();
                    Run();
                    break;
                }
                Thread.Sleep(UNDEFINED_REFRESH_RATE);
            }
        }

        private Grid RunUndefinedSetGrid()
        {
            // The viewport's parent is cast to Grid. If it is not a Grid, the cast throws and
            // RunUndefined's catch logs the exception.
            var oGrid = (Grid)m_oViewport3D.Parent;

            // Label
            var oTextBlock = new TextBlock();
            oTextBlock.TextWrapping = TextWrapping.Wrap;
            oTextBlock.TextAlignment = TextAlignment.Center;
            // The message text depends on whether the platform is discoverable.
            if (oSelectedPlatform.IsPlatformDiscoverable())
                oTextBlock.Text = "Unrecognized Motion Platform";
            else
                oTextBlock.Text = "Detailed information not available for haptic systems using audio interfaces";
            oLabelUndefined = new Label();
            // Sized from the grid's Height minus 75 and its full Width. It spans two columns so it
            // covers the grid horizontally.
            oLabelUndefined.Height = oGrid.Height - 75;
            oLabelUndefined.Width = oGrid.Width;
            oLabelUndefined.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFA9217"));
            oLabelUndefined.VerticalContentAlignment = VerticalAlignment.Center;
            oLabelUndefined.HorizontalContentAlignment = HorizontalAlignment.Center;
            oLabelUndefined.FontSize = 40;
            oLabelUndefined.Content = oTextBlock;
            Grid.SetColumnSpan(oLabelUndefined, 2);
            oGrid.Children.Add(oLabelUndefined);

            return oGrid;
        }

        private void Run(object sender, DoWorkEventArgs e)
        {
            // DoWork entry point for a defined configuration; RunUndefined calls the parameterless
            // Run directly instead.
            Thread.CurrentThread.Name = "Overview Run";
            Run();
        }

        private void Run()
        {
            // Turns the light on once at the start; later changes go through PutOnOffLight.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    Light(m_eConfiguration != Platform.EConfiguration.eUnDefined);
                }
                catch (Exception e)
                {
                    ErrorClass.GetInstance.Write(e);
                }
            }));

            // Each pass runs on the worker thread and hands every scene change to the dispatcher
            // with BeginInvoke, so passes do not wait for drawing.
            while (bRunThread)
            {
                if (m_bIsViewport3DInitialized && bRunThread && oSelectedPlatform != null && bRunThread)
                {
                    try
                    {
                        var oNewConfigurtation = oSelectedPlatform.GetConfiguration;
                        if (oNewConfigurtation != Platform.EConfiguration.eUnDefined)
                        {
                            // Set 3 Point from 3DModel
                            var oFrontLeftPoint3D = new Point3D(currentPlane3D.FrontLeft.X, currentPlane3D.FrontLeft.Y - 0.25, currentPlane3D.FrontLeft.Z);
                            // Each corner starts from the plane's current corner lowered by 0.25.
                            // A corner keeps this lowered Y only if neither the hardware nor
                            // SetPositionWithCode assigns it.
                            var oFrontRightPoint3D = new Point3D(currentPlane3D.FrontRight.X, currentPlane3D.FrontRight.Y - 0.25, currentPlane3D.FrontRight.Z);
                            var oBackLeftPoint3D = new Point3D(currentPlane3D.BackLeft.X, currentPlane3D.BackLeft.Y - 0.25, currentPlane3D.BackLeft.Z);
                            var oBackRightPoint3D = new Point3D(currentPlane3D.BackRight.X, currentPlane3D.BackRight.Y - 0.25, currentPlane3D.BackRight.Z);
                            // Stays at the origin unless a centre actuator is found.
                            var oCenterPoint3D = new Point3D(0, 0, 0);
                            var haveError = false;

                            // Writes measured heights into the corners and returns how many TypeId
                            // 1 actuators it read.
                            var nCount = SetPositionFromHardware(ref oFrontLeftPoint3D, ref oFrontRightPoint3D, ref oBackLeftPoint3D, ref oBackRightPoint3D, ref oCenterPoint3D, ref haveError);
                            if (!haveError)
                            {
                                // Correct position if configuration
                                oFrontLeftPoint3D = SetPositionWithCode(nCount, ref oFrontLeftPoint3D, ref oFrontRightPoint3D, ref oBackLeftPoint3D, ref oBackRightPoint3D, ref oCenterPoint3D, ref haveError);
                                if (!haveError)
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() => { ReDrawPlatform(oFrontLeftPoint3D, oFrontRightPoint3D, oBackLeftPoint3D, oBackRightPoint3D, haveError, oNewConfigurtation); }));
                            }
                        }
                        else
                        {
                            // With an undefined configuration only the light is updated, and
                            // PutOnOffLight turns it off.
                            Application.Current.Dispatcher.BeginInvoke((Action)(() => { RedrawLight(oNewConfigurtation); }));
                        }
                    }
                    catch (InvalidOperationException e)
                    {
                        // Only InvalidOperationException is logged with the loop carrying on;
                        // other exceptions leave the loop.
                        ErrorClass.GetInstance.Write(e);
                    }
                }

                Thread.Sleep(REFRESH_RATE);
            }
        }

        private void RedrawLight(Platform.EConfiguration oNewConfigurtation)
        {
            // Calls queued before Deactivate can run after it; this stops them from changing the
            // scene.
            if (!bRunThread) return;

            try
            {
                // BeginInit and EndInit bracket the change, with EndInit in finally so a failure
                // still closes the init block.
                m_oViewport3D.BeginInit();

                PutOnOffLight(oNewConfigurtation);
            }
            catch (Exception e)
            {
                ErrorClass.GetInstance.Write(e);
            }
            finally
            {
                m_oViewport3D.EndInit();
            }
        }

        private void ReDrawPlatform(Point3D oFrontLeftPoint3D, Point3D oFrontRightPoint3D, Point3D oBackLeftPoint3D, Point3D oBackRightPoint3D, bool haveError, Platform.EConfiguration oNewConfigurtation)
        {
            if (!bRunThread) return;

            // Boxes are refreshed before the plane and outside the try, so an exception here skips
            // the plane update.
            RefreshActuatorOverview();

            try
            {
                m_oViewport3D.BeginInit();

                // Init gets m_eConfiguration as it was before PutOnOffLight stores the new
                // configuration on the next line.
                currentPlane3D.Init(oFrontLeftPoint3D, oFrontRightPoint3D, oBackLeftPoint3D, oBackRightPoint3D, m_eConfiguration, haveError);
                PutOnOffLight(oNewConfigurtation);
            }
            catch (Exception e)
            {
                ErrorClass.GetInstance.Write(e);
            }
            finally
            {
                m_oViewport3D.EndInit();
            }
        }

        private Point3D SetPositionWithCode(int nCount, ref Point3D oFrontLeftPoint3D, ref Point3D oFrontRightPoint3D, ref Point3D oBackLeftPoint3D, ref Point3D oBackRightPoint3D, ref Point3D oCenterPoint3D, ref bool haveError)
        {
            // Checks that the number of actuators read matches the configuration, and fills in the
            // corners that have no actuator. Configurations not listed, such as eUnDefined, leave
            // everything unchanged.
            switch (m_eConfiguration)
            {
                case Platform.EConfiguration.e1:
                    if (nCount != 1)
                        haveError = true;
                    else
                    {
                        // A single actuator moves the whole platform, so all four corners take its
                        // height.
                        oFrontLeftPoint3D = oCenterPoint3D;
                        oFrontRightPoint3D = oCenterPoint3D;
                        oBackLeftPoint3D = oCenterPoint3D;
                        oBackRightPoint3D = oCenterPoint3D;
                    }
                    break;
                case 
                    Platform.EConfiguration.e2Front:
                    if (nCount != 2)
                        haveError = true;
                    else
                    {
                        // Back corners are fitted to the plane through the two front corners and a
                        // fixed back-centre point (0, 0.5, 3).
                        SetAtuatorWithPlane(ref oBackLeftPoint3D, ref oBackRightPoint3D, oFrontLeftPoint3D, oFrontRightPoint3D, 0.0, 0.5, 3);
                    }
                    break;
                case Platform.EConfiguration.e2Front1Back:
                    if (nCount != 3)
                        haveError = true;
                    else
                    {
                        // The measured back-centre actuator is the third point of the plane.
                        SetAtuatorWithPlane(ref oBackLeftPoint3D, ref oBackRightPoint3D, oFrontLeftPoint3D, oFrontRightPoint3D, oCenterPoint3D.X, oCenterPoint3D.Y, oCenterPoint3D.Z);
                    }
                    break;
                case Platform.EConfiguration.e2Back:
                    if (nCount != 2)
                        haveError = true;
                    else
                    {
                        // Mirror of e2Front: the front corners are fitted through the back corners
                        // and a fixed point (0, 0.5, -3).
                        SetAtuatorWithPlane(ref oFrontLeftPoint3D, ref oFrontRightPoint3D, oBackLeftPoint3D, oBackRightPoint3D, 0.0, 0.5, -3);
                    }
                    break;
                case Platform.EConfiguration.e1Front2Back:
                    if (nCount != 3)
                        haveError = true;
                    else
                    {
                        SetAtuatorWithPlane(ref oFrontLeftPoint3D, ref oFrontRightPoint3D, oBackLeftPoint3D, oBackRightPoint3D, oCenterPoint3D.X, oCenterPoint3D.Y, oCenterPoint3D.Z);
                    }
                    break;
                case Platform.EConfiguration.e2Front2Back:
                    // All four corners are measured, so only the count is checked.
                    if (nCount != 4)
                        haveError = true;
                    break;
            }

            return oFrontLeftPoint3D;
        }

        private int SetPositionFromHardware(ref Point3D oFrontLeftPoint3D, ref Point3D oFrontRightPoint3D, ref Point3D oBackLeftPoint3D, ref Point3D oBackRightPoint3D, ref Point3D oCenterPoint3D, ref bool haveError)
        {
            var nCount = 0;
            // The lock is on the platform object, so it only excludes other code that locks the
            // same instance.
            lock (oSelectedPlatform)
            {
                try
                {
                    // For update Actuator3D
                    foreach (var oAcm in oSelectedPlatform.ChildrenClone)
                    {
                        foreach (Actuator oActuator in ((ActuatorControlModule) oAcm).ChildrenClone)
                        {
                            // Only TypeId 1 actuators are counted and positioned; others are
                            // skipped without error.
                            if (oActuator.TypeId == 1)
                            {
                                var oMesures = oActuator.MesuresClone;
                                double dPosition;
                                // A Stroke of zero or less, or no measure under key 1021, marks
                                // the pass as failed and returns 0. The finally block still runs
                                // and queues an alarm refresh.
                                if (oActuator.Stroke > 0)
                                {
                                    Mesure oMesure;
                                    if (oMesures.TryGetValue(1021, out oMesure))
                                    {
                                        var oMesureFloat = (MesureFloat) oMesure;
                                        // Maps the measure from the range -Stroke/5..+Stroke/5
                                        // onto 0..1. With Stroke 100, a value of -20 gives 0, 0
                                        // gives (20 + 0) / 20 / 2 = 0.5, and 20 gives 1. Values
                                        // outside that range go below 0 or above 1.
                                        dPosition = (oActuator.Stroke / 5.0 + oMesureFloat.Value) / (oActuator.Stroke / 5.0);
                                        dPosition /= 2;
                                    }
                                    else
                                    {
                                        // KO
                                        haveError = true;
                                        return 0;
                                    }
                                }
                                else
                                {
                                    // KO
                                    haveError = true;
                                    return 0;
                                }

                                // Alarm
                                SetAlarmFromHardware(oActuator);

                                // Any vertical position other than eFront is treated as back. An
                                // actuator that is neither left nor right becomes the centre
                                // point, at Z = -3 in front or 3 at the back, which are the Z
                                // values the plane fit in SetPositionWithCode then uses.
                                if (oActuator.Location.VerticalPosition == EVerticalPosition.eFront)
                                {
                                    switch (oActuator.Location.HorizontalPosition)
                                    {
                                        case EHorizontalPosition.eLeft:
                                            // Every actuator read adds one. Two actuators at the
                                            // same spot therefore count twice, and the last one's
                                            // height wins.
                                            nCount++;
                                            oFrontLeftPoint3D.Y = dPosition;
                                            break;
                                        case EHorizontalPosition.eRight:
                                            nCount++;
                                            oFrontRightPoint3D.Y = dPosition;
                                            break;
                                        default:
                                            nCount++;
                                            oCenterPoint3D = new Point3D(0.0, dPosition, -3);
                                            break;
                                    }
                                }
                                else
                                {
                                    switch (oActuator.Location.HorizontalPosition)
                                    {
                                        case EHorizontalPosition.eLeft:
                                            nCount++;
                                            oBackLeftPoint3D.Y = dPosition;
                                            break;
                                        case EHorizontalPosition.eRight:
                                            nCount++;
                                            oBackRightPoint3D.Y = dPosition;
                                            break;
                                        default:
                                            nCount++;
                                            oCenterPoint3D = new Point3D(0.0, dPosition, 3);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Raz de l'alarm
                    if (haveError)
                    {
                        // On failure, the alarm states of all actuators are recomputed on the UI
                        // thread, not only those read before the failure, and the boxes are then
                        // refreshed.
                        Application.Current.Dispatcher.BeginInvoke((Action) (() =>
                        {
                            try
                            {
                                try
                                {
                                    m_oViewport3D.BeginInit();
                                    foreach (var oActuator in oSelectedPlatform.ChildrenClone
                                        .Cast<ActuatorControlModule>().SelectMany(
                                            acm => acm.ChildrenClone.Cast<Actuator>()))
                                        SetAlarmFromHardware(oActuator);
                                }
                                finally
                                {
                                    m_oViewport3D.EndInit();
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorClass.GetInstance.Write(ex);
                            }

                            RefreshActuatorOverview();
                        }));
                    }
                }
            }

            return nCount;
        }

        private void SetAlarmFromHardware(Actuator actuator)
        {
            Actuator3D oActuator3D;
            // Runs from the worker loop and from the dispatcher; actuators without a 3D model are
            // skipped.
            var oState = Actuator3D.eState.NoCommunication;
            if (m_oActuator3DCollection.TryGetValue(actuator.Index, out oActuator3D))
            {
                if (oActuator3D.IsInAlarm == Actuator3D.eState.Test1 || oActuator3D.IsInAlarm == Actuator3D.eState.Test2) return; // Do not display Error or Alarm when Test mode is running
                // Stroke 0 means NoCommunication. Otherwise IsInAlarm(true) decides whether there
                // is any alarm, and IsInAlarm(false) then picks Alarm when true and Error when
                // false. With no alarm the state is Normal.
                if (actuator.Stroke == 0) 
                    oState = Actuator3D.eState.NoCommunication;
                else if (actuator.IsInAlarm(true)) 
                    oState = actuator.IsInAlarm(false) ? Actuator3D.eState.Alarm : Actuator3D.eState.Error;
                else 
                    oState = Actuator3D.eState.Normal;

                // Only a change is posted, so an unchanged state does not queue dispatcher work on
                // every 100 ms pass.
                if (oState != oActuator3D.IsInAlarm)
                {
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            oActuator3D.IsInAlarm = oState;
                        }
                        catch (Exception e)
                        {
                            ErrorClass.GetInstance.Write(e);
                        }
                        RefreshActuatorOverview();
                    }));
                }
            }
        }

        private void PutOnOffLight(Platform.EConfiguration oNewConfigurtation)
        {
            // Does nothing when the configuration is unchanged, so the light is rebuilt only on a
            // transition. It turns off for eUnDefined and back on for any other value.
            if (oNewConfigurtation == m_eConfiguration) return;
            m_eConfiguration = oNewConfigurtation;
            Light(m_eConfiguration != Platform.EConfiguration.eUnDefined);
        }

        private static void SetAtuatorWithPlane(ref Point3D oSearchLeftPoint3D, ref Point3D oSearchRightPoint3D, Point3D oKnowLeftPoint3D, Point3D oKnowRightPoint3D, double X, double Y, double Z)
        {
            // Builds the plane through (X, Y, Z) and the two known points. It then solves the
            // plane equation for Y at the X and Z of each searched point, leaving their X and Z as
            // they were.
            var oV1 = new Point3D(X - oKnowRightPoint3D.X, Y - oKnowRightPoint3D.Y, Z - oKnowRightPoint3D.Z);
            var oV2 = new Point3D(X - oKnowLeftPoint3D.X, Y - oKnowLeftPoint3D.Y, Z - oKnowLeftPoint3D.Z);

            // Calculate normal vector
            var oNormalVector = CrossProduct(oV1, oV2);
            // The plane is n·p + d = 0 with d = -(n·(X, Y, Z)). Example: known (-3, 0.5, -3) and
            // (3, 0.5, -3) with (0, 0.5, 3) give v1 = (-3, 0, 6), v2 = (3, 0, 6), n = (0, 36, 0)
            // and d = -18, so each searched Y = 18 / 36 = 0.5.
            var nDistance = oNormalVector.X * X * -1 + oNormalVector.Y * Y * -1 + oNormalVector.Z * Z * -1;

            // Divides by the normal's Y. When that is 0, the three points lie in a vertical plane
            // and the double result is infinite or NaN.
            oSearchLeftPoint3D.Y = ((oNormalVector.X * oSearchLeftPoint3D.X * -1) - (oNormalVector.Z * oSearchLeftPoint3D.Z) - nDistance) / oNormalVector.Y;
            oSearchRightPoint3D.Y = ((oNormalVector.X * oSearchRightPoint3D.X * -1) - (oNormalVector.Z * oSearchRightPoint3D.Z) - nDistance) / oNormalVector.Y;
        }

        /// <summary>
        /// Standard 3D cross product, using Point3D as the vector type.
        /// </summary>
        private static Point3D CrossProduct(Point3D oV1, Point3D oV2)
        {
            return new Point3D(
                oV1.Y * oV2.Z - oV1.Z * oV2.Y,
                oV1.Z * oV2.X - oV1.X * oV2.Z,
                oV1.X * oV2.Y - oV1.Y * oV2.X);
        }
        #endregion

        public void Switch(bool bValue)
        {
            // The flag is stored even before the scene exists, and CreateViewport3D applies it
            // once the scene is built.
            isSwitch = bValue;

            if (!m_bIsViewport3DInitialized)
                return;

            // Switched: the camera sits at Z = -9 looking toward +Z. Front moves low and near to
            // (0, 0.5, -5) and Back high and far to (0, 2, 4), mirroring the default layout in the
            // else branch.
            if (bValue)
            {
                var oFront = new Point3D(0.0, 0.0, -1);
                if (m_oListText.ContainsKey(oFront))
                {
                    var oNewFrontText = m_oListText[oFront];
                    oNewFrontText.Transform = MoveTextVisual3D(0.0, 0.5, -5);
                    // Removing and re-adding under the same key keeps the same label object; only
                    // its transform changes.
                    m_oListText.Remove(oFront);
                    m_oListText.Add(oFront, oNewFrontText);
                }

                var oBack = new Point3D(0.0, 0.0, 1);
                if (m_oListText.ContainsKey(oBack))
                {
                    var oNewBackText = m_oListText[oBack];
                    oNewBackText.Transform = MoveTextVisual3D(0.0, 2, 4);
                    m_oListText.Remove(oBack);
                    m_oListText.Add(oBack, oNewBackText);
                }

                m_oViewport3D.Camera.LookDirection = new Vector3D(0.0, -3, 9);
                m_oViewport3D.Camera.Position = new Point3D(0.0, 3, -9);
            }
            else
            {
                var oFront = new Point3D(0.0, 0.0, -1);
                if (m_oListText.ContainsKey(oFront))
                {
                    var oNewFrontText = m_oListText[oFront];
                    oNewFrontText.Transform = MoveTextVisual3D(0.0, 2, -4);
                    m_oListText.Remove(oFront);
                    m_oListText.Add(oFront, oNewFrontText);
                }

                var oBack = new Point3D(0.0, 0.0, 1);
                if (m_oListText.ContainsKey(oBack))
                {
                    var oNewBackText = m_oListText[oBack];
                    oNewBackText.Transform = MoveTextVisual3D(0.0, 0.5, 5);
                    m_oListText.Remove(oBack);
                    m_oListText.Add(oBack, oNewBackText);
                }

                m_oViewport3D.Camera.LookDirection = new Vector3D(0.0, -3, -9);
                m_oViewport3D.Camera.Position = new Point3D(0.0, 3, 9);
            }

            // Boxes are repositioned because SetPosActuatorOverview reads isSwitch.
            RefreshActuatorOverview();

            // The light is rebuilt because its direction depends on isSwitch.
            Light(oSelectedPlatform.GetConfiguration != Platform.EConfiguration.eUnDefined);
        }

        private void Light(bool bOn)
        {
            // Remove and Add light
            m_oViewport3D.Children.Remove(oLight);

            // When off, the light simply stays removed; the removal above does nothing if the
            // light was not in the viewport.
            if (!bOn)
                return;

            // Dark gray while disconnected, white otherwise. The Z sign of the direction follows
            // isSwitch, like the camera.
            var oColor = bDisconnect ? Colors.DarkGray : Colors.White;
            var oDirectionalLight =
            new DirectionalLight(oColor, new Vector3D(3, -3, isSwitch ? 6 : -6));
            var oModel3DGroup = new Model3DGroup();
            oModel3DGroup.Children.Add(oDirectionalLight);

            // The same oLight visual is reused with fresh content each time.
            oLight.Content = oModel3DGroup;
            m_oViewport3D.Children.Add(oLight);
        }

        private void FieldChange(string sFieldName)
        {
            // Called by any box when a field is chosen; the choice applies to every box.
            sFieldNameSelected = sFieldName;
            RefreshActuatorOverview();
        }

        private void RetreiveFieldChange(ref string sFieldName)
        {
            // Lets a box ask for the current selection through the ref argument; it gets null when
            // none is chosen.
            sFieldName = sFieldNameSelected;
        }
    }
}
