/*
 * A user control for picking an effect from a combo box, which reports the choice through
 * EventComplete. The constructor fills the list from the database, selects the first row and
 * focuses the box. OK sets DialogResult to true when a row is selected and raises the event with
 * that row's effect. Cancel sets it to false and raises the event with null.
 */
using System;
using telneno.InputDeviceDB;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace telneno.AdaptiveGamingConfigurator
{
    public partial class PopChoosingFx : UserControl
    {
        public event EventHandler<Effect> EventComplete;

        public bool? DialogResult { get; set; } = null;

        public Profile Profile { get; }

        public PopChoosingFx(Profile oProfile)
        {
            Profile = oProfile;
            InitializeComponent();
            Load();
            m_oCbo.Focus();
        }

        public void Load()
        {
            foreach (Effect oItem in DatabaseManager.GetEffects())
            {
                Add(new MsgComboImgItem { Effect = oItem });
            }
            // Selecting the first row means pressing OK right away already yields an effect.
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
            // The effect is read back from the Tag set in Add; with no selected row, the
            // null-conditional chain passes null instead of throwing.
            EventComplete?.Invoke(this, ((m_oCbo.SelectedItem as StackPanel)?.Tag as MsgComboImgItem)?.Effect);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            EventComplete?.Invoke(this, null);
        }

        public class MsgComboImgItem
        {
            public Effect Effect { get; set; }
            public BitmapImage Img { get; set; }
        }
    }
}
