/*
 * Supplies the shared behavior of a platform tile: a background button whose pictures follow the
 * platform's configuration, a status light that follows its alarm color or a disconnected flag,
 * and a bubbling Selected routed event. Derived controls supply the button, the light and the text
 * through the abstract members, and the constructor runs Initialize first so those elements exist.
 * Changes arrive through two static DataManager events. Image and text updates are queued on the
 * control's Dispatcher, and any exception there is logged instead of thrown. Dispose has to be
 * called to unsubscribe, since the static events otherwise keep the control reachable.
 */
using telneno.HWMonitor.Enumerations;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace telneno.HWMonitor
{
    [SupportedOSPlatform("windows")]
    [SuppressMessage("Interoperability", "CA1416:This call site is reachable on all platforms", Justification = "Code is distributed only in Windows installer")]
    public abstract class GlobalControlDetail : UserControl, IDisposable
    {
        public enum GlobalStatus
        {
            Default = 0,
            Green,
            Yellow,
            Red,
            UnDefined = 4
        }

        #region Routed Event
        /// <summary>
        /// Registered as bubbling, so a parent panel can handle Selected once for all the tiles it
        /// contains.
        /// </summary>
        public static readonly RoutedEvent SelectedEvent = EventManager.RegisterRoutedEvent("Selected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GlobalControlDetail));

        // Provide CLR accessors for the event
        public event RoutedEventHandler Selected
        {
            add { AddHandler(GlobalControlDetail.SelectedEvent, value); }
            remove { RemoveHandler(GlobalControlDetail.SelectedEvent, value); }
        }
        #endregion


        /// <summary>
        /// Platform being displayed; set once in the constructor and read by every refresh.
        /// </summary>
        private readonly Platform m_oPlatform;
        private bool bDisconnect = false;
        /// <summary>
        /// Last configuration applied to the background; ApplyChanges compares against it to skip
        /// repeated image loads.
        /// </summary>
        private Platform.EConfiguration m_eConfiguration;
        /// <summary>
        /// Last alarm color drawn on the status light; UnDefined until the first status arrives.
        /// </summary>
        private Component.eAlarmColor m_globalStatus;

        protected abstract Button BtnBackground { get; }
        protected abstract Image StatusLed { get; }

        protected abstract void Initialize();
        protected abstract void InitText();

        #region Accessors
        /// <summary>
        /// Write-only. Assigning the same color again does nothing, and a new color queues a redraw
        /// of text and light.
        /// </summary>
        public Component.eAlarmColor Status
        {
            set
            {
                if (m_globalStatus == value) return;
                m_globalStatus = value;
                UpdateGlobalStatus();
            }
        }

        /// <summary>
        /// When true, the light shows the OFF picture whatever the alarm color is.
        /// </summary>
        public bool Disconnect
        {
            get 
            { 
                return bDisconnect; 
            }
            set
            {
                if (bDisconnect == value) return;

                bDisconnect = value;
                UpdateGlobalStatus();
            }
        }

        public Platform Platform
        {
            get
            {
                return this.m_oPlatform;
            }
        }
        #endregion

        public GlobalControlDetail(Platform oPlatform)
        {
            m_oPlatform = oPlatform;
            m_globalStatus = Component.eAlarmColor.UnDefined;
   
            // Runs the derived class's Initialize from this base constructor, before the derived
            // constructor body. It has to create the visual elements, since ApplyChanges and later
            // updates use BtnBackground and StatusLed.
            Initialize();
            // Loads the background for the current configuration; if that configuration equals the
            // field's default enum value, nothing is queued.
            ApplyChanges();

            DataManager.PlatformRemovedEvent += this.DataManager_PlatformRemovedEvent;
            DataManager.GlobalStatusChangedEvent += this.DataManager_GlobalStatusChangedEvent;
        }

        private void DataManager_PlatformRemovedEvent(object sender, Platform oPlatform)
        {
            // Platforms are matched by their ToString text and their parent's ToString text, not
            // by reference. A platform with the same text under a parent with the same text
            // therefore also triggers a refresh.
            if (oPlatform.ToString() == this.m_oPlatform.ToString() && oPlatform.Parent.ToString() == this.m_oPlatform.Parent.ToString())
            {
                this.ApplyChanges();
            }
        }

        private void DataManager_GlobalStatusChangedEvent(object sender, GlobalStatusChangedEventArgs e)
        {
            // Every global status change re-reads this platform's color; the Status setter drops
            // it if unchanged.
            this.UpdateStatus();
        }

        public void UpdateStatus()
        {
            this.Status = m_oPlatform.GetAlarmColor();
        }

        /// <summary>
        /// Returns the configuration now shown, and redraws only when the configuration changes.
        /// For example, e1 followed by e1 does nothing the second time, while e1 followed by e2Back
        /// queues new background images and new text.
        /// </summary>
        public Platform.EConfiguration ApplyChanges()
        {
            Platform.EConfiguration eConfig = m_oPlatform.GetConfiguration;

            if (m_eConfiguration != eConfig)
            {
                m_eConfiguration = eConfig;
                this.UpdateBackground();

                Dispatcher.BeginInvoke(new Action(() => 
                {
                    try
                    {
                        this.InitText();
                    }
                    catch (Exception ex)
                    {
                        ErrorClass.GetInstance.Write(ex);
                    }
                }));
            }
            return m_eConfiguration;
        }

        protected void UpdateGlobalStatus()
        {
            // Work is queued with BeginInvoke, so this returns before the light changes, and the
            // elements are touched on the Dispatcher's thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // Text is rebuilt on every status or disconnect change, not only on
                    // configuration changes.
                    this.InitText();

                    if (this.Disconnect)
                    {
                        StatusLed.Source = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/StatusLight_OFF.PNG"));
                    }
                    else
                    {
                        switch (m_globalStatus)
                        {
                            case Component.eAlarmColor.Green:
                                StatusLed.Source = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/StatusLight_Green.PNG"));
                                break;
                            case Component.eAlarmColor.Yellow:
                                StatusLed.Source = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/StatusLight_Yellow.PNG"));
                                break;
                            case Component.eAlarmColor.Red:
                                StatusLed.Source = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/StatusLight_Red.PNG"));
                                break;
                            // UnDefined, and any color other than Green, Yellow or Red, shows the
                            // OFF light, the same picture as a disconnected platform.
                            default:
                                StatusLed.Source = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/StatusLight_OFF.PNG"));
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorClass.GetInstance.Write(ex);
                }
            }));
        }

        private void UpdateBackground()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    ForceUpdateBackground();
                }
                catch (Exception ex)
                {
                    ErrorClass.GetInstance.Write(ex);
                }
            }));
        }

        /// <summary>
        /// Each configuration maps to a set of three pictures: normal, pressed and hover.
        /// eUnDefined and any configuration not listed fall to the default set. Setting ImgNormal
        /// makes the button redraw at once.
        /// </summary>
        private void ForceUpdateBackground()
        {
            switch (m_eConfiguration)
            {
                case Platform.EConfiguration.e1:
                    BtnBackground.ImgNormal = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/1_BTN_Shema.PNG"));
                    BtnBackground.ImgDown = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/1_Down_BTN_Shema.PNG"));
                    BtnBackground.ImgOver = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/1_Over_BTN_Shema.PNG"));
                    break;

                case Platform.EConfiguration.e1Front2Back:
                    BtnBackground.ImgNormal = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/1_2_BTN_Shema.PNG"));
                    BtnBackground.ImgDown = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/1_2_Down_BTN_Shema.PNG"));
                    BtnBackground.ImgOver = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/1_2_Over_BTN_Shema.PNG"));
                    break;
                
                case Platform.EConfiguration.e2Back:
                    BtnBackground.ImgNormal = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/0_2_BTN_Shema.PNG"));
                    BtnBackground.ImgDown = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/0_2_Down_BTN_Shema.PNG"));
                    BtnBackground.ImgOver = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/0_2_Over_BTN_Shema.PNG"));
                    break;
                
                case Platform.EConfiguration.e2Front:
                    BtnBackground.ImgNormal = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/2_0_BTN_Shema.PNG"));
                    BtnBackground.ImgDown = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/2_0_Down_BTN_Shema.PNG"));
                    BtnBackground.ImgOver = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/2_0_Over_BTN_Shema.PNG"));
                    break;
                
                case Platform.EConfiguration.e2Front1Back:
                    BtnBackground.ImgNormal = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/2_1_BTN_Shema.PNG"));
                    BtnBackground.ImgDown = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/2_1_Down_BTN_Shema.PNG"));
                    BtnBackground.ImgOver = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/2_1_Over_BTN_Shema.PNG"));
                    break;
                
                case Platform.EConfiguration.e2Front2Back:
                    BtnBackground.ImgNormal = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/2_2_BTN_Shema.PNG"));
                    BtnBackground.ImgDown = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/2_2_Down_BTN_Shema.PNG"));
                    BtnBackground.ImgOver = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/2_2_Over_BTN_Shema.PNG"));
                    break;
               
                default:
                    BtnBackground.ImgNormal = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/0_0_BTN_Shema.PNG"));
                    BtnBackground.ImgDown = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/0_0_Down_BTN_Shema.PNG"));
                    BtnBackground.ImgOver = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/0_0_Over_BTN_Shema.PNG"));
                    break;
            }
            
        }

        /// <summary>
        /// Has a mouse-button handler signature so a derived control can attach it to a mouse
        /// event; it raises Selected with this control as source.
        /// </summary>
        protected void OnSelectedEvent(object sender, MouseButtonEventArgs e)
        {
            this.RaiseEvent(new RoutedEventArgs(GlobalControlDetail.SelectedEvent, this));
        }

        public void Dispose()
        {
            // Without these removals, the static events keep this control alive and keep calling
            // it.
            DataManager.PlatformRemovedEvent -= this.DataManager_PlatformRemovedEvent;
            DataManager.GlobalStatusChangedEvent -= this.DataManager_GlobalStatusChangedEvent;

            StatusLed.Source = null;
            // Setting ImgNormal to null also makes the button redraw with no image.
            BtnBackground.ImgNormal = null;
            BtnBackground.ImgDown = null;
            BtnBackground.ImgOver = null;
        }
    }
}
