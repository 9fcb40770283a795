/*
 * Shows one actuator as a small tile. Refresh copies its location, index and overall state into
 * labels, and swaps the status-light image when the alarm color changes. A context menu lists the
 * actuator's states, measures and alarms so a field can be chosen. The control asks its host which
 * field is selected through RetreiveFieldSelectedEvent, reports a pick through FieldSelectedEvent,
 * and gets the chosen field's value back through SetFieldValue. Refresh clears that value label,
 * so the host has to call SetFieldValue after each Refresh.
 */
using telneno.HWMonitor.Enumerations;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace telneno.HWMonitor
{
    /// <summary>
    /// Interaction logic for ActuatorOverview.xaml
    /// </summary>

    [SupportedOSPlatform("windows")]
    [SuppressMessage("Interoperability", "CA1416:This call site is reachable on all platforms", Justification = "Code is distributed only in Windows installer")]
    public partial class ActuatorOverview : UserControl 
    {
        
        private readonly Actuator oActuator;
        private double nLeft = 0;

        /// <summary>
        /// Last color drawn. Starting at UnDefined makes the first Refresh with Green, Red or
        /// Yellow load an image.
        /// </summary>
        private Component.eAlarmColor oLastColor = Component.eAlarmColor.UnDefined;

        public ActuatorOverview(Actuator oActuator)
        {
            InitializeComponent(); 
            this.oActuator = oActuator;
        }
      
        public Actuator Actuator
        {
            get { return oActuator; }
        }

        /// <summary>
        /// Horizontal position on the parent Canvas; Canvas.SetLeft is called only when the value
        /// actually changes.
        /// </summary>
        public double Left
        {
            get { return this.nLeft; }
            set
            {
                if (this.nLeft == value)
                    return;
                this.nLeft = value;
                Canvas.SetLeft(this, nLeft);
            }
        }

        #region Events

        public delegate void FieldSelectedHandler(string sFieldName);
        public event FieldSelectedHandler FieldSelectedEvent;

        /// <summary>
        /// Handlers write the currently selected field name into the ref argument; with several
        /// handlers the last one to write wins.
        /// </summary>
        public delegate void RetreiveFieldSelectedHandler(ref string sFieldName);
        public event RetreiveFieldSelectedHandler RetreiveFieldSelectedEvent;
  
        private void OnFieldSelected(string sFieldName)
        {
            if (FieldSelectedEvent != null)
                FieldSelectedEvent(sFieldName);
        }

        private void OnRetreiveFieldSelected(ref string sFieldName)
        {
            if (RetreiveFieldSelectedEvent != null)
                RetreiveFieldSelectedEvent(ref sFieldName);
        }
        #endregion

        /// <summary>
        /// Labels are rewritten on every call, but the image is replaced only when the color
        /// differs from oLastColor. For example, Green then Green loads one bitmap, while Green
        /// then Red loads two.
        /// </summary>
        public void Refresh()
        {
            m_lblName.Content = Actuator.Location.ToString();
            m_lblIndex.Content = String.Format("{0}-", Actuator.Index);

            m_lblState.Content = Actuator.OverallState.Description;
            m_lblInfo.Content = "";
            var color = oActuator.GetAlarmColor();
            if (color == oLastColor) return;
            oLastColor = color;
            switch (color)
            {
                case Component.eAlarmColor.Green:
                    m_ImgStatus.Source = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/StatusLight_Green.PNG"));
                    break;
                case Component.eAlarmColor.Red:
                    m_ImgStatus.Source = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/StatusLight_Red.PNG"));
                    break;
                case Component.eAlarmColor.Yellow:
                    m_ImgStatus.Source = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/StatusLight_Yellow.PNG"));
                    break;
                // Any other color is still stored in oLastColor above, so the previous image stays
                // shown until a Green, Red or Yellow arrives.
                default:
                    break;
            } 
        }


        #region Envelopper

      

        public void SetFieldValue(string sValue)
        {
            this.m_lblInfo.Content = sValue;
        }
      
        #endregion
        #region EventHandler
       
        private void m_ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Starts empty, so with no handler attached no item matches a real field name and none
            // gets the marker icon.
            string selectedField = "";
            this.OnRetreiveFieldSelected(ref selectedField);

            ContextMenu oMenu = (ContextMenu)sender;
            // Items from an earlier opening are dropped first so fields are not listed twice.
            ContextMenuClear(oMenu);
    
            foreach (State oField in oActuator.States)
                    addContextMenu(oMenu, oField, selectedField);

            // MesuresClone is iterated as key/value pairs, and only the values become menu items.
            foreach(var oField in oActuator.MesuresClone)
                    addContextMenu(oMenu, oField.Value, selectedField);
            
            foreach (Alarm oField in this.Actuator.Alarms)
                    addContextMenu(oMenu, oField, selectedField);
        }

        /// <summary>
        /// Skips null fields. The field whose name equals selectedField gets a green light icon,
        /// and clicking any item reports its name through ContextItemClick.
        /// </summary>
        private void addContextMenu(ContextMenu oMenu, Field oField, string selectedField)
        {
            if (oField == null) return;

            var oItem = new MenuItem
            {
                Header = oField.Name,
                Height = 20,
                Padding = new Thickness(0)
            };
            oItem.Click += ContextItemClick;
            
            if (selectedField == oField.Name)
            {
                oItem.Icon = new Image { Source = new BitmapImage(new Uri("pack://application:,,,/HWMonitor.Control;component/Resources/StatusLight_Green.PNG")), Height = 20, Stretch = Stretch.Uniform };
            }

            oMenu.Items.Add(oItem);
            
        }
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            ContextMenu oMenu = (ContextMenu)sender;
            // Items are rebuilt on each opening, so closing discards them and detaches their click
            // handlers.
            ContextMenuClear(oMenu);
        }
        private void ContextMenuClear(ContextMenu oMenu)
        {
            foreach (MenuItem oItem in oMenu.Items)
            {
                oItem.Click -= ContextItemClick;
            }
            oMenu.Items.Clear();
        }
        private void ContextItemClick(object sender, EventArgs e)
        {
            MenuItem oItem = (MenuItem)sender;
            // The header was set to the field name in addContextMenu, so it is read back as the
            // name to report.
            string oField = (string)oItem.Header;
            this.OnFieldSelected(oField);
        }
        #endregion

    }
}
