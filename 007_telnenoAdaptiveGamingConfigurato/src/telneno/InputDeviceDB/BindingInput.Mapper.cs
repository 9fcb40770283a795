namespace telneno.InputDeviceDB
{
    /// <summary>
    /// The member of 019's BindingInput that its windows (the InputDeviceMapper) call and that this
    /// BindingInput lacks.
    /// </summary>
    public partial class BindingInput
    {
        public static string InputString(InputDeviceEvent.EventType eEventType, int nControlId)
        {
            return GetEventName(eEventType) + ": " + GetInstance().GetKeyName(new InputMapping { EventType = (int)eEventType, ControlId = nControlId });
        }
    }
}
