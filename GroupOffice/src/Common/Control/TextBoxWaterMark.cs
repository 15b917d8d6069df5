using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GroupOffice.Common.Control
{
    // A TextBox that shows HintText in grey while it is empty.
    public class TextBoxWaterMark : TextBox
    {
        public static readonly DependencyProperty HintTextProperty =
            DependencyProperty.Register("HintText", typeof(string), typeof(TextBoxWaterMark),
                new PropertyMetadata(string.Empty, (d, e) => ((TextBoxWaterMark)d).UpdateHint()));

        /// <summary>
        /// Holds the background from before any hint was drawn, so clearing the hint restores it
        /// and not the hint brush.
        /// </summary>
        private Brush mBackground;

        public string HintText
        {
            get { return (string)GetValue(HintTextProperty); }
            set { SetValue(HintTextProperty, value); }
        }

        public TextBoxWaterMark()
        {
            TextChanged += (s, e) => UpdateHint();
            Loaded += (s, e) => UpdateHint();
        }

        private void UpdateHint()
        {
            // Captured once, on the first update and before any hint brush is assigned. If it were
            // read later, it would pick up the VisualBrush set below.
            if (mBackground == null)
            {
                mBackground = Background ?? Brushes.White;
            }

            if (string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(HintText))
            {
                TextBlock hint = new TextBlock();
                hint.Text = HintText;
                hint.Foreground = Brushes.Gray;
                hint.Margin = new Thickness(2, 0, 0, 0);
                // The hint is painted as the background brush. It never becomes part of Text, and
                // the template needs no extra element.
                VisualBrush brush = new VisualBrush(hint);
                brush.Stretch = Stretch.None;
                brush.AlignmentX = AlignmentX.Left;
                brush.AlignmentY = AlignmentY.Center;
                Background = brush;
            }
            else
            {
                Background = mBackground;
            }
        }
    }
}
