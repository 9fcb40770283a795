/*
 * Builds and maintains the editing view for a single profile, laying out its effects and effect
 * groups as expanders inside a scrolling panel, with a header and a device list above them. Load
 * throws the whole view away and rebuilds it from the Profile object, and every structural change
 * (add, delete, rename, remap, enable) edits the model first and then calls Load. Value edits
 * (parameters, notes, trigger actions, generators) write straight into the model, and most of them
 * call Save without a rebuild. IsInLoad is raised while controls are being built, so their change
 * handlers ignore the values set during construction. The static Memory object carries scroll
 * targets and selected group tabs from one Load to the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using telneno.InputDeviceDB;
using telneno.InputDeviceMapper;
using TriggerAction = telneno.InputDeviceDB.TriggerAction;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using static telneno.AdaptiveGamingConfigurator.PopMapping;

namespace telneno.AdaptiveGamingConfigurator
{
    public partial class ProfileWindow : UserControl, IDisposable
    {
        /// <summary>
        /// The profile being edited. Load reads it with no null check, so it must be set before the
        /// first Load. Most click handlers do nothing while it is null.
        /// </summary>
        public Profile Profile { get; set; }

        /// <summary>
        /// True only while Load is running. Every value-change handler checks it, so initial values
        /// assigned to freshly built controls are never written back into the model or saved.
        /// </summary>
        public bool IsInLoad { get; private set; }
        #region private

        /// <summary>
        /// Pairs each enabled effect with its header progress bar. Load clears the list and
        /// AddHeaderEffect fills it again, so it only ever holds bars that are currently on screen.
        /// VuMeterEvent looks bars up here.
        /// </summary>
        readonly List<VuMeter> m_cVuMeter = [];

        readonly MainWindow m_oFormParent;

        readonly Label m_oLblTrigger;

        /// <summary>
        /// Haptic state saved while a note box has focus: null means haptics are not suspended,
        /// true means they were on and have been switched off and must be switched back on, false
        /// means they were already off.
        /// </summary>
        private bool? m_bIsHapticEnabled;

        /// <summary>
        /// Recreated on every Load and placed in row 0 of m_oGridProfile. Save goes through it, so
        /// Save does nothing until the first Load has created it.
        /// </summary>
        public InputMapperHeader m_oHeader;

        /// <summary>
        /// Recreated on every Load for the current Profile and placed in row 1 of m_oGridProfile,
        /// below the header.
        /// </summary>
        public DeviceList m_oDeviceList;

        /// <summary>
        /// One shared right-click popup with collapse-all and expand-all buttons. Its Tag holds the
        /// expander that was right-clicked, and the two button handlers use that to decide which
        /// expanders they act on.
        /// </summary>
        private Popup? m_oPopupHeader;

        /// <summary>
        /// Set while a slider thumb is being dragged, so intermediate ValueChanged events are
        /// ignored and only the final value is stored when the drag completes.
        /// </summary>
        private bool m_bParameterSliderDragStarted;

        /// <summary>
        /// Builds the shared header popup once for the lifetime of the control and subscribes to
        /// device updates. Dispose removes that subscription.
        /// </summary>
        public ProfileWindow(MainWindow oFormParent)
        {
            InitializeComponent();

            m_oFormParent = oFormParent;

            // StaysOpen false closes the popup on any click outside it. MousePoint places it where
            // the right-click happened.
            m_oPopupHeader = new Popup { StaysOpen = false, Placement = PlacementMode.MousePoint };

            Border oBorder = new Border { Style = FindResource("BorderPopup") as Style };

            Button oBtnCollapse = new Button { Content = "Collapse all", Style = FindResource("BtnPopup") as Style };
            oBtnCollapse.Click += oBtnCollapseAll_Click;

            Button oBtnExpand = new Button { Content = "Expand all", Style = FindResource("BtnPopup") as Style };
            oBtnExpand.Click += oBtnExpandAll_Click;

            // The popup content is a styled border holding a stack of the two buttons.
            oBorder.Child = new StackPanelRange { ChildrenRange = [oBtnCollapse, oBtnExpand] };
            m_oPopupHeader.Child = oBorder;
            m_oPopupHeader.Placement = PlacementMode.MousePoint;

            // BindingInput is a singleton, so this subscription keeps the control reachable until
            // Dispose removes it.
            BindingInput.GetInstance().DevicesUpdatedEvent += OnDevicesUpdated;
        }

        /// <summary>
        /// Any change to the connected devices rebuilds the view, so mapping buttons pick up the
        /// missing-device style again.
        /// </summary>
        private void OnDevicesUpdated(object? sender, Dictionary<int, telneno.InputDeviceInfo.InputDeviceIdentificationManaged> e)
        {
            Load();
        }

        /// <summary>
        /// Delegates to the header, passing the parent window. The null-conditional makes this a
        /// no-op before Load has created a header.
        /// </summary>
        public void Save()
        {
            m_oHeader?.QuestionSave(Profile, m_oFormParent);
        }

        /// <summary>
        /// Rebuilds the entire profile view from the model. Order matters: the header and device
        /// list are replaced, then the note box is added, then effects and groups are added in
        /// sorted order, and in the finally block dispatcher processing is re-enabled, layout is
        /// forced and the view scrolls to any target stored in Memory. Building the effect boxes
        /// can add missing intentions and parameters to the model, so opening a profile can change
        /// its data.
        /// </summary>
        public void Load()
        {
            IDisposable? oDisableProcessing = null;
            // Raised before anything else, so handlers fired while the old controls are removed or
            // the new ones are set up see a load in progress.
            IsInLoad = true;

            // Restores haptics if a note box had suspended them. That box is about to be discarded
            // and may never report losing focus.
            ResetHapticEnabled();
            try
            {
                // Dispatcher.DisableProcessing stops the dispatcher from running queued work until
                // the returned object is disposed, so events such as VuMeter updates cannot
                // interleave with a half-built view. Disposal happens in the finally block.
                oDisableProcessing = Dispatcher.DisableProcessing();
                // Runs before Save and before any control is built, so the header and the mapping
                // buttons see the refreshed device data.
                Profile.UpdateDevices();
                // Saves through the outgoing header, which still refers to the previous state,
                // before it is replaced.
                Save();
                // Clearing the panel together with the VuMeter list keeps the two in step: bars
                // for removed controls must not receive updates.
                m_oPnlProfile.Children.Clear();
                m_cVuMeter.Clear();
                // The header is created fresh on every load, in place of the previous one, and
                // bound to the current Profile.
                m_oGridProfile.Children.Remove(m_oHeader);
                m_oHeader = new InputMapperHeader(m_oFormParent) { Profile = Profile };
                Grid.SetRow(m_oHeader, 0);
                m_oGridProfile.Children.Add(m_oHeader);

                // The profile-level note sits first in the panel. Its Tag is the Profile, which
                // TextChanged uses to choose which object's Note to update.
                TextBox oTxtNote = new TextBox { Margin = new Thickness(0), Text = Profile.Note, Style = FindResource("NoteHeader") as Style, Tag = Profile };
                oTxtNote.TextChanged += TextChanged;
                oTxtNote.GotFocus += TextGotFocus;
                oTxtNote.LostFocus += TextLostFocus;
                m_oPnlProfile.Children.Add(oTxtNote);

                // Removing the old list before adding the new one leaves exactly one device list
                // in row 1.
                m_oGridProfile.Children.Remove(m_oDeviceList);
                m_oDeviceList = new DeviceList(Profile) { Height = 220 };
                Grid.SetRow(m_oDeviceList, 1);
                m_oGridProfile.Children.Add(m_oDeviceList);

                m_oPnlProfile.Children.Add(new Label { Content = "Test", Margin = new Thickness(0), Height = 3 });

                // Effects and groups go into one list and are sorted through their IComparable
                // implementations, so the two kinds are interleaved in the order that comparison
                // defines, not kept as two blocks.
                List<IComparable> oListProfileAndEffect = [];
                oListProfileAndEffect.AddRange(Profile.Effects);
                oListProfileAndEffect.AddRange(Profile.Groups);
                oListProfileAndEffect.Sort();

                foreach (IComparable oProfileItem in oListProfileAndEffect)
                {
                    Border oBorderEffect = new Border { Style = FindResource("PanelProfile") as Style };
                    StackPanel oStackPanel = new StackPanel { Margin = new Thickness(0) };

                    // An effect whose type the database does not know gets no expander, but it
                    // still gets an empty bordered panel and stays in the profile data.
                    if (oProfileItem is ProfileEffect oProfileEffectTemp)
                    {
                        ProfileEffect? oProfileEffect = oProfileEffectTemp;
                        Effect? oEffect = DatabaseManager.GetEffect(oProfileEffect.EffectType);

                        if (oEffect != null)
                        {
                            Expander oExpander = new Expander
                            {
                                Header = AddHeaderEffect(Profile, oProfileEffect, oEffect),
                                IsExpanded = oProfileEffect.IsExpanded,
                                Content = AddBoxEffect(oProfileEffect, oEffect),
                                Style = FindResource("ExpanderEffect") as Style,
                                Tag = oProfileEffect,
                                Name = "Effect"
                            };

                            oExpander.Expanded += ExpendedEffect;
                            oExpander.Collapsed += ExpendedEffect;
                            oExpander.MouseRightButtonUp += ExpanderHeader_MouseRightButtonUp;

                            oStackPanel.Children.Add(new Border { Child = oExpander, Style = FindResource("EffectControlBorder") as Style });

                            // AddFX stores the newly created effect in Memory.ScrollToEffect. Here
                            // its expander becomes the scroll target, and the marker is cleared so
                            // later loads do not scroll to it again.
                            if (oProfileEffect == Memory.ScrollToEffect)
                            {
                                Memory.ScrollToExpand = oExpander;
                                Memory.ScrollToEffect = null;
                            }
                        }
                    }
                    else
                    {
                        // A group expander's Content comes from AddBoxGroup, and the initializer
                        // runs before the check below, so a new effect inside this group has
                        // already set Memory.ScrollToGroup by the time the check runs.
                        if (oProfileItem is ProfileGroup oProfileGroupTemp)
                        {
                            ProfileGroup oProfileGroup = oProfileGroupTemp;
                            Expander oExpander = new Expander
                            {
                                Header = AddHeaderGroup(oProfileGroup),
                                IsExpanded = oProfileGroup.IsExpanded,
                                Content = AddBoxGroup(oProfileGroup),
                                Style = FindResource("ExpanderGroup") as Style,
                                Tag = oProfileGroup,
                                Name = "Group"
                            };

                            oExpander.Expanded += ExpendedGroup;
                            oExpander.Collapsed += ExpendedGroup;
                            oExpander.MouseRightButtonUp += ExpanderHeader_MouseRightButtonUp;

                            oStackPanel.Children.Add(new Border { Child = oExpander, Style = FindResource("TabControlBorder") as Style });

                            // Two scroll targets are possible. With ScrollToGroupTop set, as after
                            // creating or finding a group by name, the group expander is brought
                            // into view. Otherwise, as after adding an effect to one of its tabs,
                            // a zero-size hidden label is appended after the expander, so
                            // BringIntoView reaches the bottom of the group where the new effect
                            // is.
                            if (oProfileGroup == Memory.ScrollToGroup)
                            {
                                if (Memory.ScrollToGroupTop)
                                {
                                    Memory.ScrollToExpand = oExpander;
                                }
                                else
                                {
                                    Label oLblScrollTo = new Label { Height = 0, Width = 0, Margin = new Thickness(0), Padding = new Thickness(0), Visibility = Visibility.Hidden };
                                    oStackPanel.Children.Add(oLblScrollTo);
                                    Memory.ScrollToLabel = oLblScrollTo;
                                }

                                Memory.ScrollToGroup = null;
                            }
                        }
                    }

                    // The Tag records the position the border takes in the panel. For example,
                    // with the note box and the spacer label already present, the first effect or
                    // group gets Tag 2.
                    oBorderEffect.Child = oStackPanel;
                    oBorderEffect.Tag = m_oPnlProfile.Children.Count;
                    m_oPnlProfile.Children.Add(oBorderEffect);
                }
            }
            finally
            {
                // Dispatcher processing must be restored before UpdateLayout. BringIntoView needs
                // the new elements measured and arranged, so scrolling comes after the layout
                // pass.
                oDisableProcessing?.Dispose();
                UpdateLayout();
                ScrollTo();
                // Lowered last, after scrolling, so nothing done during layout is taken for user
                // input.
                IsInLoad = false;
            }
        }

        /// <summary>
        /// Consumes one scroll target per load. The bottom-of-group label takes priority over an
        /// expander, and each target is cleared once used.
        /// </summary>
        private void ScrollTo()
        {
            if (Memory.ScrollToLabel is FrameworkElement oScrollToLabel)
            {
                oScrollToLabel.BringIntoView();
                Memory.ScrollToLabel = null;
            }
            else if (Memory.ScrollToExpand is FrameworkElement oScrollToExpander)
            {
                oScrollToExpander.BringIntoView();
                Memory.ScrollToExpand = null;
            }
        }

        /// <summary>
        /// Builds an effect's expander header: enable checkbox with the effect name, a level bar, a
        /// note box, and an edit button that opens a popup with a delete command. The Tag on each
        /// control carries the model object that its handler changes.
        /// </summary>
        private GridRowColumn AddHeaderEffect(Profile oProfile, ProfileEffect oProfileEffect, Effect oEffect)
        {
            ColumnDefinition[] aWidthEffect =
            [
                new ColumnDefinition { Width = new GridLength(230, GridUnitType.Pixel) },
                new ColumnDefinition { Width = new GridLength(90, GridUnitType.Pixel) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(40, GridUnitType.Pixel) }
            ];

            GridRowColumn oGridHeader = new GridRowColumn
            {
                ColumnDefinitionRange = aWidthEffect,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(0),
                Name = "ExpanderHeader"
            };

            TextBlock oLblName = new TextBlock { Text = oEffect.Name, Style = FindResource("SLblHeader") as Style, VerticalAlignment = VerticalAlignment.Center };
            CheckBox oCheckBox = new CheckBox { IsChecked = oProfileEffect.Enabled, HorizontalContentAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, Tag = oProfileEffect };
            oCheckBox.Checked += m_oChkEnable_Checkchange;
            oCheckBox.Unchecked += m_oChkEnable_Checkchange;

            ProgressBar oVuMeter = new ProgressBar { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Center };
            // Only enabled effects get an entry in m_cVuMeter, so the bar of a disabled effect
            // stays at its initial value.
            if (oProfileEffect.Enabled)
            {
                m_cVuMeter.Add(new VuMeter { ProfileEffect = oProfileEffect, ProfileGroup = oProfile.RootGroup, ProgressBar = oVuMeter });
            }

            TextBox oTxtNote = new TextBox { Text = oProfileEffect.Note, Style = FindResource("Note") as Style, Tag = oProfileEffect, Margin = new Thickness(3, 2, 0, 2) };
            oTxtNote.TextChanged += TextChanged;
            oTxtNote.GotFocus += TextGotFocus;
            oTxtNote.LostFocus += TextLostFocus;

            Button oRemove = new Button { Style = FindResource("BtnEffectEdit") as Style };
            oRemove.Click += m_oBtnDrop_Click;

            // The popup name is built from the effect id, so each effect's popup has its own name.
            Popup oDropDown = new Popup { StaysOpen = false, Name = "PopupProfileEffect" + oProfileEffect.Id };
            oDropDown.PlacementTarget = oRemove;

            Border oBorder = new Border { Style = FindResource("BorderPopup") as Style };

            // The Tag is an anonymous object carrying both the owning profile and the effect.
            // m_oBtnFxDelete_Click reads it back through dynamic because the anonymous type cannot
            // be named there.
            Button oBtnDelete = new Button { Content = Application.Current.Resources["Delete"], Style = FindResource("BtnPopup") as Style, Tag = new { oProfile, oProfileEffect } };
            oBtnDelete.Click += m_oBtnFxDelete_Click;

            oBorder.Child = new StackPanelRange { ChildrenRange = [oBtnDelete] };
            oRemove.Tag = oDropDown;
            oDropDown.Child = oBorder;

            oGridHeader.ChildrenAddRowCol(new StackPanelRange { Orientation = Orientation.Horizontal, ChildrenRange = [oCheckBox, oLblName], Style = FindResource("PnlPopup") as Style }, cs: 2);
            oGridHeader.ChildrenAddRowCol(oVuMeter, c: 1);
            oGridHeader.ChildrenAddRowCol(oTxtNote, c: 2, cs: 2);
            oGridHeader.ChildrenAddRowCol(oRemove, c: 5);

            return oGridHeader;
        }

        /// <summary>
        /// Shared by every edit button. Its Tag must be a Popup, otherwise the cast throws. The
        /// handler is detached while the popup opens and re-attached in finally, so it stays
        /// attached even if opening throws.
        /// </summary>
        private void m_oBtnDrop_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button oBtnDrop)
            {
                try
                {
                    oBtnDrop.Click -= m_oBtnDrop_Click;
                    ((Popup)oBtnDrop.Tag).IsOpen = true;
                }
                finally
                {
                    oBtnDrop.Click += m_oBtnDrop_Click;
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, removes the effect from the profile stored in the button's Tag,
        /// which can be a sub-profile inside a group, and rebuilds.
        /// </summary>
        private async void m_oBtnFxDelete_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button oBtnDelete && Profile != null)
            {
                // Tag is an anonymous object, and dynamic reads its oProfile and oProfileEffect
                // members at run time.
                dynamic? oTag = oBtnDelete.Tag;
                Profile oProfile = (Profile)oTag?.oProfile;
                ProfileEffect? oProfileEffect = (ProfileEffect)oTag?.oProfileEffect;
                // Closes the popup before the dialog, so it does not stay open behind it.
                ClosePopup(oBtnDelete);

                if (oProfile != null && oProfileEffect != null)
                {
                    // The title and question resources depend on whether the profile belongs to a
                    // group (RootGroup set). The question is formatted with the effect's display
                    // name followed by the profile name.
                    if (await m_oFormParent.ShowMessageAsync((string)Application.Current.Resources[oProfile.RootGroup == null ? "MsgDeleteEffectTitle" : "MsgDeleteEffectSelectorTitle"], string.Format((string)Application.Current.Resources[oProfile.RootGroup == null ? "MsgDeleteEffectQuestion" : "MsgDeleteEffectSelectorQuestion"], DatabaseManager.GetEffect(oProfileEffect.EffectType).Name, oProfile.Name), MessageDialogStyle.AffirmativeAndNegative) == MessageDialogResult.Affirmative)
                    {
                        oProfile.Effects.Remove(oProfileEffect);
                        Load();
                    }
                }
            }
        }

        /// <summary>
        /// Builds an effect's body as one eight-column grid. Intentions use columns 0 to 2, the
        /// generator columns 3 to 5, and parameters columns 6 and 7. Each section starts again at
        /// row 0, so the three run side by side and share rows.
        /// </summary>
        private GridRowColumn AddBoxEffect(ProfileEffect oProfileEffect, Effect oEffect)
        {
            // Star widths are relative. The eight values add up to 6, so, for example, column 1
            // takes 1.1/6 of the width, a little under a fifth.
            GridRowColumn oPnl = new GridRowColumn
            {
                Style = FindResource("GridMargin") as Style,
                ColumnDefinitionRange =
                [
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1.1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.4, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) }
                ]
            };

            // Every intention defined by the effect gets a row. If the profile has no entry for it
            // yet, one is created with trigger action 0, added to the effect and followed by a
            // call to AfterJsonLoad. Building the view can therefore add data to the model.
            int nRowIndex = 0;
            foreach (Intention oEffectIntention in oEffect.Intentions)
            {
                ProfileIntention oProfileIntention = oProfileEffect.Intentions.Where(i => i.Id == oEffectIntention.Id).FirstOrDefault();
                if (oProfileIntention == null)
                {
                    oProfileIntention = new ProfileIntention { Id = oEffectIntention.Id, SelectedTriggerAction = 0 };
                    oProfileEffect.Intentions.Add(oProfileIntention);
                    oProfileEffect.AfterJsonLoad();
                }

                AddVisualBoxIntention(oProfileEffect, oPnl, m_oLblTrigger, nRowIndex, oEffectIntention, oProfileIntention);
                nRowIndex++;
            };

            // The index is reset, so the generator sits on row 0 beside the first intention.
            nRowIndex = 0;
            AddVisualBoxGenerator(oPnl, ref nRowIndex, oProfileEffect, oEffect);

            // Parameters are handled like intentions: a missing profile entry is created from the
            // definition's DataType and DefaultValue before its control is built. Rows again start
            // at 0, beside the intentions.
            nRowIndex = 0;
            foreach (Parameter oEffectParameter in oEffect.Parameters)
            {
                ProfileParameter oProfileParameter = oProfileEffect.Parameters.Where(i => i.Id == oEffectParameter.Id).FirstOrDefault();
                if (oProfileParameter == null)
                {
                    oProfileParameter = new ProfileParameter { Id = oEffectParameter.Id, DataType = oEffectParameter.DataType, Value = oEffectParameter.DefaultValue };
                    oProfileEffect.Parameters.Add(oProfileParameter);
                    oProfileEffect.AfterJsonLoad();
                }

                AddVisualBoxParameter(oPnl, ref nRowIndex, oEffectParameter, oProfileParameter, oProfileEffect);
                nRowIndex++;
            };

            return oPnl;
        }

        /// <summary>
        /// Fills one intention row: name label, a mapping button with an optional clear button, and
        /// a trigger-action control in column 2 that depends on how many trigger actions the
        /// intention defines.
        /// </summary>
        private void AddVisualBoxIntention(ProfileEffect oProfileEffect, GridRowColumn oGrid, Label oLblTrigger, int nRowIndex, Intention oIntention, ProfileIntention oProfileIntention)
        {
            // Rows are added only when missing, because the generator and parameter sections may
            // already have created this row. The height comes from the RowSize resource, or 28
            // when that resource is not a double.
            if (oGrid.RowDefinitions.Count <= nRowIndex)
            {
                oGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(FindResource("RowSize") as double? ?? 28) });
            }

            //Input
            oGrid.ChildrenAddRowCol(new Label { Content = oIntention.Name, Style = FindResource("LblEffectValue") as Style }, nRowIndex, 0);

            GridRowColumn oPnlInput = new GridRowColumn { Style = FindResource("GridMarginUp") as Style, ColumnDefinitionRange = [new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }] };

            Button oBtnFx = new Button();
            // The IntentionCall on the Tag links the button to both the intention and its profile
            // entry. Input later routes a captured mapping back through it, and the clear button
            // shares the same object.
            oBtnFx.Tag = new IntentionCall { BtnFx = oBtnFx, Intention = oIntention, ProfileIntention = oProfileIntention, Profile = Profile };
            oBtnFx.Click += m_oBtnFx_Click;
            oPnlInput.ChildrenAddRowCol(oBtnFx, c: 0);

            // Only the first mapping is shown and used. If its device is known and reported
            // missing, the button gets the missing style. An unknown device falls back to the
            // normal style.
            if (oProfileIntention.InputMappings.Count > 0)
            {
                oBtnFx.Content = BindingInput.InputString(oProfileIntention.InputMappings[0], Profile.GetDevice(oProfileIntention.InputMappings[0].DeviceId));

                Device? device = Profile.GetDevice(oProfileIntention.InputMappings[0].DeviceId);
                if (device != null)
                {
                    // The device is checked by vendor and product id, not by device id.
                    if (BindingInput.GetInstance().IsDeviceMissing(device.VendorId, device.ProductId))
                    {
                        oBtnFx.Style =
                            FindResource("BtnMissingFxWithClear") as Style;
                    }
                    else
                    {
                        oBtnFx.Style = FindResource("BtnFxWithClear") as Style;
                    }
                }
                else
                {
                    oBtnFx.Style = FindResource("BtnFxWithClear") as Style;
                }

                oPnlInput.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

                Button oBtnFxCancel = new Button { Style = FindResource("BtnFxClear") as Style, Tag = oBtnFx.Tag };
                oBtnFxCancel.Click += m_oBtnFxCancel_Click;
                oBtnFxCancel.Content = new Image { Source = new BitmapImage(new Uri($"pack://application:,,,/{Assembly.GetEntryAssembly().GetName().Name};component/Img/Icon18-cancel.png")) };
                oPnlInput.ChildrenAddRowCol(oBtnFxCancel, c: 1);
            }
            else
            {
                oBtnFx.Content = Application.Current.Resources["BtnMapping"];
                oBtnFx.Style = FindResource("BtnFx") as Style;
            }

            oGrid.ChildrenAddRowCol(oPnlInput, nRowIndex, 1);

            //VirtualKeys
            List<TriggerAction> oListTriggerActions = oIntention.TriggerActions;

            // With no trigger actions, an invert-axis checkbox is offered only when the effect at
            // this row index has type 6 or 8. Any other effect gets nothing in column 2.
            if (oListTriggerActions.Count == 0)
            {
                // The bounds check comes before indexing, so a row index past the end of the
                // intention list skips the checkbox instead of throwing.
                if (oProfileEffect.Intentions.Count > 0 && nRowIndex < oProfileEffect.Intentions.Count && (oProfileEffect.Intentions[nRowIndex].ProfileEffect.EffectType == 6 || oProfileEffect.Intentions[nRowIndex].ProfileEffect.EffectType == 8))
                {
                    CheckBox oInvertCheckbox = new CheckBox { Style = FindResource("InvertCheckbox") as Style, IsChecked = oProfileEffect.Intentions[nRowIndex].InvertAxis };
                    oInvertCheckbox.Content = Application.Current.Resources["Invert"];
                    oInvertCheckbox.FontSize = 12;
                    oInvertCheckbox.Height = 25;
                    oInvertCheckbox.Margin = new Thickness(10, 0, 0, 0);
                    oInvertCheckbox.HorizontalContentAlignment = HorizontalAlignment.Left;
                    oInvertCheckbox.VerticalContentAlignment = VerticalAlignment.Center;
                    oInvertCheckbox.Tag = oProfileIntention;
                    oInvertCheckbox.Checked += oInvertCheckbox_Changed;
                    oInvertCheckbox.Unchecked += oInvertCheckbox_Changed;
                    oGrid.ChildrenAddRowCol(oInvertCheckbox, nRowIndex, 2);
                    return;
                }
            }
            else
            {
                // A single trigger action cannot be changed, so a plain label shows its name.
                if (oListTriggerActions.Count == 1)
                {
                    oGrid.ChildrenAddRowCol(new Label { Content = oListTriggerActions[0].Name }, nRowIndex, 2);
                    if (oLblTrigger != null)
                    {
                        oLblTrigger.Visibility = Visibility.Visible;
                    }
                    return;
                }

                // With several trigger actions, a combo box holds one Label per action, each with
                // the TriggerAction in its Tag. The entry whose Type equals the stored selection
                // is preselected. If none matches, for example a stored 0 with no action of type
                // 0, the first entry is chosen.
                ComboBox oCboTriggerActions = new ComboBox { FontSize = 12, Height = 25, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalContentAlignment = VerticalAlignment.Center, Tag = oProfileIntention };
                oGrid.ChildrenAddRowCol(oCboTriggerActions, nRowIndex, 2);
                if (oLblTrigger != null)
                {
                    oLblTrigger.Visibility = Visibility.Visible;
                }

                foreach (TriggerAction oTriggerAction in oListTriggerActions)
                {
                    int nIndex = oCboTriggerActions.Items.Add(new Label { Content = oTriggerAction.Name, Tag = oTriggerAction });
                    if (oProfileIntention != null && oTriggerAction.Type == oProfileIntention.SelectedTriggerAction)
                    {
                        oCboTriggerActions.SelectedIndex = nIndex;
                    }
                }

                if (oCboTriggerActions.SelectedIndex == -1)
                {
                    oCboTriggerActions.SelectedIndex = 0;
                }

                // Subscribed only after the initial selection has been made, so building the combo
                // does not write to the model.
                oCboTriggerActions.SelectionChanged += oCboTri_SelectionChanged;
            }
        }

        /// <summary>
        /// Stores the Type of the chosen trigger action, read from the selected Label's Tag, in the
        /// intention's profile entry.
        /// </summary>
        private void oCboTri_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsInLoad)
            {
                ComboBox oCboTriggerActions = (ComboBox)sender;
                ProfileIntention oProfileIntention = (ProfileIntention)oCboTriggerActions.Tag;
                Label oLblBtnSelectedChanged = (Label)oCboTriggerActions.SelectedItem;

                oProfileIntention.SelectedTriggerAction = ((TriggerAction)oLblBtnSelectedChanged.Tag).Type;
            }
        }

        /// <summary>
        /// Stores the invert flag and saves. The checkbox is two-state, so IsChecked has a value
        /// whenever this runs.
        /// </summary>
        private void oInvertCheckbox_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsInLoad)
            {
                CheckBox oInvertCheckbox = (CheckBox)sender;
                ProfileIntention oProfileIntention = (ProfileIntention)oInvertCheckbox.Tag;
                oProfileIntention.InvertAxis = oInvertCheckbox.IsChecked.Value;
                Save();
            }
        }

        /// <summary>
        /// Adds the generator label and combo on the given row when the effect defines any
        /// generators. Without generators the row is left untouched.
        /// </summary>
        private void AddVisualBoxGenerator(GridRowColumn oGrid, ref int nRowIndex, ProfileEffect oProfileEffect, Effect oEffect)
        {
            //Generator
            if (oEffect.Generators.Count > 0)
            {
                if (oGrid.RowDefinitions.Count <= nRowIndex)
                {
                    oGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(FindResource("RowSize") as double? ?? 28) });
                }

                oGrid.ChildrenAddRowCol(new Label { Content = Application.Current.Resources["Generator"], Style = FindResource("LblEffectValue") as Style }, nRowIndex, 3);

                ComboBox oCboGenerator = new ComboBox { FontSize = FindResource("EffectRowFont") as double? ?? 12, Tag = oProfileEffect, DisplayMemberPath = "Name", SelectedValuePath = "Id", HorizontalAlignment = HorizontalAlignment.Stretch, Height = 23 };
                oCboGenerator.SetValue(MahApps.Metro.Controls.ControlsHelper.CornerRadiusProperty, new CornerRadius(3));
                foreach (Generator oGenerator in oEffect.Generators)
                {
                    oCboGenerator.Items.Add(oGenerator);
                }

                // A stored generator of 0 selects the first item. Any other value is matched
                // against each generator's Id through SelectedValuePath, and an id not in the list
                // leaves the combo with no selection.
                if (oProfileEffect.SelectedGenerator == 0)
                {
                    oCboGenerator.SelectedIndex = 0;
                }
                else
                {
                    oCboGenerator.SelectedValue = oProfileEffect.SelectedGenerator;
                }

                // Attached after the initial selection, so building the combo writes nothing.
                oCboGenerator.SelectionChanged += EffectGeneratorSelectionChanged;

                oGrid.ChildrenAddRowCol(oCboGenerator, nRowIndex, 4, cs: 2);
            }
        }

        /// <summary>
        /// Stores the Id of the selected generator and saves. SelectedValue is unboxed as int,
        /// matching the Id values the combo was filled with.
        /// </summary>
        private void EffectGeneratorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsInLoad)
            {
                ComboBox oGenerator = (ComboBox)sender;
                ProfileEffect oProfileEffect = (ProfileEffect)oGenerator.Tag;
                oProfileEffect.SelectedGenerator = (int)oGenerator.SelectedValue;
                Save();
            }
        }

        /// <summary>
        /// Places one parameter on a row: a label with the hint as tooltip in column 6 and the
        /// editor chosen by parameter type in column 7. A Group parameter instead fills columns 6
        /// and 7 with a group box of nested parameters.
        /// </summary>
        private void AddVisualBoxParameter(GridRowColumn oGrid, ref int nRowIndex, Parameter oParameter, ProfileParameter oProfileParameter, ProfileEffect oProfileEffect)
        {
            Parameter.eParameterType eType = (Parameter.eParameterType)oParameter.Type;

            if (oGrid.RowDefinitions.Count <= nRowIndex)
            {
                oGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(FindResource("RowSize") as double? ?? 28) });
            }

            // A parameter type that matches none of the cases still gets its label and an empty
            // editor grid.
            if (eType != Parameter.eParameterType.Group)
            {
                oGrid.ChildrenAddRowCol(new Label { Content = oParameter.Name, ToolTip = oParameter.Hint, Style = FindResource("LblEffectValue") as Style }, nRowIndex, 6);

                GridRowColumn oGridParameter = new GridRowColumn
                {
                    ColumnDefinitionRange = [new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }]
                };

                switch (eType)
                {
                    case Parameter.eParameterType.Checkbox:
                        AddParameterCheckBox(oParameter, oProfileParameter, oGridParameter);
                        break;
                    case Parameter.eParameterType.DropDown:
                        AddParameterDropDown(oParameter, oProfileParameter, oGridParameter);
                        break;
                    case Parameter.eParameterType.NumericDropDown:
                        AddParameterNumericDropDown(oParameter, oProfileParameter, oGridParameter);
                        break;
                    case Parameter.eParameterType.Slider:
                        AddParameterSlider(oParameter, oProfileParameter, oGridParameter);
                        break;
                    case Parameter.eParameterType.Group:
                        AddParameterGroup(oGrid, nRowIndex, oParameter, oProfileParameter, oGridParameter, oProfileEffect);
                        break;
                }

                oGrid.ChildrenAddRowCol(oGridParameter, nRowIndex, 7);
            }
            else
            {
                // The group box's container spans both parameter columns, because a group has no
                // separate label.
                GridRowColumn oGridGroup = new GridRowColumn { Style = FindResource("GridMargin") as Style, ColumnDefinitionRange = [new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }] };
                AddParameterGroup(oGrid, nRowIndex, oParameter, oProfileParameter, oGridGroup, oProfileEffect);
                oGrid.ChildrenAddRowCol(oGridGroup, nRowIndex, 6, cs: 2);
            }
        }

        /// <summary>
        /// Builds a combo of the dropdown's items. The stored value is parsed as int and matched
        /// through SelectedValuePath "Value". If it cannot be parsed, the dropdown's default is
        /// selected instead.
        /// </summary>
        private void AddParameterDropDown(Parameter oParameter, ProfileParameter oProfileParameter, GridRowColumn oPnlParameter)
        {
            ComboBox oCboParameter = new ComboBox { FontSize = FindResource("EffectRowFont") as double? ?? 12, Tag = oProfileParameter, DisplayMemberPath = "Name", SelectedValuePath = "Value", Height = FindResource("EffectRowSize") as double? ?? 23 };
            foreach (ParameterDropDown.Item oItem in oParameter.DropDown!.Items)
            {
                oCboParameter.Items.Add(oItem);
            }

            // For example, a stored "2" selects the item whose Value is 2. A stored value that
            // parses but matches no item leaves nothing selected.
            if (int.TryParse(oProfileParameter.Value, out int nValue))
            {
                oCboParameter.SelectedValue = nValue;
            }
            else
            {
                oCboParameter.SelectedValue = oParameter.DropDown.DefaultValue;
            }

            oCboParameter.SelectionChanged += ParameterDropDownSelectionChanged;
            oPnlParameter.ChildrenAddRowCol(oCboParameter, c: 0);
        }

        /// <summary>
        /// Builds a numeric spinner bounded by the definition's minimum, maximum and step.
        /// SnapToMultipleOfInterval is false, so a typed value between steps is kept as typed.
        /// </summary>
        private void AddParameterNumericDropDown(Parameter oParameter, ProfileParameter oProfileParameter, GridRowColumn oPnlParameter)
        {
            NumericUpDown oNumParameter = new NumericUpDown { FontSize = FindResource("EffectRowFont") as double? ?? 12, Tag = oProfileParameter, Minimum = oParameter.NumericUpDown!.MinValue, Maximum = oParameter.NumericUpDown.MaxValue, SwitchUpDownButtons = true, Interval = oParameter.NumericUpDown.StepValue, SnapToMultipleOfInterval = false, Height = FindResource("EffectRowSize") as double? ?? 23 };
            // The clear-text button lets the user empty the field.
            // ParameterNumericDropDownValueChanged then restores the parameter's default.
            oNumParameter.SetValue(MahApps.Metro.Controls.TextBoxHelper.ClearTextButtonProperty, true);

            // A stored value that is not numeric falls back to the definition's default.
            if (double.TryParse(oProfileParameter.Value, out double nValue))
            {
                oNumParameter.Value = nValue;
            }
            else
            {
                oNumParameter.Value = oParameter.NumericUpDown.DefaultValue;
            }

            oNumParameter.ValueChanged += ParameterNumericDropDownValueChanged;
            oPnlParameter.ChildrenAddRowCol(oNumParameter, c: 0);
        }

        /// <summary>
        /// Builds a slider with a tick at every step from minimum to maximum, then selects the
        /// stored value or the default. The value is stored when a drag ends, or at once for
        /// keyboard or click changes.
        /// </summary>
        private void AddParameterSlider(Parameter oParameter, ProfileParameter oProfileParameter, GridRowColumn oPnlParameter)
        {
            Slider oSlider = new Slider { FontSize = FindResource("EffectRowFont") as double? ?? 12, Tag = oProfileParameter, Minimum = oParameter.Slider!.MinValue, Maximum = oParameter.Slider.MaxValue, SmallChange = oParameter.Slider.StepValue, LargeChange = oParameter.Slider.StepValue, Height = FindResource("EffectRowSize") as double? ?? 23 };

            // For example, minimum 0, maximum 1 and step 0.25 give ticks at 0, 0.25, 0.5, 0.75 and
            // 1.
            DoubleCollection oTick = [];
            for (double n = oParameter.Slider.MinValue; n <= oParameter.Slider.MaxValue; n += oParameter.Slider.StepValue)
            {
                oTick.Add(n);
            }
            oSlider.Ticks = oTick;

            // Handlers are attached after the initial value is set, so that assignment does not
            // reach the model.
            if (double.TryParse(oProfileParameter.Value, out double nValue))
            {
                oSlider.Value = nValue;
            }
            else
            {
                oSlider.Value = oParameter.Slider.DefaultValue;
            }

            oSlider.ValueChanged += ParameterSliderValueChanged;
            // Thumb drag events bubble up from the slider's thumb. Handling them on the slider
            // lets the drag flag suppress intermediate changes and store the value once when the
            // drag ends.
            oSlider.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler((object sender, DragStartedEventArgs e) => ParameterSliderDragStarted(sender, e)));
            oSlider.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler((object sender, DragCompletedEventArgs e) => ParameterSliderDragCompleted(sender, e)));
            oSlider.ValueChanged += ParameterSliderValueChanged;

            oPnlParameter.ChildrenAddRowCol(oSlider, c: 0);
        }

        /// <summary>
        /// Builds a checkbox for a parameter stored as "1" or "0".
        /// </summary>
        private void AddParameterCheckBox(Parameter oParameter, ProfileParameter oProfileParameter, GridRowColumn oPnlParameter)
        {
            CheckBox oCheckParameter = new CheckBox { FontSize = FindResource("EffectRowFont") as double? ?? 12, Tag = oProfileParameter, Height = FindResource("EffectRowSize") as double? ?? 23 };
            // Only an integer value of exactly 1 counts as checked. A value that cannot be parsed
            // falls back to the definition's checkbox default, again compared with 1.
            if (int.TryParse(oProfileParameter.Value, out int nValue))
            {
                oCheckParameter.IsChecked = nValue == 1;
            }
            else
            {
                oCheckParameter.IsChecked = oParameter.Checkbox!.DefaultValue == 1;
            }

            oCheckParameter.Checked += ParameterCheckBoxChecked;
            oCheckParameter.Unchecked += ParameterCheckBoxChecked;
            oPnlParameter.ChildrenAddRowCol(oCheckParameter, c: 0);
        }

        /// <summary>
        /// Wraps a group parameter's sub-parameters in a GroupBox holding its own grid, lays them
        /// out with AddVisualBoxParameter, and makes sure the outer grid has a row for each of
        /// them.
        /// </summary>
        private void AddParameterGroup(Grid oGrid, int nRowIndex, Parameter oParameter, ProfileParameter oProfileParameter, GridRowColumn oPnlParameter, ProfileEffect oProfileEffect)
        {
            GroupBox oParameterGroup = new GroupBox { Tag = oProfileParameter, Header = oParameter.Name, Margin = new Thickness(3) };

            oPnlParameter.ChildrenAddRowCol(oParameterGroup, c: 0);

            // The first four columns are held at zero width, so only the last two, auto-sized
            // columns take space inside the group box.
            GridRowColumn oPnlGroupInto = new GridRowColumn
            {
                Style = FindResource("GridMargin") as Style,
                ColumnDefinitionRange =
                [
                    new ColumnDefinition { MaxWidth = 0 },
                    new ColumnDefinition { MaxWidth = 0 },
                    new ColumnDefinition { MaxWidth = 0 },
                    new ColumnDefinition { MaxWidth = 0 },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                ]
            };
            oParameterGroup.Content = oPnlGroupInto;

            int nRowGroupIndex = 0;

            // The index is a local copy, so advancing it only decides how many outer rows are
            // created here. The caller's row index does not change.
            nRowIndex++;
            if (oGrid.RowDefinitions.Count <= nRowIndex)
            {
                oGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(FindResource("RowSize") as double? ?? 28) });
            }

            // Sub-parameters are looked up and created in the effect's flat Parameters list, not
            // in a nested list, so their ids share one namespace with the top-level parameters.
            foreach (Parameter oEffectParameter in oParameter?.Group?.Parameters!)
            {
                ProfileParameter oSubProfileParameter = oProfileParameter.ProfileEffect.Parameters.Where(i => i.Id == oEffectParameter.Id).FirstOrDefault();
                if (oSubProfileParameter == null)
                {
                    oSubProfileParameter = new ProfileParameter { Id = oEffectParameter.Id, DataType = oEffectParameter.DataType, Value = oEffectParameter.DefaultValue };
                    oProfileParameter.ProfileEffect.Parameters.Add(oSubProfileParameter);
                    oProfileParameter.ProfileEffect.AfterJsonLoad();
                }

                AddVisualBoxParameter(oPnlGroupInto, ref nRowGroupIndex, oEffectParameter, oSubProfileParameter, oProfileEffect);
                nRowGroupIndex++;
                nRowIndex++;
                if (oGrid.RowDefinitions.Count <= nRowIndex)
                {
                    oGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(FindResource("RowSize") as double? ?? 28) });
                }
            }

            // The span is the final row count here plus one. The grid limits a span that runs past
            // its last row.
            Grid.SetRowSpan(oPnlParameter, nRowIndex + 1);
        }

        /// <summary>
        /// Entry point for creating a new group in the current profile. ShowMsgGroup without a
        /// group argument creates one.
        /// </summary>
        public void AddGroup()
        {
            ShowMsgGroup(Profile);
        }

        /// <summary>
        /// Builds a group's expander header: a checkbox showing GetGroupState, the group name, a
        /// note spanning three columns, and an edit button whose popup offers rename and delete.
        /// </summary>
        private GridRowColumn AddHeaderGroup(ProfileGroup oProfileGroup)
        {
            GridRowColumn oGridHeader = new GridRowColumn
            {
                Style = FindResource("TabControlGridHeader") as Style,
                ColumnDefinitionRange =
                [
                    new ColumnDefinition { Width = new GridLength(230, GridUnitType.Pixel) },
                    new ColumnDefinition { Width = new GridLength(90, GridUnitType.Pixel) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(40, GridUnitType.Pixel) }
                ],
                Name = "ExpanderHeader"
            };

            TextBlock oLblTitle = new TextBlock { Text = oProfileGroup.Name, Style = FindResource("SLblTitleGroup") as Style };
            // The checkbox can start undetermined (null) when only some effects are enabled. It is
            // not three-state, so a click sets it to true or false.
            CheckBox oCheckBox = new CheckBox { IsChecked = GetGroupState(oProfileGroup), Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Left, Tag = oProfileGroup };
            oCheckBox.Checked += m_oChkEnable_Checkchange;
            oCheckBox.Unchecked += m_oChkEnable_Checkchange;

            TextBox oTxtNote = new TextBox { Text = oProfileGroup.Note, Style = FindResource("Note") as Style, Tag = oProfileGroup };
            oTxtNote.TextChanged += TextChanged;
            oTxtNote.GotFocus += TextGotFocus;
            oTxtNote.LostFocus += TextLostFocus;

            Button oRemove = new Button { Style = FindResource("BtnGroupEdit") as Style };
            oRemove.Click += m_oBtnDrop_Click;

            Popup oDropDown = new Popup { StaysOpen = false, Name = "PopupProfileGroup" + oProfileGroup.Id.Replace("-", "") };
            oDropDown.PlacementTarget = oRemove;

            Border oBorder = new Border { Style = FindResource("BorderPopup") as Style };

            Button oBtnEdit = new Button { Content = Application.Current.Resources["Edit"], Style = FindResource("BtnPopup") as Style, Tag = oProfileGroup };
            oBtnEdit.Click += m_oBtnEffectGroupEdit_Click;

            Button oBtnDelete = new Button { Content = Application.Current.Resources["Delete"], Style = FindResource("BtnPopup") as Style, Tag = oProfileGroup };
            oBtnDelete.Click += m_oBtnEffectGroupDelete_Click;

            oBorder.Child = new StackPanelRange { ChildrenRange = [oBtnEdit, oBtnDelete] };
            oRemove.Tag = oDropDown;
            oDropDown.Child = oBorder;

            oGridHeader.ChildrenAddRowCol(new StackPanelRange { Orientation = Orientation.Horizontal, ChildrenRange = [oCheckBox, oLblTitle], Style = FindResource("PnlPopup") as Style }, cs: 2);
            oGridHeader.ChildrenAddRowCol(oTxtNote, c: 2, cs: 3);
            oGridHeader.ChildrenAddRowCol(oRemove, c: 5);

            return oGridHeader;
        }

        /// <summary>
        /// Summarises a group's enabled state for its checkbox. A disabled group gives false.
        /// Otherwise the first disabled effect found in any child profile gives null, and true
        /// means every effect is enabled. For example, an enabled group with effects enabled,
        /// disabled and enabled gives null.
        /// </summary>
        private bool? GetGroupState(ProfileGroup oProfileGroup)
        {
            if (!oProfileGroup.Enabled)
            {
                return false;
            }

            foreach (Profile oProfile in oProfileGroup.Profiles)
            {
                foreach (ProfileEffect oProfileEffect in oProfile.Effects)
                {
                    if (!oProfileEffect.Enabled)
                    {
                        return null;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a tab control with one tab per child profile and a final "+" tab. Each child tab
        /// holds a mapping row, a note, the child's effects as expanders, an add-effect button and
        /// an edit popup. The tab recorded in Memory.ProfileEffectSelecteds is reselected.
        /// </summary>
        private MetroTabControl AddBoxGroup(ProfileGroup oProfileGroup)
        {
            // TryGetValue leaves oProfileTemp null when the group has no remembered tab, and then
            // no tab is explicitly selected.
            Memory.ProfileEffectSelecteds.TryGetValue(oProfileGroup, out Profile? oProfileTemp);
            Profile? oProfile = oProfileTemp;

            MetroTabControl oBoxGroup = new MetroTabControl { Tag = oProfileGroup };
            oBoxGroup.SelectionChanged += TabControlProfileGroup_SelectionChanged;

            int nIndex = 0;
            foreach (Profile oChildProfile in oProfileGroup.Profiles)
            {
                MetroTabItem oTabItem = new MetroTabItem { Tag = oChildProfile, Header = oChildProfile.Name, TabIndex = nIndex++ };

                StackPanel oStackPanel = new StackPanel { Style = FindResource("TabControlPanel") as Style };

                GridRowColumn oGridHeader = new GridRowColumn
                {
                    Style = FindResource("GridMargin") as Style,
                    ColumnDefinitionRange =
                    [
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(35, GridUnitType.Pixel) }
                    ]
                };

                Grid oGridMapping = new Grid();
                oGridMapping.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Button oBtnFx = new Button();
                // This IntentionCall has no ProfileIntention, so Input routes a captured mapping
                // to the child profile's own InputMappings, where it is checked for duplicates
                // against sibling profiles.
                oBtnFx.Tag = new IntentionCall { BtnFx = oBtnFx, Profile = oChildProfile };
                oBtnFx.Click += m_oBtnFx_Click;

                oGridMapping.Children.Add(oBtnFx);
                Grid.SetColumn(oBtnFx, 0);

                // The same first-mapping display and missing-device styling as for intentions,
                // applied to the child profile's mapping.
                if (oChildProfile.InputMappings.Count > 0)
                {
                    oBtnFx.Content = BindingInput.InputString(oChildProfile.InputMappings[0], Profile.GetDevice(oChildProfile.InputMappings[0].DeviceId));

                    Device? device = Profile.GetDevice(oChildProfile.InputMappings[0].DeviceId);
                    if (device != null)
                    {
                        if (BindingInput.GetInstance().IsDeviceMissing(device.VendorId, device.ProductId))
                        {
                            oBtnFx.Style =
                                FindResource("BtnMissingFxWithClear") as Style;
                        }
                        else
                        {
                            oBtnFx.Style = FindResource("BtnFxWithClear") as Style;
                        }
                    }
                    else
                    {
                        oBtnFx.Style = FindResource("BtnFxWithClear") as Style;
                    }

                    oGridMapping.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

                    Button oBtnFxCancel = new Button { Style = FindResource("BtnFxClear") as Style, Tag = oBtnFx.Tag };
                    oBtnFxCancel.Click += m_oBtnFxCancel_Click;
                    oBtnFxCancel.Content = new Image { Source = new BitmapImage(new Uri($"pack://application:,,,/{Assembly.GetEntryAssembly().GetName().Name};component/Img/Icon18-cancel.png")) };

                    oGridMapping.Children.Add(oBtnFxCancel);
                    Grid.SetColumn(oBtnFxCancel, 1);
                }
                else
                {
                    oBtnFx.Content = Application.Current.Resources["BtnMapping"];
                    oBtnFx.Style = FindResource("BtnFx") as Style;
                }

                TextBox oTxtNote = new TextBox { Text = oChildProfile.Note, Style = FindResource("Note") as Style, Margin = new Thickness(3, 0, 0, 0), Tag = oChildProfile };
                oTxtNote.TextChanged += TextChanged;
                oTxtNote.GotFocus += TextGotFocus;
                oTxtNote.LostFocus += TextLostFocus;

                oGridHeader.ChildrenAddRowCol(oGridMapping, c: 1);
                oGridHeader.ChildrenAddRowCol(oTxtNote, c: 2, cs: 2);
                oStackPanel.Children.Add(oGridHeader);

                // Effects inside a tab are named "GroupEffect". The collapse-all and expand-all
                // handlers use that name to tell them from top-level expanders.
                foreach (ProfileEffect oProfileEffect in oChildProfile.Effects)
                {
                    Effect? oEffect = DatabaseManager.GetEffect(oProfileEffect.EffectType);
                    // As at the top level, an effect type unknown to the database is not shown,
                    // and its data stays in the sub-profile.
                    if (oEffect == null)
                        continue;
                    Expander oExpander = new Expander
                    {
                        Header = AddHeaderEffect(oChildProfile, oProfileEffect, oEffect),
                        IsExpanded = oProfileEffect.IsExpanded,
                        Content = AddBoxEffect(oProfileEffect, oEffect),
                        Style = FindResource("ExpanderEffect") as Style,
                        Tag = oProfileEffect,
                        Name = "GroupEffect"
                    };

                    oExpander.Expanded += ExpendedEffect;
                    oExpander.Collapsed += ExpendedEffect;
                    oExpander.MouseRightButtonUp += ExpanderHeader_MouseRightButtonUp;
                    oStackPanel.Children.Add(oExpander);

                    // A newly added effect inside a group sets the group as scroll target with
                    // ScrollToGroupTop false. Load, which is building this group's expander, then
                    // appends the bottom label and scrolls there.
                    if (oProfileEffect == Memory.ScrollToEffect)
                    {
                        Memory.ScrollToGroup = oProfileGroup;
                        Memory.ScrollToGroupTop = false;
                        Memory.ScrollToEffect = null;
                    }
                }

                //Add Effect plus
                Button oBtnAddEffect = new Button { Content = Application.Current.Resources["BtnNewEffectGroup"], Width = 220, Tag = oChildProfile, HorizontalAlignment = HorizontalAlignment.Left, Height = 29, Style = FindResource("RoundButton") as Style, Margin = new Thickness(3, 0, 5, 3) };
                // The button's Tag is the child profile, so the new effect is added to that
                // sub-profile and not to the top-level profile.
                oBtnAddEffect.Click += BtnAddEffect_Click;
                oStackPanel.Children.Add(oBtnAddEffect);

                Button oRemove = new Button { Style = FindResource("BtnGroupEdit") as Style };
                oRemove.Click += m_oBtnDrop_Click;

                Popup oDropDown = new Popup { StaysOpen = false, Name = "PopupChildProfiles" + oChildProfile.Id?.Replace("-", "") };
                oDropDown.PlacementTarget = oRemove;

                Border oBorder = new Border { Style = FindResource("BorderPopup") as Style };

                // Edit and delete each get an anonymous Tag carrying both the group and the child
                // profile, read back through dynamic.
                Button oBtnEdit = new Button { Content = Application.Current.Resources["Edit"], Style = FindResource("BtnPopup") as Style, Tag = new { oProfileGroup, oChildProfile } };
                oBtnEdit.Click += m_oBtnGroupChildEdit_Click;

                Button oBtnDelete = new Button { Content = Application.Current.Resources["Delete"], Style = FindResource("BtnPopup") as Style, Tag = new { oProfileGroup, oChildProfile } };
                oBtnDelete.Click += m_oBtnGroupChildDelete_Click;

                oBorder.Child = new StackPanelRange { ChildrenRange = [oBtnEdit, oBtnDelete], Style = FindResource("PnlPopup") as Style };
                oRemove.Tag = oDropDown;
                oDropDown.Child = oBorder;

                oGridHeader.ChildrenAddRowCol(oRemove, c: 5);

                oTabItem.Content = oStackPanel;
                oBoxGroup.Items.Add(oTabItem);

                // Selection is made after the tab is added. IsInLoad suppresses the
                // SelectionChanged handler while this happens.
                if (oChildProfile == oProfile)
                {
                    oTabItem.IsSelected = true;
                }
            }

            // Added last, so "+" always follows the child tabs.
            AddVisualBoxGroupPlusButton(oProfileGroup, oBoxGroup);

            return oBoxGroup;
        }

        /// <summary>
        /// Opens the rename dialog for the child profile stored in the button's anonymous Tag,
        /// after closing its popup.
        /// </summary>
        private void m_oBtnGroupChildEdit_Click(object sender, RoutedEventArgs e)
        {
            if (Profile != null)
            {
                Button oBtnGroupChildEdit = (Button)sender;
                dynamic? oTag = oBtnGroupChildEdit?.Tag;
                Profile oChildProfile = oTag?.oChildProfile;
                ProfileGroup? oProfileGroup = oTag?.oProfileGroup;
                ClosePopup(oBtnGroupChildEdit);

                if (oChildProfile != null)
                {
                    ShowMsgSubProfile(oProfileGroup, oChildProfile);
                }
            }
        }

        /// <summary>
        /// Asks for confirmation and removes the child profile from its group. If that empties the
        /// group, a default child is added right away, so a group never ends up without children
        /// here.
        /// </summary>
        private async void m_oBtnGroupChildDelete_Click(object sender, RoutedEventArgs e)
        {
            if (Profile != null)
            {
                Button oBtnGroupChildEdit = (Button)sender;
                dynamic? oTag = oBtnGroupChildEdit?.Tag;
                Profile oChildProfile = oTag?.oChildProfile;
                ProfileGroup? oProfileGroup = oTag?.oProfileGroup;
                ClosePopup(oBtnGroupChildEdit);

                if (oChildProfile != null)
                {
                    if (await m_oFormParent.ShowMessageAsync((string)Application.Current.Resources["MsgDeleteSelectorTitle"], string.Format((string)Application.Current.Resources["MsgDeleteSelectorQuestion"], oChildProfile.Name, oProfileGroup.Name), MessageDialogStyle.AffirmativeAndNegative) == MessageDialogResult.Affirmative)
                    {
                        oProfileGroup.Profiles.Remove(oChildProfile);

                        if (oProfileGroup.Profiles.Count == 0)
                        {
                            oProfileGroup.AddProfile(GetDefaultGroupProfile(oChildProfile));
                        }

                        Load();
                    }
                }
            }
        }

        /// <summary>
        /// Adds the "+" tab. The TabItem itself has no Tag, unlike child tabs, and
        /// TabControlProfileGroup_SelectionChanged relies on that to recognise it. Its button also
        /// opens the new-sub-profile dialog.
        /// </summary>
        private void AddVisualBoxGroupPlusButton(ProfileGroup oProfileGroup, MetroTabControl oTbl)
        {
            MetroTabItem oTabItemPlus = new MetroTabItem { Header = new Label { Content = "+", Tag = oProfileGroup } };

            Grid oGridPlus = new Grid();
            oGridPlus.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            oGridPlus.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            oGridPlus.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            oGridPlus.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            oGridPlus.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            oGridPlus.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Button oBtnAddGroup = new Button { Content = Application.Current.Resources["BtnNewGroup"], Style = FindResource("RoundButton") as Style, Width = 100, Tag = oProfileGroup, HorizontalAlignment = HorizontalAlignment.Left };

            oGridPlus.Children.Add(oBtnAddGroup);
            Grid.SetRow(oBtnAddGroup, 1);
            Grid.SetColumn(oBtnAddGroup, 1);
            oBtnAddGroup.Click += AddGroupTab_Click;
            oTabItemPlus.Content = oGridPlus;

            oTbl.Items.Add(oTabItemPlus);
        }

        /// <summary>
        /// Walks up the logical parents of a popup command button until it reaches the Popup and
        /// closes it. For a delete button the path is Button, StackPanelRange, Border, Popup. If no
        /// Popup is found the walk ends at the root without doing anything.
        /// </summary>
        private void ClosePopup(FrameworkElement oCtrl)
        {
            if (oCtrl is Popup oParentPopup)
            {
                oParentPopup.IsOpen = false;
            }
            else
            {
                if (oCtrl?.Parent is FrameworkElement oParent)
                {
                    ClosePopup(oParent);
                }
            }
        }

        /// <summary>
        /// Applies a captured input to whatever an IntentionCall targets. An intention entry takes
        /// precedence over a profile. A call with neither does nothing.
        /// </summary>
        public void Input(EventInputArgs e, IntentionCall oIntentionCall)
        {
            if (oIntentionCall.ProfileIntention != null)
            {
                InputProfileIntention(e, oIntentionCall.ProfileIntention);
            }
            else if (oIntentionCall.Profile != null)
            {
                InputProfileAsync(e, oIntentionCall.Profile);
            }
        }

        /// <summary>
        /// Handles a captured input for a child profile. A non-empty capture is checked against
        /// sibling profiles, and a duplicate shows an error without changing anything. An empty
        /// capture clears the profile's mappings. Either change is followed by a rebuild.
        /// </summary>
        private async void InputProfileAsync(EventInputArgs e, Profile? oProfile)
        {
            // Only the first captured mapping is stored. It is added if the profile has none,
            // otherwise merged into the existing first mapping.
            if (e.Value.Length > 0)
            {
                if (ValidateInputProfile(e.Value, oProfile))
                {
                    if (oProfile.InputMappings.Count == 0)
                    {
                        oProfile.InputMappings.Add(e.Value[0]);
                    }
                    else
                    {
                        oProfile.InputMappings[0].Merge(e.Value[0]);
                    }

                    Load();
                }
                else
                {
                    await m_oFormParent.ShowMessageAsync((string)Application.Current.Resources["Error"], (string)Application.Current.Resources["ErrorInputExists"]);
                }
            }
            else
            {
                // An empty capture array means the mapping was cleared.
                oProfile.InputMappings.Clear();
                Load();
            }
        }

        /// <summary>
        /// Rejects a capture equal to another profile's mappings within the same root group, the
        /// profile itself excluded. Only siblings with the same number of mappings as the capture
        /// are compared. For example, a one-mapping capture is compared only with siblings holding
        /// exactly one mapping. RootGroup is dereferenced, so the profile must belong to a group.
        /// </summary>
        private bool ValidateInputProfile(InputMapping[] aInputMappings, Profile oProfile)
        {
            foreach (Profile oProfileTemp in oProfile.RootGroup.Profiles.Where(p => p.Id != oProfile.Id))
            {
                if (oProfileTemp?.InputMappings?.Count == aInputMappings.Length)
                {
                    if (EqualInputProfile(aInputMappings, oProfileTemp))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// True when every captured mapping has an Equals match among the profile's mappings.
        /// Together with the equal counts checked by the caller, this treats the two sets as the
        /// same mapping.
        /// </summary>
        private bool EqualInputProfile(InputMapping[] aInputMappings, Profile oProfile)
        {
            foreach (InputMapping oInputMapping in aInputMappings)
            {
                if (!oProfile.InputMappings.Any(o => o.Equals(oInputMapping)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Handles a captured input for an effect intention the same way, but with no duplicate
        /// check: the first value is added or merged, and an empty capture clears the mappings. The
        /// view is rebuilt in every case.
        /// </summary>
        private void InputProfileIntention(EventInputArgs e, ProfileIntention oProfileIntention)
        {
            if (e.Value.Length > 0)
            {
                if (oProfileIntention.InputMappings.Count == 0)
                {
                    oProfileIntention.InputMappings.Add(e.Value[0]);
                }
                else
                {
                    oProfileIntention.InputMappings[0].Merge(e.Value[0]);
                }
            }
            else
            {
                oProfileIntention.InputMappings.Clear();
            }

            Load();
        }

        /// <summary>
        /// Opens the parent window's mapping popup. The IntentionCall is handed over so the
        /// captured result can be routed back through Input.
        /// </summary>
        private void PopMapping_Open(IntentionCall oIntentionCall)
        {
            m_oFormParent.ShowPopupMappingAsync(oIntentionCall);
        }

        /// <summary>
        /// Updates the level bars from a batch of meter readings, marshalling the work onto the UI
        /// thread. The active check is repeated inside the invoked delegate because metering can be
        /// switched off between queuing and running.
        /// </summary>
        public void VuMeterEvent(BindingInput.VuMeter[] aVuMeters)
        {
            try
            {
                // Skipped during Load, while the bar list is being rebuilt.
                if (m_cVuMeter != null && !IsInLoad && BindingInput.IsVuMeterActive())
                {
                    Dispatcher.Invoke(() =>
                    {
                        if (!BindingInput.IsVuMeterActive())
                        {
                            return;
                        }

                        try
                        {
                            foreach (BindingInput.VuMeter oVuMeter in aVuMeters)
                            {
                                // A reading matches a bar by effect id and owning profile id. An
                                // effect with no profile is compared through an empty id.
                                VuMeter? oVuMeterTemp = m_cVuMeter?.FirstOrDefault(v => oVuMeter.EventIntentions.m_nEffectId == v.ProfileEffect.Id && oVuMeter.EventIntentions.m_sProfileId == (v.ProfileEffect?.Profile?.Id ?? ""));
                                if (oVuMeterTemp != null)
                                {
                                    // Readings are scaled by 100 to fit the progress bar's default
                                    // 0 to 100 range. For example, 0.42 becomes 42.
                                    oVuMeterTemp.ProgressBar.Value = oVuMeter.Value * 100;
                                }
                            }
                        }
                        catch (TaskCanceledException e1)
                        {
                            Debug.WriteLine(e1.Message);
                        }
                        catch (InvalidOperationException e2)
                        {
                            Debug.WriteLine(e2.Message);
                        }
                    });
                }
            }
            catch (TaskCanceledException e1)
            {
                Debug.WriteLine(e1.Message);
            }
            catch (InvalidOperationException e2)
            {
                Debug.WriteLine(e2.Message);
            }
        }

        /// <summary>
        /// Handles both effect and group enable checkboxes, then rebuilds the view so every header
        /// and group state is redrawn.
        /// </summary>
        private void m_oChkEnable_Checkchange(object sender, RoutedEventArgs e)
        {
            if (!IsInLoad)
            {
                if (sender is CheckBox oCheckBox)
                {
                    if (oCheckBox.Tag is ProfileEffect oProfileEffect)
                    {
                        oProfileEffect.Enabled = oCheckBox.IsChecked.Value;

                        ProfileGroup? oProfileGroup = oProfileEffect.Profile?.RootGroup;
                        if (oProfileGroup != null)
                        {
                            // Turning an effect on inside a group always enables the group.
                            // Turning one off disables the group only when no effect in any of its
                            // child profiles is still enabled.
                            if (oCheckBox.IsChecked.Value)
                            {
                                oProfileEffect.Profile.RootGroup.Enabled = true;
                            }
                            else
                            {
                                // For example, a group with two children holding three effects in
                                // total stays enabled while at least one of the three is enabled.
                                bool bChange = true;
                                foreach (Profile oProfile in oProfileGroup.Profiles)
                                {
                                    foreach (ProfileEffect oProf in oProfile.Effects)
                                    {
                                        if (oProf.Enabled)
                                        {
                                            bChange = false;
                                        }
                                    }
                                }

                                if (bChange)
                                {
                                    oProfileGroup.Enabled = false;
                                }
                            }
                        }
                    }
                    else if (oCheckBox.Tag is ProfileGroup oProfileGroup)
                    {
                        // A group checkbox sets the group and every effect in every child profile
                        // to the same value, so after the rebuild GetGroupState shows true or
                        // false, never undetermined.
                        oProfileGroup.Enabled = oCheckBox.IsChecked.Value;
                        foreach (Profile oProfile in oProfileGroup.Profiles)
                        {
                            foreach (ProfileEffect oProfileEffectTemp in oProfile.Effects)
                            {
                                oProfileEffectTemp.Enabled = oProfileGroup.Enabled;
                            }
                        }
                    }

                    Load();
                }
            }
        }

        /// <summary>
        /// Starts the add-effect flow for the child profile held in the button's Tag, ignoring a
        /// button without one.
        /// </summary>
        private void BtnAddEffect_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button oBtnAddEffect)
            {
                Profile oChildProfile = oBtnAddEffect.Tag as Profile;

                if (oChildProfile != null)
                {
                    AddFX(oChildProfile);
                }
            }
        }

        /// <summary>
        /// Starts the add-effect flow for the top-level profile.
        /// </summary>
        public void AddFX()
        {
            if (Profile != null)
            {
                AddFX(Profile);
            }
        }

        /// <summary>
        /// Opens the parent window's effect chooser for the given profile.
        /// </summary>
        private void AddFX(Profile? oProfile)
        {
            m_oFormParent.ShowPopChoosingFxAsync(oProfile);
        }

        /// <summary>
        /// Creates a new enabled effect of the chosen type with a fresh id, the effect's default
        /// generator, one intention entry per defined intention using its default trigger action,
        /// and one parameter per definition using its default value. It then marks the effect as
        /// scroll target and rebuilds.
        /// </summary>
        public void AddFX(Profile oProfile, Effect oEffect)
        {
            // The id comes from the database manager for the profile the effect is added to, which
            // may be a sub-profile.
            ProfileEffect oProfileEffect = new ProfileEffect { Id = DatabaseManager.GetNextProfileEffectID(oProfile), EffectType = oEffect.Id, Enabled = true, SelectedGenerator = oEffect.DefaultGenerator };

            foreach (Intention oIntention in oEffect.Intentions)
            {
                ProfileIntention oProfileIntention = new ProfileIntention { Id = oIntention.Id, SelectedTriggerAction = oIntention.DefaultTriggerAction };

                foreach (InputMapping oInputMapping in oProfileIntention.InputMappings)
                {
                    oProfileIntention.InputMappings.Add(new InputMapping { ControlId = oInputMapping.ControlId, EventType = oInputMapping.EventType, KeyName = oInputMapping.KeyName, Value = oInputMapping.Value });
                }

                oProfileEffect.Intentions.Add(oProfileIntention);
            }

            foreach (Parameter oParameter in oEffect.Parameters)
            {
                oProfileEffect.Parameters.Add(new ProfileParameter { Id = oParameter.Id, DataType = oParameter.DataType, Value = oParameter.DefaultValue });
            }

            // Set before Load so the rebuild scrolls to the new effect: directly at top level, or
            // through the bottom of its group inside a tab.
            Memory.ScrollToEffect = oProfileEffect;
            oProfile.Effects.Add(oProfileEffect);
            oProfile.AfterJsonLoad();
            Load();
        }

        /// <summary>
        /// Opens the mapping popup for the IntentionCall in the button's Tag. The handler is
        /// detached during the call and re-attached in finally, so it stays attached even if
        /// opening fails.
        /// </summary>
        private void m_oBtnFx_Click(object sender, EventArgs e)
        {
            if (sender is Button oBtnFx)
            {
                try
                {
                    oBtnFx.Click -= m_oBtnFx_Click;
                    PopMapping_Open((IntentionCall)oBtnFx.Tag);
                }
                finally
                {
                    oBtnFx.Click += m_oBtnFx_Click;
                }
            }
        }

        /// <summary>
        /// Clears the mappings of the intention, or else the profile, referred to by the shared
        /// IntentionCall, then rebuilds so the mapping button goes back to its unmapped style.
        /// </summary>
        private void m_oBtnFxCancel_Click(object sender, EventArgs e)
        {
            if (sender is Button oBtnFxCancel)
            {
                if (oBtnFxCancel.Tag is IntentionCall oIntentionCall)
                {
                    if (oIntentionCall.ProfileIntention != null)
                    {
                        oIntentionCall.ProfileIntention.InputMappings.Clear();
                    }
                    else if (oIntentionCall.Profile != null)
                    {
                        oIntentionCall.Profile.InputMappings.Clear();
                    }

                    Load();
                }
            }
        }

        /// <summary>
        /// Opens the new-sub-profile dialog for the group stored in the clicked element's Tag.
        /// </summary>
        private void AddGroupTab_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement oCtrl)
            {
                if (oCtrl.Tag is ProfileGroup oProfileGroup)
                {
                    ShowMsgSubProfile(oProfileGroup);
                }
            }
        }

        /// <summary>
        /// Creates a group, when oGroup is null, or renames an existing one. The entered name is
        /// trimmed to MaxProfileLength, and an empty or whitespace result does nothing. A name
        /// matching another group of the profile, ignoring case, scrolls to that group and shows an
        /// error. Otherwise the name is applied, and a new group gets a default child, is added and
        /// becomes the scroll target.
        /// </summary>
        private async void ShowMsgGroup(Profile? oProfile, ProfileGroup oGroup = null)
        {
            if (Profile != null)
            {
                string sResult;
                if (oGroup == null)
                {
                    oGroup = new ProfileGroup { Id = DatabaseManager.GetNextProfileGroupID(oProfile) };
                    sResult = await m_oFormParent.ShowInputAsync((string)Application.Current.Resources["MsgAddGroupTitle"], string.Format((string)Application.Current.Resources["MsgAddGroupQuestion"], oProfile.Name));
                }
                else
                {
                    sResult = await m_oFormParent.ShowInputAsync((string)Application.Current.Resources["MsgUpdateGroupTitle"], string.Format((string)Application.Current.Resources["MsgUpdateGroupQuestion"], oGroup.Name, oProfile.Name), new MetroDialogSettings { DefaultText = oGroup.Name });
                }

                // The maximum length is read from application resources as an int, so that
                // resource must be an integer.
                sResult = Tools.TrimProfileName(sResult, (int)Application.Current.Resources["MaxProfileLength"]);

                if (!string.IsNullOrWhiteSpace(sResult))
                {
                    // The group being renamed is excluded, so keeping its own name, or changing
                    // only its case, is not a duplicate.
                    IEnumerable<ProfileGroup> cProfilesDuplicated = oProfile.Groups.Where(p => p != oGroup && p.Name.Equals(sResult, StringComparison.InvariantCultureIgnoreCase));
                    if (cProfilesDuplicated.Any())
                    {
                        Memory.ScrollToGroup = cProfilesDuplicated.First();
                        Memory.ScrollToGroupTop = true;
                        await m_oFormParent.ShowMessageAsync((string)Application.Current.Resources["Error"], (string)Application.Current.Resources["ErrorGroupExists"]);
                        Load();
                        return;
                    }
                    else
                    {
                        oGroup.Name = sResult;
                        // Only a group not yet in the profile is added. A renamed group is already
                        // there, so renaming only changes its name before the rebuild.
                        if (!oProfile.Groups.Where(g => g == oGroup).Any())
                        {
                            if (oGroup.Profiles.Count == 0)
                            {
                                oGroup.AddProfile(GetDefaultGroupProfile(oProfile));
                            }

                            oProfile.AddGroup(oGroup);

                            Memory.ScrollToGroup = oGroup;
                            Memory.ScrollToGroupTop = true;

                            // Dictionary.Add would throw on an existing key. A group created here
                            // is a new object, so its key cannot be present yet.
                            Memory.ProfileEffectSelecteds.Add(oGroup, oProfile);
                        }

                        Load();
                    }
                }
            }
        }

        /// <summary>
        /// Creates the placeholder child profile used when a group is created or its last child is
        /// deleted. It takes its name from the GroupDefault resource and its id from the database
        /// manager.
        /// </summary>
        private static Profile GetDefaultGroupProfile(Profile oProfile)
        {
            return new Profile { Id = DatabaseManager.GetNextProfileGroupID(oProfile), Name = (string)Application.Current.Resources["GroupDefault"], Type = 0 };
        }

        /// <summary>
        /// Creates a child profile in a group, when oChildProfile is null, or renames one. A name
        /// already used by another child, ignoring case, makes that child the selected tab and
        /// shows an error. Otherwise the name is applied, a new child is added, and it becomes the
        /// group's selected tab. The view is rebuilt in every case, even when the dialog gives no
        /// name.
        /// </summary>
        private async void ShowMsgSubProfile(ProfileGroup oGroup, Profile? oChildProfile = null)
        {
            string sResult;
            if (oChildProfile == null)
            {
                sResult = await m_oFormParent.ShowInputAsync((string)Application.Current.Resources["MsgAddSelectorTitle"], string.Format((string)Application.Current.Resources["MsgAddSelectorQuestion"], oGroup.Name));
            }
            else
            {
                sResult = await m_oFormParent.ShowInputAsync((string)Application.Current.Resources["MsgUpdateSelectorTitle"], string.Format((string)Application.Current.Resources["MsgUpdateSelectorQuestion"], oChildProfile.Name, oGroup.Name), new MetroDialogSettings { DefaultText = oChildProfile.Name });
            }

            sResult = Tools.TrimProfileName(sResult, (int)Application.Current.Resources["MaxProfileLength"]);

            if (!string.IsNullOrWhiteSpace(sResult))
            {
                bool bAdd = false;
                if (oChildProfile == null)
                {
                    oChildProfile = new Profile { Id = DatabaseManager.GetNextProfileID(), Type = 0 };
                    bAdd = true;
                }

                // The child being renamed is excluded, so keeping its own name is accepted.
                IEnumerable<Profile> cProfilesDuplicated = oGroup.Profiles.Where(p => p != oChildProfile && p.Name.Equals(sResult, StringComparison.InvariantCultureIgnoreCase));
                if (cProfilesDuplicated.Any())
                {
                    // The existing child's tab is remembered as the group's selection, so after
                    // the error the rebuild opens it.
                    if (Memory.ProfileEffectSelecteds.ContainsKey(oGroup))
                    {
                        Memory.ProfileEffectSelecteds[oGroup] = cProfilesDuplicated.First();
                    }
                    else
                    {
                        Memory.ProfileEffectSelecteds.Add(oGroup, cProfilesDuplicated.First());
                    }

                    await m_oFormParent.ShowMessageAsync((string)Application.Current.Resources["Error"], (string)Application.Current.Resources["ErrorProfileExistsGroup"]);
                    Load();
                    return;
                }
                else
                {
                    oChildProfile.Name = sResult;

                    // A new child gets its final id from GetNextProfileGroupID before it is added
                    // to the group.
                    if (bAdd)
                    {
                        oChildProfile.Id = DatabaseManager.GetNextProfileGroupID(oChildProfile);
                        oGroup.AddProfile(oChildProfile);
                    }

                    if (Memory.ProfileEffectSelecteds.ContainsKey(oGroup))
                    {
                        Memory.ProfileEffectSelecteds[oGroup] = oChildProfile;
                    }
                    else
                    {
                        Memory.ProfileEffectSelecteds.Add(oGroup, oChildProfile);
                    }
                }
            }

            // This rebuild also covers a cancelled or empty dialog. When the "+" tab opened the
            // dialog, it also drops that tab's selection.
            Load();
        }

        private async void ShowMsgGroupTab(Profile oProfile, ProfileGroup? oGroup = null)
        {
            if (Profile != null)
            {
                if (oGroup == null)
                {
                    oGroup = new ProfileGroup { Id = DatabaseManager.GetNextProfileGroupID(oProfile) };
                }

                string? sResult = await m_oFormParent.ShowInputAsync((string)Application.Current.Resources["MsSelectorTitle"], (string)Application.Current.Resources["MsSelectorNew"], new MetroDialogSettings { DefaultText = oGroup?.Name });

                sResult = Tools.TrimProfileName(sResult, (int)Application.Current.Resources["MaxProfileLength"]);

                if (!string.IsNullOrWhiteSpace(sResult))
                {
                    if (!oProfile.Groups.Where(p => p != oGroup && p.Name.Equals(sResult, StringComparison.InvariantCultureIgnoreCase)).Any())
                    {
                        oGroup.Name = sResult;

                        if (!oProfile.Groups.Where(g => g == oGroup).Any())
                        {
                            oProfile.AddGroup(oGroup);
                            Memory.ProfileEffectSelecteds.Add(oGroup, oProfile);
                        }
                        else if (Memory.ProfileEffectSelecteds.ContainsKey(oGroup))
                        {
                            Memory.ProfileEffectSelecteds[oGroup] = oProfile;
                        }
                        else
                        {
                            Memory.ProfileEffectSelecteds.Add(oGroup, oProfile);
                        }

                        Load();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the rename dialog for the group in the button's Tag, within the current profile,
        /// after closing its popup.
        /// </summary>
        private void m_oBtnEffectGroupEdit_Click(object sender, RoutedEventArgs e)
        {
            if (Profile != null)
            {
                if (sender is Button oBtnGroupChildEdit)
                {
                    ProfileGroup? oProfileGroup = (ProfileGroup)oBtnGroupChildEdit?.Tag;
                    ClosePopup(oBtnGroupChildEdit);

                    if (oProfileGroup != null)
                    {
                        ShowMsgGroup(Profile, oProfileGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation and removes the group from the top-level profile's Groups, then
        /// rebuilds.
        /// </summary>
        private async void m_oBtnEffectGroupDelete_Click(object sender, RoutedEventArgs e)
        {
            if (Profile != null)
            {
                if (sender is Button oBtnGroupChildEdit)
                {
                    ProfileGroup? oProfileGroup = (ProfileGroup)oBtnGroupChildEdit?.Tag;
                    ClosePopup(oBtnGroupChildEdit);

                    if (oProfileGroup != null)
                    {
                        if (await m_oFormParent.ShowMessageAsync((string)Application.Current.Resources["MsgDeleteGroupTitle"], string.Format((string)Application.Current.Resources["MsgDeleteGroupQuestion"], oProfileGroup.Name, Profile.Name), MessageDialogStyle.AffirmativeAndNegative) == MessageDialogResult.Affirmative)
                        {
                            Profile.Groups.Remove(oProfileGroup);
                            Load();
                        }
                    }
                }
            }
        }

        #region Parameters

        /// <summary>
        /// Marks a thumb drag as in progress. ParameterSliderValueChanged ignores changes until it
        /// ends.
        /// </summary>
        private void ParameterSliderDragStarted(object sender, DragStartedEventArgs e)
        {
            m_bParameterSliderDragStarted = true;
        }

        /// <summary>
        /// Stores the slider's final value once the drag ends. The flag is cleared in finally, so a
        /// failure while storing cannot leave later changes ignored.
        /// </summary>
        private void ParameterSliderDragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                if (sender is Slider oSlider)
                {
                    ParameterSliderValueChanged(oSlider);
                }
            }
            finally
            {
                m_bParameterSliderDragStarted = false;
            }
        }

        /// <summary>
        /// Handles changes from the keyboard, clicks on the track, and the like. Changes during a
        /// thumb drag or while the control is not visible are ignored.
        /// </summary>
        private void ParameterSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsInLoad && !m_bParameterSliderDragStarted && IsVisible)
            {
                if (sender is Slider oSlider)
                {
                    ParameterSliderValueChanged(oSlider);
                }
            }
        }

        /// <summary>
        /// Stores the value with two decimals and saves. For example, 0.756 is stored as "0.76".
        /// </summary>
        private void ParameterSliderValueChanged(Slider oSlider)
        {
            if (!IsInLoad)
            {
                if (oSlider.Tag is ProfileParameter oProfileParameter)
                {
                    oProfileParameter.Value = oSlider.Value.ToString("0.00");
                    Save();
                }
            }
        }

        /// <summary>
        /// Stores "1" for checked and "0" otherwise, then saves.
        /// </summary>
        private void ParameterCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (!IsInLoad)
            {
                if (sender is CheckBox oCheckBox)
                {
                    if (oCheckBox.Tag is ProfileParameter oProfileParameter)
                    {
                        oProfileParameter.Value = oCheckBox.IsChecked.GetValueOrDefault() ? "1" : "0";
                        Save();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the selected item's value as an integer string and saves. SelectedValue must be
        /// an int here, as the dropdown items supply.
        /// </summary>
        private void ParameterDropDownSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsInLoad)
            {
                if (sender is ComboBox oComboBox)
                {
                    if (oComboBox.Tag is ProfileParameter oProfileParameter)
                    {
                        oProfileParameter.Value = ((int)oComboBox.SelectedValue).ToString();
                        Save();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the spinner's value with two decimals and saves. When the user clears the field,
        /// the parameter's definition default is written back into the spinner first, if it parses
        /// as a number. Otherwise the stored value becomes null.
        /// </summary>
        private void ParameterNumericDropDownValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (!IsInLoad)
            {
                if (sender is NumericUpDown oNumericUpDown)
                {
                    if (oNumericUpDown.Tag is ProfileParameter oProfileParameter)
                    {
                        // Assigning the default here raises ValueChanged again, which re-enters
                        // this handler with a value.
                        if (!oNumericUpDown.Value.HasValue)
                        {
                            Parameter oPP = DatabaseManager.GetParameter(oProfileParameter.ProfileEffect.EffectType, oProfileParameter.Id);
                            if (double.TryParse(oPP?.DefaultValue, out double result))
                            {
                                oNumericUpDown.Value = result;
                            }
                        }

                        oProfileParameter.Value = oNumericUpDown.Value.HasValue ? oNumericUpDown.Value.GetValueOrDefault().ToString("0.00") : null;
                        Save();
                    }
                }
            }
        }

        #endregion

        #region Effect group

        /// <summary>
        /// Remembers which child tab of a group is selected, so the next Load reselects it.
        /// Selecting the "+" tab, whose TabItem has no Tag, drops the remembered tab and opens the
        /// new-sub-profile dialog instead.
        /// </summary>
        private void TabControlProfileGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsInLoad)
            {
                if (sender is MetroTabControl oTabControl)
                {
                    try
                    {
                        // Detached for the duration and re-attached in finally, so selection
                        // changes made while this runs are not handled again.
                        oTabControl.SelectionChanged -= TabControlProfileGroup_SelectionChanged;

                        if (oTabControl.Tag is ProfileGroup oProfileGroup)
                        {
                            TabItem oTabItemSelected = (TabItem)oTabControl.SelectedItem;
                            // Only the "+" tab lacks a Tag. Child tabs carry their Profile.
                            if (oTabItemSelected.Tag == null)
                            {
                                if (Memory.ProfileEffectSelecteds.ContainsKey(oProfileGroup))
                                {
                                    Memory.ProfileEffectSelecteds.Remove(oProfileGroup);
                                }

                                ShowMsgSubProfile(oProfileGroup);
                                return;
                            }

                            // An existing entry is overwritten and a missing one is added, so the
                            // dictionary holds at most one selected child per group.
                            if (Memory.ProfileEffectSelecteds.ContainsKey(oProfileGroup))
                            {
                                if (oTabItemSelected == null)
                                {
                                    Memory.ProfileEffectSelecteds.Remove(oProfileGroup);
                                }
                                else
                                {
                                    Memory.ProfileEffectSelecteds[oProfileGroup] = (Profile)oTabItemSelected.Tag;
                                }
                            }
                            else
                            {
                                if (oTabItemSelected != null)
                                {
                                    Memory.ProfileEffectSelecteds.Add(oProfileGroup, (Profile)oTabItemSelected.Tag);
                                }
                            }
                        }
                    }
                    finally
                    {
                        oTabControl.SelectionChanged += TabControlProfileGroup_SelectionChanged;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Copies a note box's text into the Note of the model object in its Tag (a profile, an
        /// effect or a group), then saves. This runs on every keystroke.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsInLoad)
            {
                if (sender is TextBox oTxtSender)
                {
                    object? oTag = oTxtSender.Tag;
                    if (oTag is Profile oProfileNote)
                    {
                        oProfileNote.Note = oTxtSender.Text;
                    }
                    else
                    {
                        if (oTag is ProfileEffect oProfileEffectNote)
                        {
                            oProfileEffectNote.Note = oTxtSender.Text;
                        }
                        else
                        {
                            if (oTag is ProfileGroup oEffectGroupNote)
                            {
                                oEffectGroupNote.Note = oTxtSender.Text;
                            }
                        }
                    }

                    Save();
                }
            }
        }

        /// <summary>
        /// While a note box has focus, haptics are switched off if the parent window's toggle is
        /// on, and the previous state is remembered. If another box receives focus first, the state
        /// already stored is kept and not overwritten.
        /// </summary>
        private void TextGotFocus(object sender, EventArgs e)
        {
            if (!m_bIsHapticEnabled.HasValue)
            {
                m_bIsHapticEnabled = m_oFormParent.m_oTogHapticEnabled.IsOn;
                if (m_bIsHapticEnabled.Value)
                {
                    BindingInput.GetInstance().SetHapticEnabled(false);
                }
            }
        }

        private void TextLostFocus(object sender, EventArgs e)
        {
            ResetHapticEnabled();
        }

        /// <summary>
        /// Switches haptics back on only if they were on when suspended, then clears the stored
        /// state so the next focused box starts fresh.
        /// </summary>
        private void ResetHapticEnabled()
        {
            if (m_bIsHapticEnabled.HasValue && m_bIsHapticEnabled.Value)
            {
                BindingInput.GetInstance().SetHapticEnabled(true);
            }

            m_bIsHapticEnabled = null;
        }

        /// <summary>
        /// Keeps an effect's expanded state in the model so the next Load restores it. The state is
        /// saved only when the profile's Type is 0.
        /// </summary>
        private void ExpendedEffect(object sender, RoutedEventArgs e)
        {
            if (sender is Expander oExpander)
            {
                if (oExpander.Tag is ProfileEffect oProfileEffect)
                {
                    oProfileEffect.IsExpanded = oExpander.IsExpanded;
                    if (Profile.Type == 0)
                    {
                        Save();
                    }
                }
            }
        }

        /// <summary>
        /// Keeps a group's expanded state in the model, with the same condition on the profile's
        /// Type before saving.
        /// </summary>
        private void ExpendedGroup(object sender, RoutedEventArgs e)
        {
            if (sender is Expander oExpander)
            {
                if (oExpander.Tag is ProfileGroup oProfileEffectGroup)
                {
                    oProfileEffectGroup.IsExpanded = oExpander.IsExpanded;
                    if (Profile.Type == 0)
                    {
                        Save();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the collapse and expand popup for a right-click on an expander header, remembering
        /// that expander in the popup's Tag. Clicks on buttons, text runs or a TextBox's internal
        /// text view, matched by type name, are ignored.
        /// </summary>
        private void ExpanderHeader_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // An already open popup keeps its target. The same click can reach a nested effect
            // expander and then its enclosing group expander, and this check leaves the inner one
            // as target.
            if (m_oPopupHeader.IsOpen || e.OriginalSource is Button || e.OriginalSource is System.Windows.Documents.Run || e.OriginalSource.GetType().Name == "TextBoxView")
            {
                return;
            }

            // A Path source is accepted without further checks. Any other source must sit inside a
            // GridRowColumn named "ExpanderHeader", so clicks in an expander's body do not open
            // the popup.
            if (e.OriginalSource is not System.Windows.Shapes.Path)
            {
                if ((TreeHelper.TryFindParent<GridRowColumn>((FrameworkElement)e.OriginalSource) as FrameworkElement)?.Name != "ExpanderHeader")
                {
                    return;
                }
            }

            // The Tag is read by the collapse-all and expand-all handlers.
            m_oPopupHeader.Tag = sender;
            m_oPopupHeader.IsOpen = true;
        }

        /// <summary>
        /// Collapses the expanders that belong with the clicked one. An effect inside a group tab
        /// affects only its sibling effects under the same parent. Any other expander affects the
        /// top-level expanders, leaving effects inside tabs alone. Each change goes through the
        /// Collapsed handlers, which update the model.
        /// </summary>
        private void oBtnCollapseAll_Click(object sender, EventArgs e)
        {
            m_oPopupHeader.IsOpen = false;
            if (m_oPopupHeader?.Tag is Expander oExp)
            {
                IEnumerable<Expander> cExps;
                // GroupEffect expanders are direct children of their tab's StackPanel, so
                // searching from the parent reaches only the effects of that tab.
                if (oExp.Name == "GroupEffect")
                {
                    cExps = oExp.Parent.FindChildren<Expander>(true).Where(d => d.Name == oExp.Name);
                }
                else
                {
                    cExps = m_oPnlProfile.FindChildren<Expander>().Where(s => s.Name != "GroupEffect");
                }

                foreach (Expander oExpAll in cExps)
                {
                    if (oExpAll.IsExpanded)
                    {
                        oExpAll.IsExpanded = false;
                    }
                }
            }
        }

        /// <summary>
        /// Works like collapse-all: the same choice of scope, and only closed expanders are opened.
        /// </summary>
        private void oBtnExpandAll_Click(object sender, EventArgs e)
        {
            m_oPopupHeader.IsOpen = false;
            if (m_oPopupHeader?.Tag is Expander oExp)
            {
                IEnumerable<Expander> cExps;
                if (oExp.Name == "GroupEffect")
                {
                    cExps = oExp.Parent.FindChildren<Expander>(true).Where(d => d.Name == oExp.Name);
                }
                else
                {
                    cExps = m_oPnlProfile.FindChildren<Expander>().Where(s => s.Name != "GroupEffect");
                }

                foreach (Expander oExpAll in cExps)
                {
                    if (!oExpAll.IsExpanded)
                    {
                        oExpAll.IsExpanded = true;
                    }
                }
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Restores any haptic state a focused note box had suspended, and unsubscribes from the
        /// BindingInput singleton so device updates no longer reload this control.
        /// </summary>
        public void Dispose()
        {
            ResetHapticEnabled();
            BindingInput.GetInstance().DevicesUpdatedEvent -= OnDevicesUpdated;
        }

        #endregion

        /// <summary>
        /// Links an effect to the progress bar in its header. VuMeterEvent finds the bar by the
        /// effect's id and its profile's id.
        /// </summary>
        private class VuMeter
        {
            public ProfileEffect? ProfileEffect { get; set; }

            public ProfileGroup? ProfileGroup { get; set; }

            public ProgressBar ProgressBar { get; set; }
        }
    }
}
