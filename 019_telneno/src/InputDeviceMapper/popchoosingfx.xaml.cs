/*
 * Shows the effects from the database as rows in a combo box, lets the user pick one, and reports
 * the choice to whoever subscribes to EventComplete. The constructor stores the profile, builds
 * the XAML controls, fills the list and gives the combo box focus. OK and Cancel both set
 * DialogResult and then raise EventComplete, passing either the chosen effect or null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using telneno.InputDeviceDB;
using Effect = telneno.InputDeviceDB.Effect;

namespace telneno.InputDeviceMapper
{
    public partial class PopChoosingFx : UserControl
    {
        public class MsgComboImgItem
        {
            public Effect Effect { get; set; }
            public BitmapImage Img { get; set; }
        }

        public event EventHandler<Effect> EventComplete;

        public PopChoosingFx(Profile oProfile)
        {
            Profile = oProfile;

            // This must run before Load, because it creates the combo box that Load fills.
            InitializeComponent();

            Load();

            m_oCbo.Focus();
        }

        public bool? DialogResult { get; set; }
        public Profile Profile { get; }

        public void Load()
        {
            var effects = DatabaseManager.GetEffects();
            foreach (var effect in effects)
                Add(new MsgComboImgItem {Effect = effect});

            // Selects the first effect in advance, so OK returns it even if the user changes
            // nothing.
            m_oCbo.SelectedIndex = 0;
        }

        /// <summary>
        /// One row of the list: the effect's image and name, with the item in the Tag, where the
        /// OK handler reads it back.
        /// </summary>
        private void Add(MsgComboImgItem oItem)
        {
            StackPanel oRow = new StackPanel { Orientation = Orientation.Horizontal, Tag = oItem };
            oRow.Children.Add(new Image { Source = oItem.Img });
            oRow.Children.Add(new Label { Content = oItem.Effect.Name });
            m_oCbo.Items.Add(oRow);
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = m_oCbo.SelectedIndex >= 0;
            // Reads the item back from the row's Tag. If no row is selected, item is null and
            // subscribers receive a null effect.
            var item = (m_oCbo.SelectedItem as StackPanel)?.Tag as MsgComboImgItem;
            EventComplete?.Invoke(this, item?.Effect);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel also passes null, just as OK does with nothing selected. Listeners must check
            // DialogResult to tell the two cases apart.
            DialogResult = false;
            EventComplete?.Invoke(this, null);
        }
    }
}
