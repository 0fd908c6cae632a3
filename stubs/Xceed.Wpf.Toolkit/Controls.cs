// A replacement for the Extended WPF Toolkit, which no package registry here serves: the three controls the
// windows use (ColorPicker, DoubleUpDown, IntegerUpDown), as plain working WPF controls with the members
// they call, under the toolkit's XAML namespace.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A text box that holds a number, or nothing; it never goes below its minimum.
    /// </summary>
    public abstract class UpDownBase<T> : TextBox where T : struct, IComparable<T>
    {
        /// <summary>
        /// Plain text entry only: there are no spin buttons, no Increment and no Maximum, and arrow
        /// keys do not step the value, unlike the toolkit's up-down controls; only Minimum bounds
        /// Value here.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(T?), typeof(UpDownBase<T>), new PropertyMetadata(null));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private bool typing;

        public T? Value
        {
            get { return (T?)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        public T? Minimum
        {
            get { return (T?)this.GetValue(MinimumProperty); }
            set { this.SetValue(MinimumProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { this.AddHandler(ValueChangedEvent, value); }
            remove { this.RemoveHandler(ValueChangedEvent, value); }
        }

        protected abstract bool TryParse(string text, out T value);

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            T parsed;
            this.typing = true;
            if (string.IsNullOrWhiteSpace(this.Text))
            {
                this.Value = null;
            }
            else if (this.TryParse(this.Text, out parsed))
            {
                this.Value = parsed;
            }
            this.typing = false;
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            T? minimum = ((UpDownBase<T>)d).Minimum;
            if (value != null && minimum.HasValue && ((T)value).CompareTo(minimum.Value) < 0)
            {
                return minimum.Value;
            }
            return value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (UpDownBase<T>)d;
            if (!control.typing)
            {
                control.Text = e.NewValue == null ? string.Empty : Convert.ToString(e.NewValue, CultureInfo.CurrentCulture);
            }
            control.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }

    public class DoubleUpDown : UpDownBase<double>
    {
        protected override bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }
    }

    public class IntegerUpDown : UpDownBase<int>
    {
        protected override bool TryParse(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        }
    }

    /// <summary>
    /// A drop-down list of the named colours.
    /// </summary>
    public class ColorPicker : ComboBox
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPicker));

        public ColorPicker()
        {
            // Offers only the public static Colors properties, so no custom colour or alpha can be
            // picked, unlike the toolkit's picker with its palettes and advanced mode.
            foreach (PropertyInfo property in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                var color = (Color)property.GetValue(null, null);
                var swatch = new StackPanel { Orientation = Orientation.Horizontal };
                swatch.Children.Add(new Rectangle { Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0), Fill = new SolidColorBrush(color), Stroke = Brushes.Gray });
                swatch.Children.Add(new TextBlock { Text = property.Name });
                this.Items.Add(new ComboBoxItem { Content = swatch, Tag = color });
            }
            this.SelectSwatch(this.SelectedColor);
        }

        public Color SelectedColor
        {
            get { return (Color)this.GetValue(SelectedColorProperty); }
            set { this.SetValue(SelectedColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged
        {
            add { this.AddHandler(SelectedColorChangedEvent, value); }
            remove { this.RemoveHandler(SelectedColorChangedEvent, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var item = this.SelectedItem as ComboBoxItem;
            if (item != null)
            {
                this.SelectedColor = (Color)item.Tag;
            }
        }

        private void SelectSwatch(Color color)
        {
            // A colour that matches no named colour leaves no item selected while SelectedColor
            // still holds it; the toolkit's picker shows any colour.
            this.SelectedItem = this.Items.OfType<ComboBoxItem>().FirstOrDefault(item => (Color)item.Tag == color);
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            picker.SelectSwatch((Color)e.NewValue);
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue, SelectedColorChangedEvent));
        }
    }
}
