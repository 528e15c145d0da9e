/*
 * Draws an icon taken from a shared pool as a brush filling the control, fetching the pool item
 * again whenever Icon or IconSize changes. The control sizes itself from IconSize or, at 1.1 or
 * less, from the item's viewbox. A set IconBrush becomes the Foreground and turns off
 * UseIconColor, and rendering recolors non-visual brushes with that foreground. Static counters
 * sum render count and time over all instances.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Zenlelio.WelleBex.Extended.IconManagement;

namespace Zenlelio.WelleBex.Extended.Controls
{
    public class IconHost : ContentControl
    {
        public static readonly DependencyProperty IconBrushProperty;
        public static readonly DependencyProperty IconProperty;
        public static readonly DependencyProperty IconSizeProperty;
        public static readonly DependencyProperty UseAsMaskProperty;
        public static readonly DependencyProperty UseIconColorProperty;
        private static readonly SolidColorBrush defaultUnusedBrush;
        /// <summary>
        /// Current pool entry; null until a lookup succeeds, and set back to null when a lookup
        /// returns nothing, which makes OnRender draw nothing.
        /// </summary>
        private IconPoolItem poolItem;

        /// <summary>
        /// Runs once before the first instance or static member is used, so the pool's
        /// initialization comes before any lookup.
        /// </summary>
        static IconHost()
        {
            IconBrushProperty = DependencyProperty.Register("IconBrush", typeof(Brush), typeof(IconHost),
                new FrameworkPropertyMetadata(defaultUnusedBrush, FrameworkPropertyMetadataOptions.AffectsRender));
            // Icon and IconSize are attached properties, so the static Set and Get helpers can
            // place them on any UIElement.
            IconProperty = DependencyProperty.RegisterAttached("Icon", typeof(object), typeof(IconHost),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
            IconSizeProperty = DependencyProperty.RegisterAttached("IconSize", typeof(double), typeof(IconHost),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
            UseAsMaskProperty = DependencyProperty.Register("UseAsMask", typeof(bool), typeof(IconHost),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
            UseIconColorProperty = DependencyProperty.Register("UseIconColor", typeof(bool), typeof(IconHost),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
            defaultUnusedBrush = new SolidColorBrush(Color.FromRgb(1, 1, 1));
            RenderTimer = new Stopwatch();

            ApplicationIconPool.EnsureInitialization();
        }

        public IconHost()
        {
        }

        /// <summary>
        /// Both are shared by every IconHost; the stopwatch is started and stopped around each
        /// OnRender, so its elapsed time sums all renders.
        /// </summary>
        public static long RenderCount { get; private set; }

        public static Stopwatch RenderTimer { get; }

        public object? Icon
        {
            get => GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public Brush? IconBrush
        {
            get => (Brush?)GetValue(IconBrushProperty);
            set => SetValue(IconBrushProperty, value);
        }

        public double IconSize
        {
            get => (double)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }

        public bool UseAsMask
        {
            get => (bool)GetValue(UseAsMaskProperty);
            set => SetValue(UseAsMaskProperty, value);
        }

        public bool UseIconColor
        {
            get => (bool)GetValue(UseIconColorProperty);
            set => SetValue(UseIconColorProperty, value);
        }

        public static void SetIcon(UIElement element, object? value)
        {
            element.SetValue(IconProperty, value);
        }

        public static object? GetIcon(UIElement element)
        {
            return element.GetValue(IconProperty);
        }

        public static void SetIconSize(UIElement element, double value)
        {
            element.SetValue(IconSizeProperty, value);
        }

        public static double GetIconSize(UIElement element)
        {
            return (double)element.GetValue(IconSizeProperty);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            switch (e.Property.Name!)
            {
                case nameof(IconBrush):
                    // An explicit brush disables the icon's own colors and becomes Foreground;
                    // clearing it to null turns UseIconColor back on.
                    this.UseIconColor = this.IconBrush == null;
                    this.Foreground = this.IconBrush;
                    break;
                case nameof(IconSize):
                    this.TryGetBestMatchingIconAndAdjustWidthAndHeight();
                    break;
                case nameof(Icon):
                    this.TryGetBestMatchingIconAndAdjustWidthAndHeight();
                    break;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            RenderTimer.Start();
            RenderCount++;

            base.OnRender(drawingContext);
            Brush? brush = poolItem?.Brush;
            if (brush == null)
            {
                RenderTimer.Stop();
                return;
            }

            Brush? foregroundBrush = Foreground;
            // Recoloring is skipped for VisualBrush items, when Foreground is null, or when
            // UseIconColor is set.
            if (foregroundBrush != null && brush is not VisualBrush && !UseIconColor)
            {
                // Either the item's own mask flag or UseAsMask makes the helper treat the icon as
                // a mask.
                bool isMask = this.poolItem!.IsMask || this.UseAsMask;
                brush = FigmaIconHelper.ReplaceFigmaForegroundBrush(brush, foregroundBrush, isMask);
            }
            // Fills the Width by Height area from the origin, which the lookup sets from IconSize
            // or the viewbox.
            var rect = new Rect(0.0, 0.0, Width, Height);
            drawingContext.DrawRectangle(brush, null, rect);
            RenderTimer.Stop();
        }

        private void TryGetBestMatchingIconAndAdjustWidthAndHeight()
        {
            // Skips the lookup when the current item has a brush, its viewbox height equals
            // IconSize and its name equals Icon's string form.
            if (this.poolItem != null && this.poolItem.Brush != null)
            {
                if (this.poolItem.Viewbox.Height == this.IconSize)
                {
                    if (poolItem.Name == this.Icon?.ToString())
                    {
                        return;
                    }
                }
            }
            // IconSize is truncated to int, so 23.7 asks the pool for size 23; Icon is passed both
            // as key and as the third argument.
            this.poolItem = ApplicationIconPool.DefaultPool.AddOrGet(this.Icon, (int)this.IconSize, this.Icon);

            // On a failed lookup Width and Height keep their previous values.
            if (this.poolItem == null)
            {
                return;
            }

            // Sizes at or below 1.1, including the default 0, take Width and Height from the
            // item's viewbox; otherwise IconSize 24 gives a 24 by 24 control.
            if (this.IconSize <= 1.1)
            {
                this.Width = this.poolItem.Viewbox.Width;
                this.Height = this.poolItem.Viewbox.Height;
            }
            else
            {
                this.Width = this.Height = this.IconSize;
            }
        }
    }
}
