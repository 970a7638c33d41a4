// Stand-in for the HandyControl WPF control library: the panels, number box and attached properties that the window uses.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]

namespace HandyControl.Controls {
    /// <summary>
    /// Lays its children over each other, each filling the panel
    /// </summary>
    public class SimplePanel : Grid {
    }

    public enum VisualWrapping {
        NoWrap,
        Wrap
    }

    /// <summary>
    /// Lays its children in a row, Spacing apart, starting a new row where ChildWrapping is Wrap and the width runs out
    /// </summary>
    public class UniformSpacingPanel : Panel {
        public static readonly DependencyProperty SpacingProperty = DependencyProperty.Register(nameof(Spacing), typeof(double),
            typeof(UniformSpacingPanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty ChildWrappingProperty = DependencyProperty.Register(nameof(ChildWrapping), typeof(VisualWrapping),
            typeof(UniformSpacingPanel), new FrameworkPropertyMetadata(VisualWrapping.NoWrap, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double Spacing {
            get => (double)GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }

        public VisualWrapping ChildWrapping {
            get => (VisualWrapping)GetValue(ChildWrappingProperty);
            set => SetValue(ChildWrappingProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize) {
            foreach (UIElement child in InternalChildren)
                child.Measure(availableSize);
            return Layout(availableSize.Width, false);
        }

        protected override Size ArrangeOverride(Size finalSize) {
            Layout(finalSize.Width, true);
            return finalSize;
        }

        private Size Layout(double width, bool arrange) {
            double x = 0, y = 0, rowHeight = 0, usedWidth = 0;
            foreach (UIElement child in InternalChildren) {
                var size = child.DesiredSize;
                if (ChildWrapping == VisualWrapping.Wrap && x > 0 && x + size.Width > width) {
                    y += rowHeight + Spacing;
                    x = rowHeight = 0;
                }
                if (arrange)
                    child.Arrange(new Rect(new Point(x, y), size));
                usedWidth = Math.Max(usedWidth, x + size.Width);
                rowHeight = Math.Max(rowHeight, size.Height);
                x += size.Width + Spacing;
            }
            return new Size(usedWidth, y + rowHeight);
        }
    }

    /// <summary>
    /// A number box under its InfoElement.Title; a typed number is taken when the box loses focus
    /// </summary>
    public class NumericUpDown : StackPanel {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((NumericUpDown)d).ShowValue(), (d, value) => ((NumericUpDown)d).Clamp((double)value)));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double),
            typeof(NumericUpDown), new PropertyMetadata(double.MinValue, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double),
            typeof(NumericUpDown), new PropertyMetadata(double.MaxValue, (d, e) => d.CoerceValue(ValueProperty)));

        private readonly TextBox textBox = new TextBox { Text = "0", MinWidth = 100 };

        public double Value {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Minimum {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        /// <summary>
        /// In this stub only typing changes the value, because it has no up and down buttons.
        /// HandyControl's NumericUpDown steps the value with such buttons.
        /// </summary>
        public NumericUpDown() {
            var title = new TextBlock();
            title.SetBinding(TextBlock.TextProperty, new Binding { Path = new PropertyPath(InfoElement.TitleProperty), Source = this });
            Children.Add(title);
            Children.Add(textBox);
            textBox.LostFocus += (sender, e) => {
                if (double.TryParse(textBox.Text, out var value))
                    Value = value;
                ShowValue();
            };
        }

        private object Clamp(double value) {
            return Math.Max(Minimum, Math.Min(Maximum, value));
        }

        private void ShowValue() {
            textBox.Text = Value.ToString();
        }
    }

    public static class InfoElement {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.RegisterAttached("Title", typeof(string), typeof(InfoElement));

        public static string GetTitle(DependencyObject element) {
            return (string)element.GetValue(TitleProperty);
        }

        public static void SetTitle(DependencyObject element, string value) {
            element.SetValue(TitleProperty, value);
        }
    }

    public static class BorderElement {
        /// <summary>
        /// Nothing in this stub reads this property, so setting it rounds no corners.
        /// HandyControl's styles apply it to a control's border.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius), typeof(BorderElement));

        public static CornerRadius GetCornerRadius(DependencyObject element) {
            return (CornerRadius)element.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(DependencyObject element, CornerRadius value) {
            element.SetValue(CornerRadiusProperty, value);
        }
    }

    /// <summary>
    /// This stub shows WPF's own system message box. HandyControl's MessageBox opens a styled
    /// window of its own.
    /// </summary>
    public static class MessageBox {
        /// <summary>
        /// Shows WPF's message box over the owner; call it on the owner's UI thread
        /// </summary>
        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption = "",
            MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None) {
            return System.Windows.MessageBox.Show(owner, messageBoxText, caption, button, icon);
        }
    }
}
