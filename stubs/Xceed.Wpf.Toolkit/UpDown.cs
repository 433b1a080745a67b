// Stand-in for the Xceed Extended WPF Toolkit (not served): TimeSpanUpDown and IntegerUpDown as
// plain text boxes. Value is set from code or from typed text, Text shows the value, and
// ValueChanged is raised when the value changes.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Unlike Xceed's controls, which derive from Control and have spin buttons and arrow-key
    /// steps, this stub and IntegerUpDown are plain TextBoxes with neither.
    /// </summary>
    public class TimeSpanUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(TimeSpan?), typeof(TimeSpanUpDown),
            new FrameworkPropertyMetadata(null, (d, e) => ((TimeSpanUpDown)d).OnValueChanged(e.OldValue, e.NewValue)));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(TimeSpanUpDown));

        public TimeSpan? Value
        {
            get { return (TimeSpan?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private void OnValueChanged(object oldValue, object newValue)
        {
            Text = Value.HasValue ? Value.Value.ToString(@"hh\:mm\:ss") : "";
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, ValueChangedEvent));
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            TimeSpan value;
            if (TimeSpan.TryParseExact(Text, @"hh\:mm\:ss", CultureInfo.InvariantCulture, out value))
            {
                Value = value;
            }
        }
    }

    public class IntegerUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int?), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(null, (d, e) => ((IntegerUpDown)d).OnValueChanged(e.OldValue, e.NewValue), (d, v) => ((IntegerUpDown)d).Coerce((int?)v)));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(IntegerUpDown));

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Minimum and Maximum are plain properties defaulting to null here, unlike Xceed's
        /// dependency properties defaulting to int.MinValue and int.MaxValue.
        /// </summary>
        public int? Minimum { get; set; }

        public int? Maximum { get; set; }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private object Coerce(int? value)
        {
            if (value.HasValue && Minimum.HasValue && value < Minimum) return Minimum;
            if (value.HasValue && Maximum.HasValue && value > Maximum) return Maximum;
            return value;
        }

        private void OnValueChanged(object oldValue, object newValue)
        {
            Text = Value.HasValue ? Value.Value.ToString(CultureInfo.InvariantCulture) : "";
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, ValueChangedEvent));
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            int value;
            if (int.TryParse(Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                Value = value;
            }
        }
    }
}
