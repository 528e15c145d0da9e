/*
 * Extends Label with a State dependency property whose default is Default. It overrides the
 * default style key, so a style keyed to StateLabel applies instead of the Label style. This code
 * itself does not act on State.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WelleBex.Extended.Controls
{
    public class StateLabel : Label
    {
        public enum LabelState
        {
            Default,
            Ready,
            Progress,
            Warning,
            Error
        }

        public LabelState State
        {
            get => (LabelState)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(LabelState), typeof(StateLabel), new FrameworkPropertyMetadata(LabelState.Default));

        static StateLabel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(StateLabel), new FrameworkPropertyMetadata(typeof(StateLabel)));
        }

    }
}
