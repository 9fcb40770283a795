// STAND-IN for MahApps.Metro (not served here): the members of its window, controls, helpers and
// dialogs that the input-device configurators (007, 019) use, built on WPF's own controls. The
// dialogs are small owned windows; no Metro styling or animation.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

[assembly: System.Windows.Markup.XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public Storyboard OverlayFadeIn { get; set; }
        public Storyboard OverlayFadeOut { get; set; }
    }

    /// <summary>An on/off switch: a toggle button whose IsOn follows IsChecked and raises Toggled.</summary>
    public class ToggleSwitch : ToggleButton
    {
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(nameof(IsOn), typeof(bool), typeof(ToggleSwitch),
            new FrameworkPropertyMetadata(false, (o, e) => ((ToggleSwitch)o).OnIsOnChanged((bool)e.NewValue)));

        public event RoutedEventHandler Toggled;

        public bool IsOn
        {
            get => (bool)GetValue(IsOnProperty);
            set => SetValue(IsOnProperty, value);
        }

        protected override void OnToggle() => IsOn = !IsOn;

        private void OnIsOnChanged(bool bIsOn)
        {
            IsChecked = bIsOn;
            // Content is set only on a change, so a new switch shows no text until toggled and
            // content set from outside is replaced; MahApps shows the off content from the start.
            Content = bIsOn ? "On" : "Off";
            Toggled?.Invoke(this, new RoutedEventArgs());
        }
    }

    /// <summary>A text box holding a number between Minimum and Maximum; arrow keys step it by Interval.</summary>
    public class NumericUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, (o, e) => ((NumericUpDown)o).OnValueChanged((double?)e.OldValue, (double?)e.NewValue)));

        public event RoutedPropertyChangedEventHandler<double?> ValueChanged;

        public double Minimum { get; set; } = double.MinValue;
        public double Maximum { get; set; } = double.MaxValue;
        public double Interval { get; set; } = 1;
        public bool SwitchUpDownButtons { get; set; }
        /// <summary>
        /// Never read here, so values are not snapped; in MahApps true rounds Value to a multiple
        /// of Interval.
        /// </summary>
        public bool SnapToMultipleOfInterval { get; set; }

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            // The clamp is only in this CLR setter, so a binding or SetValue skips it and changing
            // Minimum or Maximum never re-clamps; MahApps coerces Value.
            set => SetValue(ValueProperty, value is null ? null : Math.Min(Maximum, Math.Max(Minimum, value.Value)));
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            Value = double.TryParse(Text, out double dValue) ? dValue : null;
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            int nStep = e.Key == System.Windows.Input.Key.Up ? 1 : e.Key == System.Windows.Input.Key.Down ? -1 : 0;
            if (nStep != 0)
            {
                Value = (Value ?? 0) + (SwitchUpDownButtons ? -nStep : nStep) * Interval;
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        private void OnValueChanged(double? dOld, double? dNew)
        {
            Text = dNew?.ToString();
            ValueChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<double?>(dOld, dNew));
        }
    }

    public class MetroTabControl : TabControl
    {
    }

    public class MetroTabItem : TabItem
    {
    }

    public static class TextBoxHelper
    {
        /// <summary>
        /// Only registered: setting it adds no clear button, unlike MahApps.
        /// </summary>
        public static readonly DependencyProperty ClearTextButtonProperty = DependencyProperty.RegisterAttached("ClearTextButton", typeof(bool), typeof(TextBoxHelper), new PropertyMetadata(false));
    }

    public static class ControlsHelper
    {
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius), typeof(ControlsHelper), new PropertyMetadata(new CornerRadius()));
    }

    public static class TreeHelper
    {
        /// <summary>The nearest ancestor of type T in the visual (else logical) tree, or null.</summary>
        public static T TryFindParent<T>(this DependencyObject oChild) where T : DependencyObject
        {
            for (DependencyObject oParent = Parent(oChild); oParent != null; oParent = Parent(oParent))
            {
                if (oParent is T oFound) return oFound;
            }
            return null;
        }

        /// <summary>Every descendant of type T, through the logical tree, or the visual tree when asked.</summary>
        public static IEnumerable<T> FindChildren<T>(this DependencyObject oParent, bool bForceUsingTheVisualTreeHelper = false) where T : DependencyObject
        {
            IEnumerable<DependencyObject> cChildren = bForceUsingTheVisualTreeHelper && oParent is Visual
                ? Enumerable.Range(0, VisualTreeHelper.GetChildrenCount(oParent)).Select(n => VisualTreeHelper.GetChild(oParent, n))
                : LogicalTreeHelper.GetChildren(oParent).OfType<DependencyObject>();
            foreach (DependencyObject oChild in cChildren.ToList())
            {
                if (oChild is T oFound) yield return oFound;
                foreach (T oDescendant in oChild.FindChildren<T>(bForceUsingTheVisualTreeHelper)) yield return oDescendant;
            }
        }

        private static DependencyObject Parent(DependencyObject oChild)
        {
            return (oChild is Visual ? VisualTreeHelper.GetParent(oChild) : null) ?? LogicalTreeHelper.GetParent(oChild);
        }
    }
}
