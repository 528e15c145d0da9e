/*
 * Declares a control that draws a filled ellipse sized by its Width and Height and painted with
 * Fill, which is gray by default. State and Size are dependency properties with the defaults
 * Default and Small, and this code does not read them itself. The default style key lets a style
 * keyed to StateDot supply the rest of the look.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.WelleBex.Extended.Controls
{
    public class StateDot : Control
    {
        public enum DotState
        {
            Default,
            Master,
            Ready,
            Progress,
            Warning,
            Error
        }

        public enum DotSize
        {
            ExtraSmall,
            Small,
            Medium
        }

        public DotState State
        {
            get => (DotState)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        public DotSize Size
        {
            get => (DotSize)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(DotState), typeof(StateDot), new FrameworkPropertyMetadata(DotState.Default));

        /// <summary>
        /// AffectsRender makes each new Fill value trigger a fresh OnRender, so the dot is
        /// repainted.
        /// </summary>
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(StateDot), new FrameworkPropertyMetadata(Brushes.Gray, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty SizeProperty =
            DependencyProperty.Register("Size", typeof(DotSize), typeof(StateDot), new PropertyMetadata(DotSize.Small));

        static StateDot()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(StateDot), new FrameworkPropertyMetadata(typeof(StateDot)));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The centre and both radii are half of Width and Height, so for example 10 by 10
            // gives a circle of radius 5 at (5, 5), and unequal sides give an oval. The null pen
            // means no outline is drawn.
            drawingContext.DrawEllipse(Fill, null, new Point(Width / 2, Height / 2), Width / 2, Height / 2);
        }

    }
}
