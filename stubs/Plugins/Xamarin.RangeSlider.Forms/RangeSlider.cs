// Stand-in of the Xamarin.RangeSlider.Forms assembly (package Xamarin.RangeSlider, not served here): a slider with a
// lower and an upper handle. Nothing is drawn here; the values are held as set (no clamping), and moving a handle,
// which here means setting LowerValue/UpperValue to a new value, raises LowerValueChanged/UpperValueChanged.
using System;
using Xamarin.Forms;

namespace Xamarin.RangeSlider.Forms
{
    public class RangeSlider : View
    {
        static BindableProperty Create(string name, BindableProperty.BindingPropertyChangedDelegate changed = null) =>
            BindableProperty.Create(name, typeof(float), typeof(RangeSlider), 0f, propertyChanged: changed);

        public static readonly BindableProperty MinimumValueProperty = Create(nameof(MinimumValue));
        public static readonly BindableProperty MaximumValueProperty = Create(nameof(MaximumValue));
        public static readonly BindableProperty StepValueProperty = Create(nameof(StepValue));
        public static readonly BindableProperty LowerValueProperty =
            Create(nameof(LowerValue), (b, o, n) => ((RangeSlider)b).LowerValueChanged?.Invoke(b, EventArgs.Empty));
        public static readonly BindableProperty UpperValueProperty =
            Create(nameof(UpperValue), (b, o, n) => ((RangeSlider)b).UpperValueChanged?.Invoke(b, EventArgs.Empty));

        public event EventHandler LowerValueChanged;
        public event EventHandler UpperValueChanged;

        public float MinimumValue { get => (float)GetValue(MinimumValueProperty); set => SetValue(MinimumValueProperty, value); }
        public float MaximumValue { get => (float)GetValue(MaximumValueProperty); set => SetValue(MaximumValueProperty, value); }
        public float StepValue { get => (float)GetValue(StepValueProperty); set => SetValue(StepValueProperty, value); }
        public float LowerValue { get => (float)GetValue(LowerValueProperty); set => SetValue(LowerValueProperty, value); }
        public float UpperValue { get => (float)GetValue(UpperValueProperty); set => SetValue(UpperValueProperty, value); }
    }
}
