/*
 * A tappable check box made of one Label that shows an unchecked or a checked glyph. A tap flips
 * IsChecked through its setter. The bindable property's change callback then swaps the glyph and
 * raises CheckedChanged, so a change arriving through the two-way binding acts just like a tap.
 * The label's size and color follow IconSize and IconColor through bindings whose source is the
 * control itself.
 */
using System;
using FollowerMonitor.Events;
using Xamarin.Forms;

namespace FollowerMonitor.Controls
{
    /// <summary>
    /// A check box drawn as a glyph; a tap toggles IsChecked and raises CheckedChanged.
    /// </summary>
    public class CheckBox : ContentView
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CheckBox)bindable).OnCheckedChanged((bool)newValue));

        public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(nameof(IconSize), typeof(double), typeof(CheckBox), 20.0);

        public static readonly BindableProperty IconColorProperty = BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(CheckBox), Color.Default);

        public event EventHandler<CheckBoxEventArgs> CheckedChanged;

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public double IconSize
        {
            get => (double)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }

        public Color IconColor
        {
            get => (Color)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }

        /// <summary>
        /// Starts on the unchecked glyph because the change callback does not run for IsChecked's
        /// default of false.
        /// </summary>
        private readonly Label icon = new Label { Text = "\u2610" };

        public CheckBox()
        {
            icon.SetBinding(Label.FontSizeProperty, new Binding(nameof(IconSize), source: this));
            icon.SetBinding(Label.TextColorProperty, new Binding(nameof(IconColor), source: this));
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsChecked = !IsChecked) });
            Content = icon;
        }

        private void OnCheckedChanged(bool isChecked)
        {
            icon.Text = isChecked ? "\u2611" : "\u2610";
            // Raised after the glyph is updated, and only when the value really changed, since
            // Xamarin.Forms skips the callback when the same value is set again.
            CheckedChanged?.Invoke(this, new CheckBoxEventArgs { IsChecked = isChecked });
        }
    }
}
