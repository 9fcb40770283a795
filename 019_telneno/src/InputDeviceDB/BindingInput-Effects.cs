/*
 * Holds the effects list bindings that BindingInput forwards effect queries to.
 */
#nullable enable


namespace telneno.InputDeviceDB
{
    public partial class BindingInput
    {
        private readonly InputDeviceEffectsListBindings m_oInputDeviceEffectsListBindings;
    }
}
