/*
 * Declares a control that fills a rectangle from (0, 0) to its Width and Height with Fill, which
 * is gray by default. Because Fill is registered with AffectsRender, the control redraws when Fill
 * changes. State defaults to Default and is not read by this code. The default style key lets a
 * style keyed to StateIndicator apply.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.WelleBex.Extended.Controls
{
    public class StateIndicator : Control
    {
        public enum IndicatorState
        {
            Default,
            Ready,
            Progress,
            Warning,
            Error
        }

        public IndicatorState State
        {
            get => (IndicatorState)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(IndicatorState), typeof(StateIndicator), new FrameworkPropertyMetadata(IndicatorState.Default));

        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(StateIndicator), new FrameworkPropertyMetadata(Brushes.Gray, FrameworkPropertyMetadataOptions.AffectsRender));

        static StateIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(StateIndicator), new FrameworkPropertyMetadata(typeof(StateIndicator)));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The null pen means the rectangle is only filled and gets no border.
            drawingContext.DrawRectangle(Fill, null, new Rect(0, 0, Width, Height));
        }

    }
}
