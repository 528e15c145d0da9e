/*
 * Label that shows its Value as Content and, on each later change, briefly flashes its text color
 * between two resource colors. A 3-second timer then restores the foreground to the dynamic brush
 * resource. Values whose strings match the current one are coerced to it, so they cause no flash.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Zenlelio.WelleBex.Extended.Controls
{
    internal class GhostLabel : Label
    {
        private DispatcherTimer ghostTimer;
        /// <summary>
        /// Makes the first value change show its content without a flash.
        /// </summary>
        private bool firstStart = true;

        public GhostLabel()
        {
            // Three seconds matches the color animation, which runs 1.5 seconds out and 1.5 back.
            ghostTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            ghostTimer.Tick += GhostTimer_Tick;
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is GhostLabel ghostLabel)
            {
                ghostLabel.Content = e.NewValue;

                // Later changes start the flash and restart the countdown to the default color.
                if (ghostLabel.firstStart)
                {
                    ghostLabel.firstStart = false;
                }
                else
                {
                    ghostLabel.StartAnimation();
                    ghostLabel.ResetGhostTimer();
                }
            }
        }

        private static object CoerceValueEquivalent(DependencyObject d, object baseValue)
        {
            var ghostLabel = (GhostLabel)d;
            var valueAsString = ghostLabel.Value?.ToString();
            var baseValueAsString = baseValue?.ToString();

            // Returning the current object when the strings match leaves the effective value
            // unchanged, so OnValueChanged does not run.
            return string.Equals(valueAsString, baseValueAsString, StringComparison.Ordinal) ? ghostLabel.Value : baseValue;
        }

        private void StartAnimation()
        {
            // Clears any animation running on the Foreground property before a new one starts.
            BeginAnimation(ForegroundProperty, null);

            var startColor = ((SolidColorBrush)Application.Current.TryFindResource("Brush.Text.GhostLabelStart")).Color;
            var endColor = ((SolidColorBrush)Application.Current.TryFindResource("Brush.Text.GhostLabelEnd")).Color;

            var colorAnimation = new ColorAnimation
            {
                From = startColor,
                To = endColor,
                Duration = TimeSpan.FromSeconds(1.5),
                AutoReverse = true
            };

            if (Foreground is SolidColorBrush brush)
            {
                // Animates a copy, so a brush from resources, which may be shared or frozen, is
                // not changed.
                brush = brush.Clone();
                Foreground = brush;
                brush.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
            }
        }

        private void ResetGhostTimer()
        {
            // Stopping before starting restarts the full interval, so quick changes keep delaying
            // the revert.
            ghostTimer.Stop();
            ghostTimer.Start();
        }

        private void GhostTimer_Tick(object sender, EventArgs e)
        {
            // Stopping here makes each countdown fire only once.
            ghostTimer.Stop();
            RevertToDefaultColor();
        }

        private void RevertToDefaultColor()
        {
            BeginAnimation(ForegroundProperty, null);
            // Replaces the cloned local brush with a dynamic resource reference, so later theme
            // changes apply again.
            SetResourceReference(ForegroundProperty, "Brush.Text.GhostLabel");
        }

        /// <summary>
        /// Default null with coercion, so assigning null at first leaves the value unchanged and
        /// raises no change callback.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(GhostLabel), new PropertyMetadata(null, OnValueChanged, CoerceValueEquivalent));
    }
}
