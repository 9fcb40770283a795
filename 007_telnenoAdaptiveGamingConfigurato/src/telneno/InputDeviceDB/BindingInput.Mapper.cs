#nullable enable

using static telneno.InputModeControlHelper;

namespace telneno.InputDeviceDB
{
    /// <summary>
    /// The members of 019's BindingInput that its windows (the InputDeviceMapper) call and that this
    /// BindingInput has under other forms.
    /// </summary>
    public partial class BindingInput
    {
        /// <summary>
        /// Compares as ints because GetMode returns a different enum type from InputMode.
        /// </summary>
        public static bool IsActive() { return (int)GetMode() == (int)InputMode.Idhc; }

        /// <summary>
        /// true selects adaptive gaming (Idhc), false gaming; SetMode is called only when the mode
        /// actually changes.
        /// </summary>
        public static void SetActive(bool bActif)
        {
            InputMode eMode = bActif ? InputMode.Idhc : InputMode.Game;

            if ((int)eMode != (int)GetMode())
            {
                SetMode(eMode);
            }
        }

        /// <summary>
        /// Passes the flag through unchanged to SetEnableExperience.
        /// </summary>
        public void SetMuteExperience(bool bMuteExperience)
        {
            m_oInputDeviceProfilesListBindings.SetEnableExperience(bMuteExperience);
        }

        public static string InputString(InputDeviceEvent.EventType eEventType, int nControlId)
        {
            return GetEventName(eEventType) + ": " + GetInstance().GetKeyName(new InputMapping { EventType = (int)eEventType, ControlId = nControlId });
        }
    }
}
