/*
 * Builds and maintains a WPF editor for one Profile. Load clears every control and rebuilds it
 * from the model: a header, the profile note, an expander per profile effect, and an expander per
 * profile group holding one tab per child profile. Each generated control carries its model object
 * in Tag, so the shared event handlers cast Tag back and write edits straight into the model, then
 * either call Save or call Load again to rebuild the whole view. The m_bIsInLoad flag stays set
 * for the whole of Load so that handlers fired by the rebuild leave the model alone. The scroll
 * offset and the chosen tab of each group live in the static Memory store so they survive
 * rebuilds, and live level values from BindingInput reach per-effect progress bars through
 * m_cVuMeter.
 */
using telneno.InputDeviceDB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Reflection;
using Image = System.Windows.Controls.Image;
using TriggerAction = telneno.InputDeviceDB.TriggerAction;
using System.Windows.Media.Animation;
using static telneno.InputDeviceDB.BindingInput;
using static telneno.InputDeviceDB.Parameter;

namespace telneno.InputDeviceMapper
{
    /// <summary>
    /// Logique d'interaction pour ProfileWindow.xaml
    /// </summary>
    public partial class ProfileWindow : UserControl
    {
        #region Properties

        /// <summary>
        /// The profile being edited. It must be set before Load is called, because Load reads its
        /// note, effects and groups without a null check. The handlers that begin with a Profile !=
        /// null test do nothing while it is unset.
        /// </summary>
        public Profile Profile { get; set; }

        #endregion

        #region Variables

        /// <summary>
        /// Owner window, used as the parent of every MahApps dialog and to open the mapping and
        /// effect-chooser popups.
        /// </summary>
        readonly MainWindow m_oFormParent;
        readonly Label m_oLblTrigger;

        /// <summary>
        /// Links each effect header's progress bar to its effect and group. It is cleared at the
        /// start of each Load and refilled by AddHeaderEffect, so it only holds bars belonging to
        /// the current build.
        /// </summary>
        readonly List<VuMeter> m_cVuMeter = new List<VuMeter>();
        /// <summary>
        /// Header control placed in row 0 of m_oGridProfile. It is kept so the next Load can remove
        /// it before adding a fresh one; otherwise headers would pile up in that row.
        /// </summary>
        InputMapperHeader m_oHeader;
        /// <summary>
        /// Singleton obtained during Load; its VuMeterEvent drives the level bars.
        /// </summary>
        BindingInput m_oBindingInput;

        /// <summary>
        /// True only while Load runs. Handlers that write to the model or to Memory test it first,
        /// so values set while building controls, and events raised by the layout pass at the end
        /// of Load, are not taken as user edits.
        /// </summary>
        bool m_bIsInLoad;


        #endregion

        #region WindowsForm events

        public ProfileWindow(MainWindow oFormParent)
        {
            // InitializeComponent creates the XAML parts (m_oGridProfile, m_oPnlProfile,
            // m_oScrollProject) that Load later fills.
            InitializeComponent();
            m_oFormParent = oFormParent;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Hands the current profile to InputMapperHeader.QuestionSave. The generator and parameter
        /// handlers call it after each change, and Load calls it once before rebuilding.
        /// </summary>
        public void Save()
        {
            InputMapperHeader.QuestionSave(Profile);
        }

        public void Load()
        {
            try
            {
                // Set first so that nothing done below is read back as a user edit. The finally
                // block clears it even when building a control throws.
                m_bIsInLoad = true;

                // QuestionSave runs on the profile as it stands, before the view is thrown away
                // and rebuilt.
                Save();

                // The old controls and their level-bar links are discarded together, so m_cVuMeter
                // never points at detached bars.
                m_oPnlProfile.Children.Clear();
                m_cVuMeter.Clear();

                if (m_oHeader != null)
                {
                    m_oGridProfile.Children.Remove(m_oHeader);
                }

                // The header gets the same Profile as this view and sits in row 0 of the outer
                // grid, above the scrolling panel.
                m_oHeader = new InputMapperHeader(m_oFormParent) { Profile = Profile };
                Grid.SetRow(m_oHeader, 0);
                m_oGridProfile.Children.Add(m_oHeader);

                // The profile's own note comes first in the panel, tagged with the profile.
                TextBox oTxtProfileNote = new TextBox { Text = Profile.Note, Tag = Profile };

                m_oPnlProfile.Children.Add(oTxtProfileNote);


                // Top-level effects share this one bordered panel, titled by a label, instead of
                // getting one border each like groups do.
                Border oBorder = new Border { Style = FindResource("PanelProfile") as Style };

                StackPanel oSp = new StackPanel();
                oSp.Children.Add(new Label { Content = "Profile Effects", Style = FindResource("SLblTitle") as Style });

                // Each top-level effect becomes an expander. Its header (enable box, name, level
                // bar, menu) comes from AddHeaderEffect and its body (intentions, generator,
                // parameters) from AddBoxEffect. The expander's Tag is the ProfileEffect so
                // ExpendedEffect can store its open state.
                foreach (ProfileEffect oProfileEffect in Profile.Effects)
                {

                    // Looks up the effect definition by the profile effect's EffectType. The
                    // definition supplies names, intentions, generators and parameters, while the
                    // ProfileEffect holds the user's choices.
                    Effect oEffect = DatabaseManager.GetEffect(oProfileEffect.EffectType);

                    Expander oExpander = new Expander()
                    {
                        Header = AddHeaderEffect(Profile, oProfileEffect, oEffect),
                        IsExpanded = oProfileEffect.IsExpanded,
                        Content = AddBoxEffect(oProfileEffect, oEffect),
                        Style = FindResource("ExpanderEffect") as Style,
                        Tag = oProfileEffect
                    };
                    // Both events go to one handler, which copies IsExpanded back to the model so
                    // the next Load reopens the same expanders.
                    oExpander.Expanded += ExpendedEffect;
                    oExpander.Collapsed += ExpendedEffect;

                    oSp.Children.Add(oExpander);
                }

                oBorder.Child = oSp;
                m_oPnlProfile.Children.Add(oBorder);

                // Each group becomes a styled expander whose body is a TabControl with one tab per
                // child profile plus a trailing '+' tab (see AddBoxGroup).
                foreach (ProfileGroup oProfileGroup in Profile.Groups)
                {
                    Expander oExpander = new Expander()
                    {
                        Header = AddHeaderGroup(oProfileGroup),
                        IsExpanded = oProfileGroup.IsExpanded,
                        Content = AddBoxGroup(oProfileGroup),
                        Style = FindResource("ExpanderGroup") as Style,
                        Tag = oProfileGroup
                    };
                    oExpander.Expanded += ExpendedGroup;
                    oExpander.Collapsed += ExpendedGroup;

                    m_oPnlProfile.Children.Add(new Border
                    {
                        Child = oExpander,
                        Style = FindResource("TabControlBorder") as Style
                    });
                }

                // Restores the offset saved by m_oScrollProject_ScrollChanged; with nothing saved,
                // the view returns to the top.
                if (Memory.ScrollProfile.HasValue)
                {
                    m_oScrollProject.ScrollToVerticalOffset(Memory.ScrollProfile.Value);
                }
                else
                {
                    m_oScrollProject.ScrollToVerticalOffset(0);
                }

                m_oBindingInput = BindingInput.GetInstance();
                // Removing before adding keeps exactly one subscription however many times Load
                // runs. Removing a handler that is not attached does nothing on a C# event.
                m_oBindingInput.VuMeterEvent -= VuMeterEvent;
                m_oBindingInput.VuMeterEvent += VuMeterEvent;

                // Forces the layout pass now, while m_bIsInLoad is still true, so the handlers
                // ignore scroll and selection events raised by that layout.
                UpdateLayout();
            }
            finally
            {
                m_bIsInLoad = false;
            }
        }

        #endregion

        #region Methods - Effects

        /// <summary>
        /// Builds an effect's expander header: an enable check box with the name, a level bar, a
        /// note box, and an edit button that opens a popup with a delete command. It also registers
        /// the bar in m_cVuMeter under oProfile.RootGroup. For an effect drawn inside a group tab,
        /// oProfile is that tab's child profile.
        /// </summary>
        private GridRowColumn AddHeaderEffect(Profile oProfile, ProfileEffect oProfileEffect, Effect oEffect)
        {
            GridRowColumn oGrdMain = new GridRowColumn
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                ColumnDefinitionRange = new ColumnDefinition[]{
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(35, GridUnitType.Pixel) }
                }
            };

            Label oLblEffect = new Label
            {
                Content = oEffect.Name,
                Style = FindResource("SLblHeader") as Style
            };

            // Tagged with the ProfileEffect so m_oChkEnable_Checkchange can tell it apart from
            // group check boxes, which carry a ProfileGroup.
            CheckBox oChk = new CheckBox
            {
                IsChecked = oProfileEffect.Enabled,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Tag = oProfileEffect
            };
            oChk.Checked += m_oChkEnable_Checkchange;
            oChk.Unchecked += m_oChkEnable_Checkchange;

            ProgressBar oVu = new ProgressBar
            {
                HorizontalAlignment = HorizontalAlignment.Stretch
            };

            // VuMeterEvent picks this bar by the pair of effect Id and group Id stored here.
            m_cVuMeter.Add(new VuMeter
            {
                ProfileEffect = oProfileEffect,
                ProfileGroup = oProfile.RootGroup,
                ProgressBar = oVu
            });


            TextBox oEffectNote = new TextBox { Text = Profile.Note, Tag = Profile };


            Button oBtnDrop = new Button
            {
                Style = FindResource("BtnEffectEdit") as Style
            };
            oBtnDrop.Click += m_oBtnDrop_Click;

            // StaysOpen false closes the popup on any click outside it. The name joins a fixed
            // prefix and the effect Id.
            Popup oPop = new Popup
            {
                StaysOpen = false,
                Name = "PopupProfileEffect" + oProfileEffect.Id,
                PlacementTarget = oBtnDrop
            };

            Border oBorder = new Border
            {
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.White,
                Margin = new Thickness(3),
                CornerRadius = new CornerRadius(0)
            };
            // An anonymous object carries both the owning profile and the effect.
            // m_oBtnFxDelete_Click reads the two members back through dynamic by these exact
            // names, so renaming the variables here breaks deletion.
            Button oBtnDelete = new Button
            {
                Content = Application.Current.Resources["Delete"],
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Tag = new { oProfile, oProfileEffect }
            };
            oBtnDelete.Click += m_oBtnFxDelete_Click;

            oBorder.Child = new StackPanelRange { ChildrenRange = new UIElement[] { oBtnDelete } };

            // The drop button keeps its popup in Tag for m_oBtnDrop_Click, and the popup keeps the
            // button as PlacementTarget so it opens beside it.
            oBtnDrop.Tag = oPop;
            oPop.Child = oBorder;

            oGrdMain.ChildrenAddRowCol(new StackPanelRange { Orientation = Orientation.Horizontal, ChildrenRange = new UIElement[] { oChk, oLblEffect } }, cs: 2);
            oGrdMain.ChildrenAddRowCol(oVu, c: 1);
            oGrdMain.ChildrenAddRowCol(oEffectNote, c: 2, cs: 2);
            oGrdMain.ChildrenAddRowCol(oBtnDrop, c: 5);

            return oGrdMain;
        }

        /// <summary>
        /// Every drop button on the page shares this handler; the popup to open comes from the
        /// button's Tag.
        /// </summary>
        private void m_oBtnDrop_Click(object sender, RoutedEventArgs e)
        {
            ((Popup)((Button)sender).Tag).IsOpen = true;
        }

        /// <summary>
        /// Deletes one effect after a yes/no dialog. The popup is closed before the dialog is
        /// shown. On Affirmative the effect leaves its profile's Effects list and the view is
        /// rebuilt; any other answer leaves the model unchanged.
        /// </summary>
        private async void m_oBtnFxDelete_Click(object sender, RoutedEventArgs e)
        {
            if (Profile != null)
            {
                Button oBtn = (Button)sender;
                // dynamic binding reads the anonymous type's properties at run time. The
                // null-conditional steps leave both values null when the Tag is absent, and the
                // check below then rejects that case.
                dynamic oTag = oBtn?.Tag;
                Profile oProfile = (Profile)oTag?.oProfile;
                ProfileEffect oProfileEffect = (ProfileEffect)oTag?.oProfileEffect;

                ClosePopup(oBtn);

                if (oProfile != null && oProfileEffect != null)
                {
                    // The question text is a resource format string that receives the effect's
                    // display name through string.Format.
                    if (await DialogManager.ShowMessageAsync(m_oFormParent, (string)Application.Current.Resources["MsgEffectTitle"], string.Format((string)Application.Current.Resources["MsgDeleteQuestion"], DatabaseManager.GetEffect(oProfileEffect.EffectType).Name), MessageDialogStyle.AffirmativeAndNegative) == MessageDialogResult.Affirmative)
                    {
                        oProfile.Effects.Remove(oProfileEffect);
                        Load();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the body of an effect expander as one seven-column grid: intentions on the left
        /// (name, mapping button, trigger), the generator picker in the middle, and parameters on
        /// the right (label in column 5, control in column 6). Each section adds 30-pixel rows on
        /// demand, so the grid is as tall as its longest section. It also completes the model: any
        /// intention or parameter the definition has but the profile effect lacks is created with
        /// defaults before its controls are built.
        /// </summary>
        private GridRowColumn AddBoxEffect(ProfileEffect oProfileEffect, Effect oEffect)
        {
            GridRowColumn oGrdMain = new GridRowColumn
            {
                Style = FindResource("GridMargin") as Style,
                ColumnDefinitionRange = new ColumnDefinition[]{
                    new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // Counts intention rows: one row per intention, starting at row 0.
            int nRowIndex = 0;


            foreach (Intention oEffectIntention in oEffect.Intentions)
            {
                // Matches by Id. FirstOrDefault gives null when the saved profile has no entry for
                // this intention yet.
                ProfileIntention oProfileIntention = oProfileEffect.Intentions.Where(i => i.Id == oEffectIntention.Id).FirstOrDefault();

                if (oProfileIntention == null)
                {
                    // A new intention starts unmapped with trigger action 0. AfterJsonLoad is run
                    // again after the list grows.
                    oProfileIntention = new ProfileIntention
                    {
                        Id = oEffectIntention.Id,
                        SelectedTriggerAction = 0
                    };
                    oProfileEffect.Intentions.Add(oProfileIntention);
                    oProfileEffect.AfterJsonLoad();
                }

                AddVisualBoxIntention(oProfileEffect, oGrdMain, m_oLblTrigger, nRowIndex, oEffectIntention, oProfileIntention);

                nRowIndex++;

            }



            // Generators and parameters sit in other columns of the same grid, so their rows start
            // again at 0 beside the intentions.
            nRowIndex = 0;
            AddVisualBoxVariation(oGrdMain, ref nRowIndex, oProfileEffect, oEffect);


            nRowIndex = 0;
            foreach (Parameter oEffectParameter in oEffect.Parameters)
            {
                ProfileParameter oProfileParameter = oProfileEffect.Parameters.Where(i => i.Id == oEffectParameter.Id).FirstOrDefault();

                // A parameter absent from the saved effect is added with the definition's DataType
                // and DefaultValue. This way the controls built below always have a
                // ProfileParameter to write into.
                if (oProfileParameter == null)
                {
                    oProfileParameter = new ProfileParameter
                    {
                        Id = oEffectParameter.Id,
                        DataType = oEffectParameter.DataType,
                        Value = oEffectParameter.DefaultValue
                    };
                    oProfileEffect.Parameters.Add(oProfileParameter);
                    oProfileEffect.AfterJsonLoad();
                }

                // nRowIndex is passed by ref, but AddVisualBoxParameter never changes it, so each
                // top-level parameter takes the next row. The children of a group go into their
                // own inner grid.
                AddVisualBoxParameter(oGrdMain, ref nRowIndex, oEffectParameter, oProfileParameter, oProfileEffect);

                nRowIndex++;
            }

            return oGrdMain;
        }

        /// <summary>
        /// Fills one row of the effect grid for an intention. Column 0 holds its name and column 1
        /// a mapping button. Column 2 holds nothing, a fixed label, or a trigger combo, depending
        /// on how many trigger actions the definition offers.
        /// </summary>
        private void AddVisualBoxIntention(ProfileEffect oProfileEffect, GridRowColumn oGrid, Label oLblTrigger, int nRowIndex, Intention oIntention, ProfileIntention oProfileIntention)
        {
            // Rows are created lazily. Because the sections share the grid, an earlier section may
            // already have made this row.
            if (oGrid.RowDefinitions.Count <= nRowIndex)
            {
                oGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            }


            oGrid.ChildrenAddRowCol(new Label { Content = oIntention.Name, Style = FindResource("LblEffectValue") as Style }, nRowIndex, 0);


            GridRowColumn oGrdInput = new GridRowColumn
            {
                Style = FindResource("GridMargin") as Style,
                ColumnDefinitionRange = new ColumnDefinition[]{
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };


            Button oBtnFx = new Button();
            // The IntentionCall tag carries the button, the definition and the profile intention;
            // m_oBtnFx_Click hands it to the mapping popup.
            oBtnFx.Tag = new PopMapping.IntentionCall { BtnFx = oBtnFx, Intention = oIntention, ProfileIntention = oProfileIntention };
            oBtnFx.Click += m_oBtnFx_Click;

            oGrdInput.ChildrenAddRowCol(oBtnFx, c: 0);

            // Only the first mapping is shown. When one exists, the button shows its input text
            // and gains a second Auto-width column holding a clear button that shares the same
            // tag; otherwise the button shows the BtnMapping resource.
            if (oProfileIntention.InputMappings.Count > 0)
            {
                oBtnFx.Content =
                    BindingInput.InputString((telneno.InputDeviceEvent.EventType)oProfileIntention.InputMappings[0].EventType, oProfileIntention.InputMappings[0].ControlId);
                oBtnFx.Style = FindResource("BtnFxWithClear") as Style;

                oGrdInput.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                Button oBtnFxX = new Button
                {
                    Style = FindResource("BtnFxClear") as Style,
                    Tag = oBtnFx.Tag
                };
                oBtnFxX.Click += m_oBtnFxCancel_Click;
                // Pack URI into the entry assembly's resources, built from the running assembly's
                // name so it resolves the Cancel image whatever that assembly is named.
                oBtnFxX.Content = new Image { Source = new BitmapImage(new Uri($"pack://application:,,,/{Assembly.GetEntryAssembly().GetName().Name};component/Img/Cancel.png", UriKind.Absolute)) };

                oGrdInput.ChildrenAddRowCol(oBtnFxX, c: 1);
            }
            else
            {
                oBtnFx.Content = Application.Current.Resources["BtnMapping"];
                oBtnFx.Style = FindResource("BtnFx") as Style;
            }

            oGrid.ChildrenAddRowCol(oGrdInput, nRowIndex, 1);

            List<TriggerAction> lTriggerActions = oIntention.TriggerActions;

            if (lTriggerActions.Count != 0)
            {

                // A single trigger action needs no choice, so it is shown as plain text and the
                // model's SelectedTriggerAction is left as it is.
                if (lTriggerActions.Count == 1)
                {
                    oGrid.ChildrenAddRowCol(new Label { Content = lTriggerActions[0].Name }, nRowIndex, 2);
                    if (oLblTrigger != null)
                    {
                        oLblTrigger.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // A combo box tagged with the ProfileIntention lets the user choose among
                    // several trigger actions.
                    ComboBox oCbxTrigger = new ComboBox
                    {
                        FontSize = 12,
                        Height = 30,
                        HorizontalContentAlignment = HorizontalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        Tag = oProfileIntention
                    };

                    oGrid.ChildrenAddRowCol(oCbxTrigger, nRowIndex, 2);
                    if (oLblTrigger != null)
                    {
                        oLblTrigger.Visibility = Visibility.Visible;
                    }

                    foreach (TriggerAction oTriggerAction in lTriggerActions)
                    {
                        // Each item is a Label whose Tag is the TriggerAction, and the item
                        // matching the saved action Type becomes selected. Example: actions of
                        // Type 2, 5 and 7 with SelectedTriggerAction 5 select index 1.
                        int nItm = oCbxTrigger.Items.Add(new Label { Content = oTriggerAction.Name, Tag = oTriggerAction });
                        if (oProfileIntention != null && oTriggerAction.Type == oProfileIntention.SelectedTriggerAction)
                        {
                            oCbxTrigger.SelectedIndex = nItm;
                        }
                    }

                    // When no item matches, the first item is shown. The handler is attached only
                    // afterwards, so this fallback reaches the model only when the user picks an
                    // item.
                    if (oCbxTrigger.SelectedIndex == -1)
                    {
                        oCbxTrigger.SelectedIndex = 0;
                    }

                    oCbxTrigger.SelectionChanged += oCboTri_SelectionChanged;
                }
            }
        }

        /// <summary>
        /// Copies the chosen item's TriggerAction.Type into the ProfileIntention held in the
        /// combo's Tag. Unlike the parameter handlers, it does not call Save.
        /// </summary>
        private void oCboTri_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_bIsInLoad)
            {
                ComboBox comboBox = (ComboBox)sender;
                ProfileIntention oProfileIntention = (ProfileIntention)comboBox.Tag;
                Label oLabel = (Label)comboBox.SelectedItem;

                oProfileIntention.SelectedTriggerAction = ((TriggerAction)oLabel.Tag).Type;
            }
        }

        /// <summary>
        /// Adds the generator picker to the given row when the effect defines any generators;
        /// effects with none get nothing here. The combo lists Generator objects, shows their Name
        /// and uses Id as its value, so the saved SelectedGenerator selects by Id. If no Id
        /// matches, nothing is selected.
        /// </summary>
        private void AddVisualBoxVariation(GridRowColumn oGrid, ref int nRowIndex, ProfileEffect oProfileEffect, Effect oEffect)
        {

            if (oEffect.Generators.Count > 0)
            {
                if (oGrid.RowDefinitions.Count <= nRowIndex)
                {
                    oGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                }

                oGrid.ChildrenAddRowCol(new Label { Content = Application.Current.Resources["Generator"], Style = FindResource("LblEffectValue") as Style }, nRowIndex, 2);

                ComboBox oCboVariation = new ComboBox
                {
                    Tag = oProfileEffect,
                    DisplayMemberPath = "Name",
                    SelectedValuePath = "Id",
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Height = 23
                };

                // Rounds the combo's corners through the MahApps ControlsHelper attached property.
                oCboVariation.SetValue(ControlsHelper.CornerRadiusProperty, new CornerRadius(3));

                foreach (Generator oVariation in oEffect.Generators)
                {
                    oCboVariation.Items.Add(oVariation);
                }

                oCboVariation.SelectedValue = oProfileEffect.SelectedGenerator;
                oCboVariation.SelectionChanged += EffectVariationSelectionChanged;


                oGrid.ChildrenAddRowCol(oCboVariation, nRowIndex, 3, cs: 2);
            }
        }

        /// <summary>
        /// Stores the chosen generator Id on the ProfileEffect in Tag and saves at once. The cast
        /// unboxes SelectedValue, so Generator.Id must be an int.
        /// </summary>
        private void EffectVariationSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_bIsInLoad)
            {
                ComboBox oCbxVariation = (ComboBox)sender;
                ((ProfileEffect)oCbxVariation.Tag).SelectedGenerator = (int)oCbxVariation.SelectedValue;

                Save();
            }
        }

        /// <summary>
        /// Places one parameter in row nRowIndex of the given grid. An ordinary parameter gets its
        /// name, with the hint as tooltip, in column 5 and a control chosen by its Type in column
        /// 6. A Group parameter instead gets one panel spanning columns 5 and 6, which
        /// AddParameterGroup fills with its children by calling back into this method.
        /// </summary>
        private void AddVisualBoxParameter(GridRowColumn oGrid, ref int nRowIndex, Parameter oParameter, ProfileParameter oProfileParameter, ProfileEffect oProfileEffect)
        {
            // The stored numeric Type is cast to eParameterType. A value with no matching case
            // gets its label and an empty panel.
            eParameterType eType = (eParameterType)oParameter.Type;

            if (oGrid.RowDefinitions.Count <= nRowIndex)
            {
                oGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            }

            if (eType != eParameterType.Group)
            {
                oGrid.ChildrenAddRowCol(new Label { Content = oParameter.Name, Style = FindResource("LblEffectValue") as Style, ToolTip = oParameter.Hint }, nRowIndex, 5);

                GridRowColumn oPnlParameter = new GridRowColumn
                {
                    Style = FindResource("GridMargin") as Style,
                    ColumnDefinitionRange = new ColumnDefinition[]{
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    }
                };

                switch (eType)
                {

                    case eParameterType.Checkbox:
                        {
                            AddParameterCheckBox(oParameter, oProfileParameter, oPnlParameter);
                            break;
                        }
                    case eParameterType.DropDown:
                        {
                            AddParameterDropDown(oParameter, oProfileParameter, oPnlParameter);
                            break;

                        }
                    case eParameterType.NumericDropDown:
                        {
                            AddParameterNumericDropDown(oParameter, oProfileParameter, oPnlParameter);
                            break;
                        }
                    case eParameterType.Slider:
                        {
                            AddParameterSlider(oParameter, oProfileParameter, oPnlParameter);
                            break;
                        }
                    case eParameterType.Group:
                        {
                            AddParameterGroup(oGrid, nRowIndex, oParameter, oProfileParameter, oPnlParameter, oProfileEffect);
                            break;
                        }
                }

                // The control panel goes into column 6 of the same row as its label.
                oGrid.ChildrenAddRowCol(oPnlParameter, nRowIndex, 6);

            }
            else
            {
                GridRowColumn oPnlParameter = new GridRowColumn
                {
                    Style = FindResource("GridMargin") as Style,
                    ColumnDefinitionRange = new ColumnDefinition[]{
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    }
                };

                AddParameterGroup(oGrid, nRowIndex, oParameter, oProfileParameter, oPnlParameter, oProfileEffect);

                // A group panel spans columns 5 and 6 with no separate label, since the GroupBox
                // header shows the name.
                oGrid.ChildrenAddRowCol(oPnlParameter, nRowIndex, 5, cs: 2);

            }

        }

        /// <summary>
        /// Lists the definition's drop-down items, showing Name and selecting by Value. The saved
        /// string must parse as an int to select an item; otherwise the definition's DefaultValue
        /// is used. A number that matches no item leaves the combo empty.
        /// </summary>
        private void AddParameterDropDown(Parameter oParameter, ProfileParameter oProfileParameter, GridRowColumn oPnlParameter)
        {
            ComboBox m_oCboDropdown = new ComboBox()
            {
                Tag = oProfileParameter,
                DisplayMemberPath = "Name",
                SelectedValuePath = "Value",
                Height = 23
            };

            foreach (ParameterDropDown.Item oItem in oParameter.DropDown.Items)
            {
                m_oCboDropdown.Items.Add(oItem);
            }

            if (int.TryParse(oProfileParameter.Value, out int nValue))
            {
                m_oCboDropdown.SelectedValue = nValue;
            }
            else
            {
                m_oCboDropdown.SelectedValue = oParameter.DropDown.DefaultValue;
            }

            m_oCboDropdown.SelectionChanged += ParameterDropDownSelectionChanged;

            oPnlParameter.ChildrenAddRowCol(m_oCboDropdown, c: 0);
        }

        private void AddParameterNumericDropDown(Parameter oParameter, ProfileParameter oProfileParameter, GridRowColumn oPnlParameter)
        {
            // Bounds and step come from the parameter's NumericUpDown settings. With
            // SnapToMultipleOfInterval false, typed values that are not multiples of the step are
            // kept.
            NumericUpDown m_oNudNumeric = new NumericUpDown
            {
                Tag = oProfileParameter,
                Minimum = oParameter.NumericUpDown.MinValue,
                Maximum = oParameter.NumericUpDown.MaxValue,
                SwitchUpDownButtons = true,
                Interval = oParameter.NumericUpDown.StepValue,
                SnapToMultipleOfInterval = false,
                Height = 23
            };

            // Shows MahApps' clear-text button. A cleared box has a null Value, which
            // ParameterNumericDropDownValueChanged turns back into the definition's default.
            m_oNudNumeric.SetValue(TextBoxHelper.ClearTextButtonProperty, true);

            // The value is saved with two decimals ("0.00"), so it is read back as a number.
            if (double.TryParse(oProfileParameter.Value, out double nValue))
            {
                m_oNudNumeric.Value = nValue;
            }
            else
            {
                m_oNudNumeric.Value = oParameter.NumericUpDown.DefaultValue;
            }

            m_oNudNumeric.ValueChanged += ParameterNumericDropDownValueChanged;

            oPnlParameter.ChildrenAddRowCol(m_oNudNumeric, c: 0);
        }

        /// <summary>
        /// Builds a snapping slider with ticks from MinValue to MaxValue in StepValue increments;
        /// for example, 0 to 1 by 0.25 gives ticks 0, 0.25, 0.5, 0.75 and 1. With
        /// IsSnapToTickEnabled, the thumb can only rest on those ticks. SmallChange and LargeChange
        /// both equal the step, so keys and track clicks move one step.
        /// </summary>
        private void AddParameterSlider(Parameter oParameter, ProfileParameter oProfileParameter, GridRowColumn oPnlParameter)
        {
            Slider m_oSldSlider = new Slider
            {
                Tag = oProfileParameter,
                Minimum = oParameter.Slider.MinValue,
                Maximum = oParameter.Slider.MaxValue,
                SmallChange = oParameter.Slider.StepValue,
                LargeChange = oParameter.Slider.StepValue,
                IsSnapToTickEnabled = true,
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Foreground = Brushes.DarkOrange,
                TickPlacement = TickPlacement.BottomRight,
                Height = 23
            };

            DoubleCollection collection = new DoubleCollection();
            for (double nTick = oParameter.Slider.MinValue; nTick <= oParameter.Slider.MaxValue; nTick += oParameter.Slider.StepValue)
            {
                collection.Add(nTick);
            }

            m_oSldSlider.Ticks = collection;

            // A saved value that does not parse as a double falls back to the slider definition's
            // DefaultValue. The Slider coerces any value outside Minimum..Maximum into that range.
            if (double.TryParse(oProfileParameter.Value, out double nValue))
            {
                m_oSldSlider.Value = nValue;
            }
            else
            {
                m_oSldSlider.Value = oParameter.Slider.DefaultValue;
            }

            m_oSldSlider.ValueChanged += ParameterSliderValueChanged;

            oPnlParameter.ChildrenAddRowCol(m_oSldSlider, c: 0);
        }

        /// <summary>
        /// Saved values are the strings '1' and '0' written by ParameterCheckBoxChecked. Only an
        /// integer equal to 1 checks the box, so '2' shows unchecked, and text that does not parse
        /// falls back to the definition's DefaultValue.
        /// </summary>
        private void AddParameterCheckBox(Parameter oParameter, ProfileParameter oProfileParameter, GridRowColumn oPnlParameter)
        {
            CheckBox m_oChkBox = new CheckBox
            {
                Tag = oProfileParameter,
                Height = 23
            };

            if (int.TryParse(oProfileParameter.Value, out int nValue))
            {
                m_oChkBox.IsChecked = nValue == 1;
            }
            else
            {
                m_oChkBox.IsChecked = oParameter.Checkbox.DefaultValue == 1;
            }

            m_oChkBox.Checked += ParameterCheckBoxChecked;
            m_oChkBox.Unchecked += ParameterCheckBoxChecked;

            oPnlParameter.ChildrenAddRowCol(m_oChkBox, c: 0);
        }

        /// <summary>
        /// Renders a Group parameter as a GroupBox holding its own grid and lays out each child
        /// parameter in it by calling AddVisualBoxParameter on that inner grid, starting at inner
        /// row 0. The inner grid's first four columns have MaxWidth 0 and the last two size to
        /// their content.
        /// </summary>
        private void AddParameterGroup(Grid oGrid, int nRowIndex, Parameter oParameter, ProfileParameter oProfileParameter, GridRowColumn oPnlParameter, ProfileEffect oProfileEffect)
        {
            GroupBox oGb = new GroupBox
            {
                Tag = oProfileParameter,
                Header = oParameter.Name,
                Margin = new Thickness(3)
            };

            oPnlParameter.ChildrenAddRowCol(oGb, c: 0);
            GridRowColumn oGrdGroup = new GridRowColumn
            {
                Style = FindResource("GridMargin") as Style,
                ColumnDefinitionRange = new ColumnDefinition[]{
                    new ColumnDefinition { MaxWidth = 0 },
                    new ColumnDefinition { MaxWidth = 0 },
                    new ColumnDefinition { MaxWidth = 0 },
                    new ColumnDefinition { MaxWidth = 0 },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                }
            };

            oGb.Content = oGrdGroup;

            int nGroupRowIndex = 0;
            // nRowIndex is a copy here and the caller's counter is not changed. It counts
            // outer-grid rows from the group's row onward, adding a 30-pixel outer row for the row
            // below the group and one more per child.
            nRowIndex++;
            if (oGrid.RowDefinitions.Count <= nRowIndex)
            {
                oGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            }

            foreach (Parameter oEffectParameter in oParameter?.Group?.Parameters)
            {
                // Each child is looked up in the flat Parameters list of the ProfileEffect that
                // owns the group parameter. If absent, it is added there with the child
                // definition's DataType and DefaultValue.
                ProfileParameter oProfileParameterChild = oProfileParameter.ProfileEffect.Parameters.Where(i => i.Id == oEffectParameter.Id).FirstOrDefault();

                if (oProfileParameterChild == null)
                {
                    oProfileParameterChild = new ProfileParameter
                    {
                        Id = oEffectParameter.Id,
                        DataType = oEffectParameter.DataType,
                        Value = oEffectParameter.DefaultValue
                    };
                    oProfileParameter.ProfileEffect.Parameters.Add(oProfileParameterChild);
                    oProfileParameter.ProfileEffect.AfterJsonLoad();
                }

                AddVisualBoxParameter(oGrdGroup, ref nGroupRowIndex, oEffectParameter, oProfileParameterChild, oProfileEffect);

                nGroupRowIndex++;
                nRowIndex++;
                if (oGrid.RowDefinitions.Count <= nRowIndex)
                {
                    oGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                }
            }

            // The panel's row span is set from that count. Example: a group in row 2 with three
            // children counts 3, then 4, 5 and 6, and gets a span of 7.
            Grid.SetRowSpan(oPnlParameter, nRowIndex + 1);
        }

        #endregion

        #region Methods Group

        /// <summary>
        /// Public entry for creating a group in the current profile; ShowMsgGroup without a group
        /// argument starts a new one.
        /// </summary>
        public void AddGroup()
        {
            ShowMsgGroup(Profile);
        }

        /// <summary>
        /// Builds a group expander header: a three-state enable check box with the name, a note
        /// box, and an edit button whose popup offers Edit and Delete. Both popup buttons carry the
        /// ProfileGroup in Tag.
        /// </summary>
        private GridRowColumn AddHeaderGroup(ProfileGroup oProfileGroup)
        {
            GridRowColumn oGrdMain = new GridRowColumn
            {
                Style = FindResource("TabControlGridHeader") as Style,
                ColumnDefinitionRange = new ColumnDefinition[]{
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(35, GridUnitType.Pixel) }
                }
            };

            Label oLblGroup = new Label { Content = oProfileGroup.Name, Style = FindResource("SLblTitleGroup") as Style };

            // IsChecked comes from GetGroupState, so a group with some disabled effects shows the
            // indeterminate state.
            CheckBox oChk = new CheckBox
            {
                IsChecked = GetGroupState(oProfileGroup),
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Tag = oProfileGroup
            };
            oChk.Checked += m_oChkEnable_Checkchange;
            oChk.Unchecked += m_oChkEnable_Checkchange;


            TextBox oTxt = new TextBox { Text = Profile.Note, Tag = Profile };


            Button oBtnDrop = new Button
            {
                Style = FindResource("BtnGroupEdit") as Style
            };
            oBtnDrop.Click += m_oBtnDrop_Click;

            // Hyphens are removed from the group Id because WPF accepts only element names that
            // are valid identifiers.
            Popup oPop = new Popup
            {
                StaysOpen = false,
                Name = "PopupProfileGroup" + oProfileGroup.Id.Replace("-", "")
            };
            oPop.PlacementTarget = oBtnDrop;

            Border oBorder = new Border
            {
                BorderThickness = new Thickness(1)
            };
            Button oBtnEdit = new Button
            {
                Content = Application.Current.Resources["Edit"],
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Tag = oProfileGroup
            };
            oBtnEdit.Click += m_oBtnEffectGroupEdit_Click;
            Button oBtnDelete = new Button
            {
                Content = Application.Current.Resources["Delete"],
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Tag = oProfileGroup
            };
            oBtnDelete.Click += m_oBtnEffectGroupDelete_Click;

            oBorder.Child = new StackPanelRange { ChildrenRange = new UIElement[] { oBtnEdit, oBtnDelete } };

            oBtnDrop.Tag = oPop;
            oPop.Child = oBorder;

            oGrdMain.ChildrenAddRowCol(new StackPanelRange { Orientation = Orientation.Horizontal, ChildrenRange = new UIElement[] { oChk, oLblGroup } }, cs: 2);
            oGrdMain.ChildrenAddRowCol(oTxt, c: 1, cs: 4);
            oGrdMain.ChildrenAddRowCol(oBtnDrop, c: 5);

            return oGrdMain;
        }

        /// <summary>
        /// Three-state summary for the group check box. It returns false when the group itself is
        /// disabled and null as soon as any effect of any child profile is disabled. Otherwise it
        /// returns true, including for a group with no profiles or no effects. Example: an enabled
        /// group whose profiles have effects [on, on] and [on, off] gives null.
        /// </summary>
        private bool? GetGroupState(ProfileGroup oProfileGroup)
        {
            if (!oProfileGroup.Enabled)
            {
                return false;
            }
            else
            {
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
        }

        /// <summary>
        /// Builds the TabControl for a group. Each child profile gets a MetroTabItem, tagged with
        /// that profile, holding a mapping button and note for the profile itself, the profile's
        /// effects, and an add-effect button. A final '+' tab is appended last. The tab recorded
        /// for this group in Memory.ProfileEffectSelecteds is reselected.
        /// </summary>
        private TabControl AddBoxGroup(ProfileGroup oProfileGroup)
        {
            // TryGetValue leaves oProfileSelected null when no tab is recorded for this group, and
            // then no tab is explicitly selected.
            Memory.ProfileEffectSelecteds.TryGetValue(oProfileGroup, out Profile oProfileSelected);

            TabControl oTbl = new TabControl
            {
                Tag = oProfileGroup
            };
            // Subscribed before tabs are added. AddBoxGroup is reached only from Load, so the
            // selection changes raised while filling the control are ignored by the handler's
            // m_bIsInLoad test.
            oTbl.SelectionChanged += TabControlProfileGroup_SelectionChanged;

            foreach (Profile oProfile in oProfileGroup.Profiles)
            {
                MetroTabItem oItem = new MetroTabItem { Tag = oProfile, Header = oProfile.Name, TabIndex = oProfileGroup.Profiles.IndexOf(oProfile) };

                StackPanel oSp = new StackPanel { Style = FindResource("TabControlPanel") as Style };


                GridRowColumn oGrdMain = new GridRowColumn
                {
                    Style = FindResource("GridMargin") as Style,
                    ColumnDefinitionRange = new ColumnDefinition[]{
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
                };

                Grid oGrdNote = new Grid();
                oGrdNote.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                Button oBtnFx = new Button();
                // An IntentionCall with a Profile and no ProfileIntention marks a profile-level
                // mapping. Input and m_oBtnFxCancel_Click take their Profile branch when
                // ProfileIntention is null.
                oBtnFx.Tag = new PopMapping.IntentionCall { BtnFx = oBtnFx, Profile = oProfile };
                oBtnFx.Click += m_oBtnFx_Click;
                oGrdNote.Children.Add(oBtnFx);
                Grid.SetColumn(oBtnFx, 0);

                if (oProfile.InputMappings.Count > 0)
                {
                    oBtnFx.Content =
                        BindingInput.InputString((telneno.InputDeviceEvent.EventType)oProfile.InputMappings[0].EventType, oProfile.InputMappings[0].ControlId);
                    oBtnFx.Style = FindResource("BtnFxWithClear") as Style;

                    oGrdNote.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                    Button oBtnFxX = new Button
                    {
                        Style = FindResource("BtnFxClear") as Style,
                        Tag = oBtnFx.Tag
                    };
                    oBtnFxX.Click += m_oBtnFxCancel_Click;
                    oBtnFxX.Content = new Image { Source = new BitmapImage(new Uri($"pack://application:,,,/{Assembly.GetEntryAssembly().GetName().Name};component/Img/Cancel.png", UriKind.Absolute)) };
                    oGrdNote.Children.Add(oBtnFxX);
                    Grid.SetColumn(oBtnFxX, 1);
                }
                else
                {
                    oBtnFx.Content = Application.Current.Resources["BtnMapping"];
                    oBtnFx.Style = FindResource("BtnFx") as Style;
                }

                oGrdMain.ChildrenAddRowCol(oGrdNote, c: 1);


                TextBox oTxt = new TextBox { Text = oProfile.Note, Tag = oProfile };

                oGrdMain.ChildrenAddRowCol(oTxt, c: 2, cs: 2);
                oSp.Children.Add(oGrdMain);


                // Effects inside a tab use the same header and body builders as top-level effects.
                // The tab's profile is passed so the delete menu and the level-bar key refer to
                // that profile.
                foreach (ProfileEffect oProfileEffect in oProfile.Effects)
                {

                    Effect oEffect = DatabaseManager
                        .GetEffect(oProfileEffect.EffectType);

                    Expander oExpander = new Expander()
                    {
                        Header = AddHeaderEffect(oProfile, oProfileEffect, oEffect),
                        IsExpanded = oProfileEffect.IsExpanded,
                        Content = AddBoxEffect(oProfileEffect, oEffect),
                        Style = FindResource("ExpanderEffect") as Style,
                        Tag = oProfileEffect
                    };
                    oExpander.Expanded += ExpendedEffect;
                    oExpander.Collapsed += ExpendedEffect;

                    oSp.Children.Add(oExpander);
                }


                // Tagged with the tab's profile; BtnAddEffect_Click opens the effect chooser for
                // that profile.
                Button oBtnAddEffect = new Button
                {
                    Content = Application.Current.Resources["BtnNewEffectGroup"],
                    Width = 220,
                    Style = FindResource("RoundButton") as Style,
                    Tag = oProfile,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Height = 29
                };

                oBtnAddEffect.Click += BtnAddEffect_Click;

                oSp.Children.Add(oBtnAddEffect);



                oItem.Content = oSp;

                oTbl.Items.Add(oItem);
                // Compared as object so the test is reference identity, not any == operator the
                // model types may define.
                if ((object)oProfile == (object)oProfileSelected)
                {
                    oItem.IsSelected = true;
                }
            }

            AddVisualBoxGroupPlusButton(oProfileGroup, oTbl);

            return oTbl;
        }

        /// <summary>
        /// Appends the '+' tab. Its header is a Label tagged with the group, while the tab item's
        /// own Tag stays null; TabControlProfileGroup_SelectionChanged uses that null Tag to
        /// recognise it.
        /// </summary>
        private void AddVisualBoxGroupPlusButton(ProfileGroup oProfileGroup, TabControl oTbl)
        {
            MetroTabItem oItem = new MetroTabItem { Header = new Label { Content = "+", Tag = oProfileGroup } };

            Grid pnlPlus = new Grid();
            pnlPlus.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            pnlPlus.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            pnlPlus.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            pnlPlus.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            pnlPlus.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            pnlPlus.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            Button oBtnAddGroupTab = new Button
            {
                Content = Application.Current.Resources["BtnNewGroup"],
                Style = FindResource("RoundButton") as Style,
                Width = 100,
                Tag = oProfileGroup,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            pnlPlus.Children.Add(oBtnAddGroupTab);

            Grid.SetRow(oBtnAddGroupTab, 1);
            Grid.SetColumn(oBtnAddGroupTab, 1);

            oTbl.Items.Add(oItem);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Walks up the logical Parent chain from a control until it reaches a Popup, then closes
        /// it. From a menu button the chain is Button, StackPanelRange, Border, then the Popup
        /// whose Child is that Border. If no Popup is found, the walk ends at a null parent and
        /// nothing happens.
        /// </summary>
        private void ClosePopup(FrameworkElement oCtrl)
        {
            Popup oPopup = oCtrl as Popup;

            if (oPopup != null)
            {
                oPopup.IsOpen = false;
            }
            else
            {
                FrameworkElement oParent = oCtrl?.Parent as FrameworkElement;
                if (oParent != null)
                {
                    ClosePopup(oParent);
                }
            }
        }

        /// <summary>
        /// Applies a mapping result to the intention or profile carried in the popup's
        /// IntentionCall tag, then rebuilds the view. An empty result clears all mappings.
        /// Otherwise only the first value is used: it becomes the sole mapping when none exists, or
        /// is merged into the existing first mapping. ProfileIntention is checked before Profile,
        /// and Load runs even when the tag is absent.
        /// </summary>
        public void Input(PopMapping.EventInputArgs e, PopMapping oPopup)
        {
            PopMapping.IntentionCall oTag = (oPopup as FrameworkElement).Tag as PopMapping.IntentionCall;
            if (oTag != null)
            {
                if (oTag.ProfileIntention != null)
                {
                    if (e.Value.Length > 0)
                    {
                        if (oTag.ProfileIntention.InputMappings.Count == 0)
                        {
                            oTag.ProfileIntention.InputMappings.Add(e.Value[0]);
                        }
                        else
                        {
                            oTag.ProfileIntention.InputMappings[0].Merge(e.Value[0]);
                        }
                    }
                    else
                    {
                        oTag.ProfileIntention.InputMappings.Clear();
                    }
                }
                else if (oTag.Profile != null)
                {
                    if (e.Value.Length > 0)
                    {
                        if (oTag.Profile.InputMappings.Count == 0)
                        {
                            oTag.Profile.InputMappings.Add(e.Value[0]);
                        }
                        else
                        {
                            oTag.Profile.InputMappings[0].Merge(e.Value[0]);
                        }
                    }
                    else
                    {
                        oTag.Profile.InputMappings.Clear();
                    }
                }
            }

            Load();
        }

        private void PopMapping_Open(PopMapping.IntentionCall oIntentionCall)
        {
            // The async call is not awaited, so the click handler returns without waiting for the
            // popup.
            m_oFormParent.ShowPopupMappingAsync(oIntentionCall);
        }

        /// <summary>
        /// Receives level values from BindingInput and applies them on the UI thread through
        /// Dispatcher.Invoke. Each value is matched to a bar by effect Id and group Id, and values
        /// with no matching bar are ignored. A TaskCanceledException from the invoke, which the
        /// dispatcher raises when the call is cancelled, is swallowed.
        /// </summary>
        private void VuMeterEvent(object sender, BindingInput.VuMeter[] aVuMeters)
        {
            try
            {
                if (m_cVuMeter != null)
                {
                    Dispatcher.Invoke(
                        () =>
                    {
                        foreach (BindingInput.VuMeter oVuMeter in aVuMeters)
                        {
                            // Matching by Ids rather than object references lets a level event
                            // find the bar that the latest Load created for the same effect.
                            VuMeter oEffectVu = m_cVuMeter?.FirstOrDefault(v => oVuMeter.EventIntentions.m_nEffectId == v.ProfileEffect.Id && oVuMeter.EventIntentions.m_sGroupId == v.ProfileGroup?.Id);
                            if (oEffectVu != null)
                            {
                                // Values are multiplied by 100 into the bar's default 0 to 100
                                // range, so 0.42 shows as 42.
                                oEffectVu.ProgressBar.Value = oVuMeter.Value * 100;
                            }
                        }
                    });
                }
            }
            catch (TaskCanceledException) { }
        }

        /// <summary>
        /// Shared by effect and group check boxes, which are told apart by the Tag type. Checking
        /// an effect also enables its profile's root group; unchecking one disables that group only
        /// when no effect in any of its profiles stays enabled. Toggling a group copies its state
        /// to every effect of every child profile. Load then rebuilds, so the group's three-state
        /// box is recomputed.
        /// </summary>
        private void m_oChkEnable_Checkchange(object sender, RoutedEventArgs e)
        {
            if (!m_bIsInLoad)
            {
                CheckBox oChk = (CheckBox)sender;

                if (oChk.Tag is ProfileEffect)
                {
                    ProfileEffect oProfileEffect = (ProfileEffect)oChk.Tag;
                    oProfileEffect.Enabled = oChk.IsChecked.Value;
                    ProfileGroup oGroup = oProfileEffect.Profile?.RootGroup;
                    if (oGroup != null)
                    {
                        if (oChk.IsChecked.Value)
                        {
                            oProfileEffect.Profile.RootGroup.Enabled = true;
                        }
                        else
                        {
                            // Example: a group whose profiles have effects [off] and [off, on]
                            // keeps bNone false because of the last effect, so the group stays
                            // enabled.
                            bool bNone = true;
                            foreach (Profile oProfile in oGroup.Profiles)
                            {
                                foreach (ProfileEffect oEffect in oProfile.Effects)
                                {
                                    if (oEffect.Enabled)
                                    {
                                        bNone = false;
                                    };
                                }
                            }

                            if (bNone)
                            {
                                oGroup.Enabled = false;
                            }
                        }
                    }
                }
                else if (oChk.Tag is ProfileGroup)
                {
                    ProfileGroup oProfileGroup = (ProfileGroup)oChk.Tag;
                    oProfileGroup.Enabled = oChk.IsChecked.Value;

                    foreach (Profile oChildProfile in oProfileGroup.Profiles)
                    {
                        foreach (ProfileEffect oProfileEffect in oChildProfile.Effects)
                        {
                            oProfileEffect.Enabled = oProfileGroup.Enabled;
                        }
                    }
                }

                Load();
            }
        }

        /// <summary>
        /// The add-effect button in each group tab carries its child profile in Tag, so the new
        /// effect goes to that profile rather than to Profile.
        /// </summary>
        private void BtnAddEffect_Click(object sender, RoutedEventArgs e)
        {
            AddFX((Profile)((Button)sender).Tag);
        }

        /// <summary>
        /// Public entry that adds an effect to the top-level profile; it does nothing while Profile
        /// is unset.
        /// </summary>
        public void AddFX()
        {
            if (Profile != null)
            {
                AddFX(Profile);
            }
        }

        /// <summary>
        /// Only opens the effect chooser through the parent window. The effect itself is created by
        /// the AddFX(Profile, Effect) overload.
        /// </summary>
        private void AddFX(Profile oProfile)
        {
            m_oFormParent.ShowPopChoosingFxAsync(oProfile);
        }

        /// <summary>
        /// Creates a ProfileEffect from an effect definition. It takes the next free effect Id for
        /// this profile, is enabled, and uses the definition's default generator. It gets one
        /// ProfileIntention per intention with its default trigger action, and one ProfileParameter
        /// per top-level parameter with its default value. Children of Group parameters are added
        /// later by AddParameterGroup, when the effect is first drawn.
        /// </summary>
        public void AddFX(Profile oProfile, Effect oEffect)
        {
            ProfileEffect oProfileEffect = new ProfileEffect
            {
                Id = DatabaseManager.GetNextProfileEffectID(oProfile),
                EffectType = oEffect.Id,
                Enabled = true,
                SelectedGenerator = oEffect.DefaultGenerator
            };

            foreach (Intention oEffectIntention in oEffect.Intentions)
            {
                ProfileIntention oProfileIntention = new ProfileIntention
                {
                    Id = oEffectIntention.Id,
                    SelectedTriggerAction = oEffectIntention.DefaultTriggerAction
                };

                foreach (InputMapping oInputMapping in oProfileIntention.InputMappings)
                {
                    oProfileIntention.InputMappings.Add(new InputMapping()
                    {
                        ControlId = oInputMapping.ControlId,
                        EventType = oInputMapping.EventType,
                        KeyName = oInputMapping.KeyName,
                        Value = oInputMapping.Value
                    });
                }

                oProfileEffect.Intentions.Add(oProfileIntention);

            }

            foreach (Parameter oEffectParameter in oEffect.Parameters)
            {

                oProfileEffect.Parameters.Add(new ProfileParameter
                {
                    Id = oEffectParameter.Id,
                    DataType = oEffectParameter.DataType,
                    Value = oEffectParameter.DefaultValue
                });
            }

            oProfile.Effects.Add(oProfileEffect);

            // AfterJsonLoad runs on the whole profile once the new effect is in its list, and Load
            // then shows it.
            oProfile.AfterJsonLoad();

            Load();
        }

        /// <summary>
        /// Opens the mapping popup for the intention or profile in the button's IntentionCall tag.
        /// </summary>
        private void m_oBtnFx_Click(object sender, EventArgs e)
        {
            PopMapping_Open((PopMapping.IntentionCall)((Button)sender).Tag);
        }

        /// <summary>
        /// The clear button shares its IntentionCall tag with the mapping button beside it. It
        /// removes every mapping of the intention, or of the profile when there is no intention,
        /// and rebuilds the view.
        /// </summary>
        private void m_oBtnFxCancel_Click(object sender, EventArgs e)
        {
            PopMapping.IntentionCall oTag = (PopMapping.IntentionCall)((Button)sender).Tag;
            if (oTag.ProfileIntention != null)
            {
                ((ProfileIntention)oTag.ProfileIntention).InputMappings.Clear();

            }
            else if (oTag.Profile != null)
            {
                ((Profile)oTag.Profile).InputMappings.Clear();
            }

            Load();
        }

        private void AddGroupTab_Click(object sender, RoutedEventArgs e)
        {
            var oContext = (ProfileGroup)((FrameworkElement)sender).Tag;
            ShowMsgSubProfile(oContext);
        }

        /// <summary>
        /// Creates or renames a group through a MahApps input dialog. Without a group argument, a
        /// new group with the next group Id is made and the prompt uses the new wording; otherwise
        /// the dialog is prefilled with the current name. A new group gets one default child
        /// profile if it has none, is added to the profile, and gets an entry in
        /// Memory.ProfileEffectSelecteds.
        /// </summary>
        private async void ShowMsgGroup(Profile oProfile, ProfileGroup oGroup = null)
        {
            if (Profile != null)
            {
                bool bIsNew = false;

                if (oGroup == null)
                {
                    oGroup = new ProfileGroup { Id = DatabaseManager.GetNextProfileGroupID(oProfile) };
                    bIsNew = true;
                }

                // The resource key for the prompt switches between the new and edit wording.
                string sResult = await DialogManager.ShowInputAsync(m_oFormParent,
                    (string)Application.Current.Resources["MsgSelectorTitle"],
                    (string)Application.Current.Resources[bIsNew ? "MsgSelectorNew" : "MsgSelectorEdit"],
                    new MetroDialogSettings { DefaultText = oGroup?.Name });

                // A null or blank answer changes nothing.
                if (!string.IsNullOrWhiteSpace(sResult))
                {
                    // Names must be unique among the profile's other groups, ignoring case.
                    // Example: with a group named 'Drums', entering 'drums' for another group is
                    // silently ignored, while renaming 'Drums' itself to 'DRUMS' is accepted
                    // because that group is excluded from the check.
                    if (!oProfile.Groups.Where(p => p != oGroup && p.Name.Equals(sResult,
                        StringComparison.InvariantCultureIgnoreCase)).Any())
                    {
                        oGroup.Name = sResult;

                        // Membership is tested by reference, so only a group not yet in the
                        // profile is handled as new.
                        if (!oProfile.Groups.Where(g => g == oGroup).Any())
                        {
                            if (oGroup.Profiles.Count == 0)
                            {
                                oGroup.AddProfile(
                                    new Profile
                                    {
                                        Name = (string)Application.Current.Resources["GroupDefault"]
                                    });
                            }
                            oProfile.AddGroup(oGroup);
                            Memory.ProfileEffectSelecteds.Add(oGroup, oProfile);
                        }

                        Load();
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a child profile name for a group through an empty input dialog. A null or blank
        /// answer does nothing. A name already used by another profile of the group, ignoring case,
        /// shows an error dialog. A unique name creates and adds the profile and records it as the
        /// group's selected tab, so the rebuilt view opens on it.
        /// </summary>
        private async void ShowMsgSubProfile(ProfileGroup oGroup, Profile oChildProfile = null)
        {
            string sResult = await DialogManager.ShowInputAsync(m_oFormParent,
                    (string)Application.Current.Resources["MsgSubProfileTitle"],
                    (string)Application.Current.Resources[oChildProfile == null ? "MsgSubProfileNew" : "MsgSubProfileEdit"],
                    new MetroDialogSettings());
            if (!string.IsNullOrWhiteSpace(sResult))
            {
                bool bIsNew = false;

                if (oChildProfile == null)
                {
                    oChildProfile = new Profile { Id = DatabaseManager.GetNextProfileID() };
                    bIsNew = true;
                }

                if (!oGroup.Profiles.Where(p => p != oChildProfile && p.Name.Equals(sResult,
                    StringComparison.InvariantCultureIgnoreCase)).Any())
                {
                    oChildProfile.Name = sResult;

                    if (bIsNew)
                    {
                        oChildProfile.Id = DatabaseManager.GetNextProfileGroupID(oChildProfile);
                        oGroup.AddProfile(oChildProfile);
                    }

                    // Whether or not the group already had a recorded tab, this profile becomes
                    // the recorded one.
                    if (Memory.ProfileEffectSelecteds.ContainsKey(oGroup))
                    {
                        Memory.ProfileEffectSelecteds[oGroup] = oChildProfile;
                    }
                    else
                    {
                        Memory.ProfileEffectSelecteds.Add(oGroup, oChildProfile);
                    }

                    Load();
                }
                else
                {
                    await DialogManager.ShowMessageAsync(m_oFormParent,
                        (string)Application.Current.Resources["Error"],
                        (string)Application.Current.Resources["ErrorProfileExistsGroup"]);
                }
            }
        }

        private async void ShowMsgGroupTab(Profile oProfile, ProfileGroup oGroup = null)
        {
            if (Profile != null)
            {
                if (oGroup == null)
                {
                    oGroup = new ProfileGroup { Id = DatabaseManager.GetNextProfileGroupID(oProfile) };
                }

                string sResult = await DialogManager.ShowInputAsync(m_oFormParent,
                    (string)Application.Current.Resources["MsSelectorTitle"],
                    (string)Application.Current.Resources["MsSelectorNew"],
                    new MetroDialogSettings { DefaultText = oGroup?.Name });

                if (!string.IsNullOrWhiteSpace(sResult))
                {
                    if (!oProfile.Groups.Where(p => p != oGroup && p.Name.Equals(sResult,
                        StringComparison.InvariantCultureIgnoreCase)).Any())
                    {
                        oGroup.Name = sResult;

                        if (!oProfile.Groups.Where(g => g == oGroup).Any())
                        {
                            oProfile.AddGroup(oGroup);
                            Memory.ProfileEffectSelecteds.Add(oGroup, oProfile);
                        }
                        else
                        {
                            if (Memory.ProfileEffectSelecteds.ContainsKey(oGroup))
                            {
                                Memory.ProfileEffectSelecteds[oGroup] = oProfile;
                            }
                            else
                            {
                                Memory.ProfileEffectSelecteds.Add(oGroup, oProfile);
                            }
                        }

                        Load();
                    }
                }
            }
        }

        /// <summary>
        /// Closes the menu popup, then reopens the group dialog in rename mode for the group in
        /// Tag.
        /// </summary>
        private void m_oBtnEffectGroupEdit_Click(object sender, RoutedEventArgs e)
        {
            if (Profile != null)
            {
                Button oBtn = (Button)sender;
                ProfileGroup oGroup = (ProfileGroup)(oBtn as FrameworkElement)?.Tag;

                ClosePopup(oBtn);
                if (oGroup != null)
                {
                    ShowMsgGroup(Profile, oGroup);
                }
            }
        }

        /// <summary>
        /// Removes the group from the top-level profile without a confirmation dialog and rebuilds.
        /// The group's entry in Memory.ProfileEffectSelecteds is left as it is.
        /// </summary>
        private void m_oBtnEffectGroupDelete_Click(object sender, RoutedEventArgs e)
        {
            if (Profile != null)
            {
                Button oBtn = (Button)sender;
                ProfileGroup oGroup = (ProfileGroup)(oBtn as FrameworkElement)?.Tag;

                ClosePopup(oBtn);
                if (oGroup != null)
                {
                    Profile.Groups.Remove((ProfileGroup)((Button)sender).Tag);
                    Load();
                }
            }
        }

        /// <summary>
        /// Writes the value with two decimals in the current culture, so 0.5 becomes '0.50', or
        /// '0,50' where a comma is the decimal separator, and then saves. AddParameterSlider parses
        /// it back with the same culture.
        /// </summary>
        private void ParameterSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!m_bIsInLoad)
            {
                Slider oSlider = (Slider)sender;
                ((ProfileParameter)oSlider.Tag).Value = oSlider.Value.ToString("0.00");

                Save();
            }
        }

        /// <summary>
        /// Stores '1' when checked and '0' otherwise, the two strings AddParameterCheckBox reads
        /// back, and saves.
        /// </summary>
        private void ParameterCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (!m_bIsInLoad)
            {
                CheckBox oCbx = (CheckBox)sender;
                ((ProfileParameter)oCbx.Tag).Value = (oCbx.IsChecked.GetValueOrDefault()) ? "1" : "0";

                Save();
            }
        }

        /// <summary>
        /// Stores the selected item's Value as int text and saves; the cast needs the items' Value
        /// to be an int.
        /// </summary>
        private void ParameterDropDownSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_bIsInLoad)
            {
                ComboBox oCboDropDown = (ComboBox)sender;
                ((ProfileParameter)oCboDropDown.Tag).Value = ((int)oCboDropDown.SelectedValue).ToString();

                Save();
            }
        }

        /// <summary>
        /// When the box has been cleared, the parameter definition's DefaultValue is looked up
        /// through DatabaseManager and put back in the box if it parses. A value that is still null
        /// is stored as null; any other value is saved with two decimals, as the slider handler
        /// does.
        /// </summary>
        private void ParameterNumericDropDownValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (!m_bIsInLoad)
            {
                NumericUpDown oNudNumeric = (NumericUpDown)sender;

                ProfileParameter oProfileParameter = (ProfileParameter)oNudNumeric.Tag;

                if (oNudNumeric.Value == null)
                {
                    if (double.TryParse(DatabaseManager.GetParameter(oProfileParameter.ProfileEffect.EffectType, oProfileParameter.Id)?.DefaultValue, out double nValue))
                    {
                        oNudNumeric.Value = nValue;
                    }
                }

                oProfileParameter.Value = oNudNumeric.Value.HasValue ? oNudNumeric.Value.Value.ToString("0.00") : null;

                Save();
            }
        }

        /// <summary>
        /// Remembers the vertical offset for the next Load. It is skipped while loading, so scroll
        /// events raised during the rebuild do not overwrite the saved offset.
        /// </summary>
        private void m_oScrollProject_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (!m_bIsInLoad)
            {
                Memory.ScrollProfile = e.VerticalOffset;
            }
        }

        /// <summary>
        /// Records per group which child profile tab is open, in Memory.ProfileEffectSelecteds, so
        /// AddBoxGroup can reselect it after a rebuild. The handler detaches itself while it runs
        /// so that its own SelectedIndex change does not re-enter it, and the finally block
        /// reattaches it.
        /// </summary>
        private void TabControlProfileGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_bIsInLoad)
            {
                TabControl oTab = (TabControl)sender;
                try
                {
                    oTab.SelectionChanged -= TabControlProfileGroup_SelectionChanged;

                    ProfileGroup oProfileGroup = (ProfileGroup)((FrameworkElement)oTab).Tag;
                    TabItem oTabItem = (TabItem)oTab.SelectedItem;
                    // A null item Tag marks the '+' tab. The selection moves back to the first tab
                    // and the new child profile dialog opens.
                    if (((FrameworkElement)oTabItem).Tag == null)
                    {
                        oTab.SelectedIndex = 0;
                        ShowMsgSubProfile(oProfileGroup);
                    }
                    else
                    {
                        // An existing entry is overwritten with the newly selected tab's profile,
                        // and a group without one gets a new entry.
                        if (Memory.ProfileEffectSelecteds.ContainsKey(oProfileGroup))
                        {
                            if (oTabItem == null)
                            {
                                Memory.ProfileEffectSelecteds.Remove(oProfileGroup);
                            }
                            else
                            {
                                Memory.ProfileEffectSelecteds[oProfileGroup] = (Profile)((FrameworkElement)oTabItem).Tag;
                            }
                        }
                        else
                        {
                            if (oTabItem != null)
                            {
                                Memory.ProfileEffectSelecteds.Add(oProfileGroup, (Profile)((FrameworkElement)oTabItem).Tag);
                            }
                        }
                    }
                }
                finally
                {
                    oTab.SelectionChanged += TabControlProfileGroup_SelectionChanged;
                }
            }
        }

        /// <summary>
        /// Keeps the model's IsExpanded in step with the expander, so Load recreates it open or
        /// closed.
        /// </summary>
        private void ExpendedEffect(object sender, RoutedEventArgs e)
        {
            Expander oExpander = (Expander)sender;
            ((ProfileEffect)((FrameworkElement)oExpander).Tag).IsExpanded = oExpander.IsExpanded;
        }

        /// <summary>
        /// Same as ExpendedEffect, but for a group expander, whose Tag is its ProfileGroup.
        /// </summary>
        private void ExpendedGroup(object sender, RoutedEventArgs e)
        {
            Expander oExpander = (Expander)sender;
            ((ProfileGroup)((FrameworkElement)oExpander).Tag).IsExpanded = oExpander.IsExpanded;
        }

        #endregion

        /// <summary>
        /// Pairs a level bar with the effect and group it reports on. A null ProfileGroup matches
        /// only level events whose group Id is null.
        /// </summary>
        private class VuMeter
        {
            public ProfileEffect ProfileEffect { get; set; }

            public ProfileGroup ProfileGroup { get; set; }

            public ProgressBar ProgressBar { get; set; }
        }
    }
}
