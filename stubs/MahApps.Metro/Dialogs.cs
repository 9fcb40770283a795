// STAND-IN for MahApps.Metro's dialogs (see MetroWindow.cs): each is shown in a small window owned
// by the MetroWindow once that is shown. A message or input dialog ends when a button is pressed or it is closed.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative,
    }

    public enum MessageDialogResult
    {
        /// <summary>
        /// MahApps.Metro's MessageDialogResult also has Canceled and auxiliary members. Here, a
        /// message dialog that is closed or cancelled gives Negative.
        /// </summary>
        Negative = 0,
        Affirmative = 1,
    }

    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; } = "OK";
        public string NegativeButtonText { get; set; } = "Cancel";
        public string DefaultText { get; set; } = "";
        public ResourceDictionary CustomResourceDictionary { get; set; }
    }

    public class BaseMetroDialog : ContentControl
    {
        internal Window Host { get; set; }

        /// <summary>Ends when the dialog leaves its window, as when it is hidden.</summary>
        public Task WaitUntilUnloadedAsync()
        {
            var oUnloaded = new TaskCompletionSource<object>();
            Unloaded += (s, e) => oUnloaded.TrySetResult(null);
            return oUnloaded.Task;
        }
    }

    public class CustomDialog : BaseMetroDialog
    {
    }

    public static class DialogManager
    {
        public static async Task<MessageDialogResult> ShowMessageAsync(this MetroWindow oWindow, string sTitle, string sMessage, MessageDialogStyle eStyle = MessageDialogStyle.Affirmative, MetroDialogSettings oSettings = null)
        {
            return await Ask(oWindow, sTitle, sMessage, null, eStyle == MessageDialogStyle.AffirmativeAndNegative, oSettings) is null ? MessageDialogResult.Negative : MessageDialogResult.Affirmative;
        }

        /// <summary>The text entered, or null when the dialog is cancelled.</summary>
        public static Task<string> ShowInputAsync(this MetroWindow oWindow, string sTitle, string sMessage, MetroDialogSettings oSettings = null)
        {
            return Ask(oWindow, sTitle, sMessage, new TextBox { Text = (oSettings ?? new MetroDialogSettings()).DefaultText, Margin = new Thickness(0, 8, 0, 8) }, true, oSettings);
        }

        public static Task ShowMetroDialogAsync(this MetroWindow oWindow, BaseMetroDialog oDialog, MetroDialogSettings oSettings = null)
        {
            oDialog.Host = NewHost(oWindow, null, oDialog, oSettings);
            oDialog.Host.Closed += (s, e) => oDialog.Host.Content = null;
            oDialog.Host.Show();
            return Task.CompletedTask;
        }

        public static Task HideMetroDialogAsync(this MetroWindow oWindow, BaseMetroDialog oDialog, MetroDialogSettings oSettings = null)
        {
            // This stub quietly ignores a dialog that is not shown. MahApps.Metro throws
            // InvalidOperationException for a dialog that is not visible in the window.
            oDialog.Host?.Close();
            oDialog.Host = null;
            return Task.CompletedTask;
        }

        /// <summary>The input's text (empty without input) when OK is pressed, else null.</summary>
        private static Task<string> Ask(MetroWindow oWindow, string sTitle, string sMessage, TextBox oInput, bool bWithNegative, MetroDialogSettings oSettings)
        {
            oSettings ??= new MetroDialogSettings();
            var oResult = new TaskCompletionSource<string>();
            var oButtons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            var oPanel = new StackPanel { Margin = new Thickness(16) };
            oPanel.Children.Add(new TextBlock { Text = sMessage, TextWrapping = TextWrapping.Wrap });
            if (oInput != null) oPanel.Children.Add(oInput);
            oPanel.Children.Add(oButtons);
            Window oHost = NewHost(oWindow, sTitle, oPanel, oSettings);

            var oOk = new Button { Content = oSettings.AffirmativeButtonText, IsDefault = true, MinWidth = 80 };
            oOk.Click += (s, e) => { oResult.TrySetResult(oInput?.Text ?? ""); oHost.Close(); };
            oButtons.Children.Add(oOk);
            if (bWithNegative)
            {
                var oCancel = new Button { Content = oSettings.NegativeButtonText, IsCancel = true, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0) };
                oCancel.Click += (s, e) => oHost.Close();
                oButtons.Children.Add(oCancel);
            }
            oHost.Closed += (s, e) => oResult.TrySetResult(null);
            oHost.Show();
            return oResult.Task;
        }

        private static Window NewHost(MetroWindow oWindow, string sTitle, object oContent, MetroDialogSettings oSettings)
        {
            // Each dialog here is a separate small window, owned by the MetroWindow only when that
            // window is visible. MahApps.Metro shows its dialogs as an overlay inside the
            // MetroWindow itself.
            var oHost = new Window { Owner = oWindow.IsVisible ? oWindow : null, Title = sTitle ?? oWindow.Title, Content = oContent, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner, ShowInTaskbar = false };
            if (oSettings?.CustomResourceDictionary != null) oHost.Resources.MergedDictionaries.Add(oSettings.CustomResourceDictionary);
            return oHost;
        }
    }
}
