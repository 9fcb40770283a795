/*
 * WPF slider that carries an optional Format string beside its value.
 */
#nullable enable

using System.Windows.Controls;

namespace telneno.InputDeviceMapper {

    public class SliderCustom : Slider
    {
        public string? Format { get; set; }
    }
}
