/*
 * Lays out the visible children in a single line along the primary axis picked by Orientation, or
 * in several wrapped lines, with Gap units of space between neighbours and between lines. Each
 * child's attached ElementLength sets its primary size: Auto uses the child's measured size, Pixel
 * a fixed length, and Star a share of the leftover space by ratio, never less than the child's
 * MinWidth or MinHeight. In wrapped mode, measuring builds wrappedLines and arranging reads them
 * back, so arrange relies on a measure pass made with wrapping on. Small helpers map primary and
 * secondary values onto width and height so the layout code works for either orientation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WelleBex.Extended.Controls
{
    public class GapPanel : Panel
    {
        /// <summary>
        /// Shares StackPanel's Orientation property, and its default, so the panel uses the same
        /// property identifier.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = StackPanel.OrientationProperty.AddOwner(typeof(GapPanel));

        /// <summary>
        /// Negative values fail ValidateGap. A change triggers a new measure and arrange.
        /// </summary>
        public static readonly DependencyProperty GapProperty = DependencyProperty.Register(nameof(Gap), typeof(double), typeof(GapPanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange), ValidateGap);

        public static readonly DependencyProperty IsWrappingEnabledProperty = DependencyProperty.Register(nameof(IsWrappingEnabled), typeof(bool), typeof(GapPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Attached to each child and read by the panel. The AffectsParent flags make a change on a
        /// child lay out this panel again.
        /// </summary>
        public static readonly DependencyProperty ElementLengthProperty = DependencyProperty.RegisterAttached("ElementLength", typeof(GridLength), typeof(GapPanel), new FrameworkPropertyMetadata(GridLength.Auto, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsParentMeasure | FrameworkPropertyMetadataOptions.AffectsParentArrange), ValidateElementLength);

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        /// <summary>
        /// NaN fails because NaN &gt;= 0 is false, while PositiveInfinity passes.
        /// </summary>
        static private bool ValidateGap(object value)
        {
            if (value is double valueAsDouble)
            {
                return valueAsDouble >= 0.0;
            }
            return false;
        }

        public double Gap
        {
            get => (double)GetValue(GapProperty);
            set => SetValue(GapProperty, value);
        }

        public bool IsWrappingEnabled
        {
            get => (bool)GetValue(IsWrappingEnabledProperty);
            set => SetValue(IsWrappingEnabledProperty, value);
        }

        private static bool ValidateElementLength(object value)
        {
            if (value is GridLength valueAsGridLength)
            {
                // Accepts Auto, Pixel of zero or more, and Star strictly above zero. Zero stars
                // are rejected, so a non-empty set of star children always has a positive ratio
                // sum to divide by.
                return valueAsGridLength.IsAuto || (valueAsGridLength.IsAbsolute && valueAsGridLength.Value >= 0.0) || (valueAsGridLength.IsStar && valueAsGridLength.Value > 0.0);
            }
            return false;
        }

        public static GridLength GetElementLength(UIElement element)
        {
            return (GridLength)element.GetValue(ElementLengthProperty);
        }

        public static void SetElementLength(UIElement element, GridLength value)
        {
            element.SetValue(ElementLengthProperty, value);
        }

        /// <summary>
        /// With no visible children this returns 0x0 and leaves wrappedLines untouched;
        /// ArrangeOverride returns early in the same case.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var visibleElements = GetVisibleElements();

            if (visibleElements.Count == 0)
            {
                return new Size(0.0, 0.0);
            }

            if (!IsWrappingEnabled)
            {
                return MeasureOverrideNonWrapped(availableSize, visibleElements);
            }

            return MeasureOverrideWrapped(availableSize, visibleElements);
        }

        /// <summary>
        /// Wraps children into lines, measures each line, and reports the longest line as the
        /// primary size and the summed line heights plus gaps as the secondary size.
        /// </summary>
        private Size MeasureOverrideWrapped(Size availableSize, List<UIElement> visibleElements)
        {
            // Measures Auto and Pixel children here so their DesiredSize is ready for the fit
            // checks below. Star children are not measured at this step and report their minimum
            // instead.
            var maxMinPrimaryDimension = visibleElements.Max(e => MeasureAndGetPrimaryDimension(e, double.PositiveInfinity));
            // Raising the width to the largest child minimum lets even the widest child be
            // measured at its minimum within a line.
            var availablePrimaryDimension = Math.Max(GetPrimaryDimension(availableSize), maxMinPrimaryDimension);

            wrappedLines = new List<List<UIElement>>() { new List<UIElement>() };

            foreach (var element in visibleElements)
            {
                var elementMinPrimaryDimension = GetMinPrimaryDimension(element);

                // Only the very first element skips the fit check. Every later element that does
                // not fit opens a new line, so no line is ever empty.
                if (wrappedLines[0].Count > 0 && !ElementFitsInCurrentLine(availablePrimaryDimension, wrappedLines[wrappedLines.Count - 1], elementMinPrimaryDimension))
                {
                    wrappedLines.Add(new List<UIElement>());
                }

                wrappedLines[wrappedLines.Count - 1].Add(element);
            }

            var maxPrimaryDimension = 0.0;

            foreach (var line in wrappedLines)
            {
                // Star children in this line split the full line length; with an infinite
                // available length their share also becomes infinite.
                MeasureStarElements(line, CreateSize(availablePrimaryDimension, double.PositiveInfinity));
                // Line length is the sum of layout sizes plus one gap between each pair of
                // neighbours.
                var linePrimaryDimension = line.Sum(GetDesiredPrimaryDimensionForLayout) + (line.Count - 1) * Gap;
                maxPrimaryDimension = Math.Max(maxPrimaryDimension, linePrimaryDimension);
            }

            // Example: lines whose tallest children are 20 and 30 with Gap 5 give 20 + 30 + 5 =
            // 55.
            var totalSecondaryDimension = wrappedLines.Sum(line => line.Max(GetDesiredSecondaryDimension)) + (wrappedLines.Count - 1) * Gap;

            return CreateSize(maxPrimaryDimension, totalSecondaryDimension);
        }

        /// <summary>
        /// Measures every child against the full available size and sums primary sizes along the
        /// single line.
        /// </summary>
        private Size MeasureOverrideNonWrapped(Size availableSize, List<UIElement> visibleElements)
        {
            var availablePrimaryDimension = GetPrimaryDimension(availableSize);
            var availableSecondaryDimension = GetSecondaryDimension(availableSize);

            foreach (var element in visibleElements)
            {
                MeasureAndGetPrimaryDimension(element, availableSecondaryDimension);
            }

            MeasureStarElements(visibleElements, CreateSize(availablePrimaryDimension, availableSecondaryDimension));

            // Example: children of 40 and 60 plus a 30-pixel child with Gap 10 give 40 + 60 + 30 +
            // 2 * 10 = 150.
            var totalPrimaryDimension = visibleElements.Sum(GetDesiredPrimaryDimensionForLayout) + (visibleElements.Count - 1) * Gap;
            var maxSecondaryDimension = visibleElements.Max(GetDesiredSecondaryDimension);

            return CreateSize(totalPrimaryDimension, maxSecondaryDimension);
        }

        /// <summary>
        /// Measures the child when its length is Auto or Pixel and returns the primary length it
        /// will need.
        /// </summary>
        private double MeasureAndGetPrimaryDimension(UIElement element, double availableSecondaryDimension)
        {
            var elementLength = GetElementLength(element);

            switch (elementLength.GridUnitType)
            {
                case GridUnitType.Auto:
                    // Auto children get unlimited primary space so DesiredSize reports their
                    // natural length.
                    element.Measure(CreateSize(double.PositiveInfinity, availableSecondaryDimension));
                    return GetDesiredPrimaryDimension(element);

                case GridUnitType.Pixel:
                    // Pixel children are measured at exactly their fixed length, and that length
                    // is returned whatever size the child asks for.
                    element.Measure(CreateSize(elementLength.Value, availableSecondaryDimension));
                    return elementLength.Value;

                // Star children are measured later by MeasureStarElements; for now only their
                // minimum counts.
                case GridUnitType.Star:
                default:
                    return GetPrimaryMinDimension(element);
            }
        }

        /// <summary>
        /// Same mapping as MeasureAndGetPrimaryDimension but without measuring, so an Auto child
        /// must already have been measured.
        /// </summary>
        private double GetMinPrimaryDimension(UIElement element)
        {
            var elementLength = GetElementLength(element);

            switch (elementLength.GridUnitType)
            {
                case GridUnitType.Auto:
                    return GetDesiredPrimaryDimension(element);

                case GridUnitType.Pixel:
                    return elementLength.Value;

                case GridUnitType.Star:
                default:
                    return GetPrimaryMinDimension(element);
            }
        }

        /// <summary>
        /// Fit test for wrapping. Each existing element adds one gap, which covers the gap before
        /// the new element.
        /// </summary>
        private bool ElementFitsInCurrentLine(double availablePrimaryDimension, List<UIElement> elements, double newElementPrimaryDimension)
        {
            var usedPrimaryDimension = GetAutoElements(elements).Sum(GetDesiredPrimaryDimension) +
                GetAbsoluteElements(elements).Sum(c => GetElementLength(c).Value) +
                GetStarElements(elements).Sum(GetPrimaryMinDimension) +
                newElementPrimaryDimension + elements.Count * Gap;

            // The strict comparison means an exact fit wraps. Example: available 100, an Auto
            // child of 40, a 30-pixel child and Gap 10 with a new element of 10 give 40 + 30 + 10
            // + 20 = 100, so the element starts a new line.
            return availablePrimaryDimension > usedPrimaryDimension;
        }

        /// <summary>
        /// Pixel children count their fixed length even if their DesiredSize differs; all others
        /// use DesiredSize.
        /// </summary>
        private double GetDesiredPrimaryDimensionForLayout(UIElement element)
        {
            var elementLength = GetElementLength(element);

            return elementLength.GridUnitType switch
            {
                GridUnitType.Pixel => elementLength.Value,
                _ => GetDesiredPrimaryDimension(element),
            };
        }

        /// <summary>
        /// Measures each star child at its share of the space left by the other children in
        /// visibleElements.
        /// </summary>
        private void MeasureStarElements(List<UIElement> visibleElements, Size availableSize)
        {
            var availablePrimaryDimension = GetPrimaryDimension(availableSize);
            var availableSecondaryDimension = GetSecondaryDimension(availableSize);
            var starElements = GetStarElements(visibleElements);
            if (starElements.Count == 0)
            {
                return;
            }

            // Example: available 200, an Auto child of 50, stars of 1* and 3*, Gap 10: the
            // remainder is 200 - 50 - 20 = 130 and one star unit is 32.5. If the 1* child has
            // MinWidth 40, it is fixed at 40, leaving 90 for 3*, so the unit becomes 30.
            var totalStarsPrimaryRatioDimension = GetGrowableStarElementsPrimaryRatioDimension(availablePrimaryDimension, visibleElements, starElements);

            foreach (var starElement in starElements)
            {
                var starElementRatio = GetElementLength(starElement).Value;
                // Continuing the example, the 1* child is measured at max(40, 30) = 40 and the 3*
                // child at 90, which fills 200 exactly.
                var primaryDimension = Math.Max(GetPrimaryMinDimension(starElement), starElementRatio * totalStarsPrimaryRatioDimension);
                starElement.Measure(CreateSize(primaryDimension, availableSecondaryDimension));
            }
        }

        /// <summary>
        /// Always reports finalSize as the size used, whatever the children took.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var visibleElements = GetVisibleElements();

            if (visibleElements.Count == 0)
            {
                return finalSize;
            }

            if (!IsWrappingEnabled)
            {
                return ArrangeOverrideNonWrapped(finalSize, visibleElements);
            }

            return ArrangeOverrideWrapped(finalSize);
        }

        /// <summary>
        /// Uses the lines built by the last wrapped measure. Each line gets the full panel length
        /// and the height of its tallest child, and lines are stacked with Gap between them.
        /// </summary>
        private Size ArrangeOverrideWrapped(Size finalSize)
        {
            var primaryDimension = GetPrimaryDimension(finalSize);
            var secondaryPosition = 0.0;

            foreach (var currentLine in wrappedLines)
            {
                var lineSecondaryDimension = currentLine.Max(GetDesiredSecondaryDimension);

                ArrangeElements(currentLine, secondaryPosition, CreateSize(primaryDimension, lineSecondaryDimension));
                secondaryPosition += lineSecondaryDimension + Gap;
            }

            return finalSize;
        }

        private Size ArrangeOverrideNonWrapped(Size finalSize, List<UIElement> visibleElements)
        {
            ArrangeElements(visibleElements, 0.0d, finalSize);

            return finalSize;
        }

        /// <summary>
        /// Places the elements of one line from primary position 0, each child taking the full
        /// secondary size passed in.
        /// </summary>
        private void ArrangeElements(List<UIElement> elements, double secondaryPosition, Size finalSize)
        {
            var availablePrimaryDimension = GetPrimaryDimension(finalSize);
            var secondaryDimension = GetSecondaryDimension(finalSize);
            // The line length the children ask for, with the same sum used in measuring.
            var desiredPrimaryDimension = elements.Sum(GetDesiredPrimaryDimensionForLayout) + (elements.Count - 1) * Gap;
            // True when space is short or exactly enough.
            var lacksSparePrimaryDimension = availablePrimaryDimension <= desiredPrimaryDimension;
            var totalStarsPrimaryRatio = 0.0;
            // Star shares are computed only when there is spare length; otherwise stars keep the
            // size they measured to and the line may run past the panel.
            if (!lacksSparePrimaryDimension)
            {
                var starElements = GetStarElements(elements);
                totalStarsPrimaryRatio = GetGrowableStarElementsPrimaryRatioDimension(availablePrimaryDimension, elements, starElements);
            }

            var primaryPosition = 0.0;

            foreach (var element in elements)
            {
                var primaryDimension = 0.0;
                var elementLength = GetElementLength(element);
                switch (elementLength.GridUnitType)
                {
                    case GridUnitType.Auto:
                        primaryDimension = GetDesiredPrimaryDimension(element);
                        break;

                    case GridUnitType.Pixel:
                        primaryDimension = elementLength.Value;
                        break;

                    // With spare length each star gets its ratio share of the unit, but at least
                    // its minimum.
                    case GridUnitType.Star:
                        if (lacksSparePrimaryDimension)
                            primaryDimension = GetDesiredPrimaryDimension(element);
                        else
                            primaryDimension = Math.Max(GetPrimaryMinDimension(element), GetElementLength(element).Value * totalStarsPrimaryRatio);
                        break;
                }
                element.Arrange(CreateRect(primaryPosition, secondaryPosition, primaryDimension, secondaryDimension));
                // Each element is followed by one gap, so the next element starts after it.
                primaryPosition += primaryDimension + Gap;
            }
        }

        /// <summary>
        /// Collapsed children are left out of measuring, arranging and gap counting; Hidden
        /// children still take space.
        /// </summary>
        private List<UIElement> GetVisibleElements() =>
            InternalChildren.Cast<UIElement>().Where(c => c.Visibility != Visibility.Collapsed).ToList();

        private static List<UIElement> GetAbsoluteElements(List<UIElement> visibleElements) =>
            visibleElements.Where(c => GetElementLength(c).IsAbsolute).ToList();

        private static List<UIElement> GetAutoElements(List<UIElement> visibleElements) =>
            visibleElements.Where(c => GetElementLength(c).IsAuto).ToList();

        private static List<UIElement> GetStarElements(List<UIElement> visibleElements) =>
            visibleElements.Where(c => GetElementLength(c).IsStar).ToList();

        /// <summary>
        /// For Vertical, the primary value becomes the height and the secondary value the width.
        /// </summary>
        private Size CreateSize(double primaryDimension, double secondaryDimension) =>
            Orientation == Orientation.Horizontal
                ? new Size(primaryDimension, secondaryDimension)
                : new Size(secondaryDimension, primaryDimension);

        private Rect CreateRect(double primaryStartPosition, double secondaryStartPosition, double primaryDimension, double secondaryDimension) =>
            Orientation == Orientation.Horizontal
                ? new Rect(primaryStartPosition, secondaryStartPosition, primaryDimension, secondaryDimension)
                : new Rect(secondaryStartPosition, primaryStartPosition, secondaryDimension, primaryDimension);

        public double GetPrimaryDimension(Size size) =>
            Orientation == Orientation.Horizontal ? size.Width : size.Height;

        private double GetSecondaryDimension(Size size) =>
            Orientation == Orientation.Horizontal ? size.Height : size.Width;

        public double GetPrimaryPositionValue(Point point) =>
            Orientation == Orientation.Horizontal ? point.X : point.Y;

        /// <summary>
        /// Checks Vertical instead of Horizontal, which gives the opposite of
        /// GetPrimaryPositionValue because Orientation has only two values.
        /// </summary>
        public double GetSecondaryPositionValue(Point point) =>
            Orientation == Orientation.Vertical ? point.X : point.Y;

        /// <summary>
        /// Reads DesiredSize, so this reflects the child's most recent Measure call.
        /// </summary>
        public double GetDesiredPrimaryDimension(UIElement element) =>
            Orientation == Orientation.Horizontal ? element.DesiredSize.Width : element.DesiredSize.Height;

        private double GetDesiredSecondaryDimension(UIElement element) =>
            Orientation == Orientation.Horizontal ? element.DesiredSize.Height : element.DesiredSize.Width;

        public double GetActualPrimaryDimension() =>
            Orientation == Orientation.Horizontal ? ActualWidth : ActualHeight;

        public double GetActualPrimaryDimension(FrameworkElement frameworkElement) =>
            Orientation == Orientation.Horizontal ? frameworkElement.ActualWidth : frameworkElement.ActualHeight;

        public double GetActualSecondaryDimension(FrameworkElement frameworkElement) =>
            Orientation == Orientation.Horizontal ? frameworkElement.ActualHeight : frameworkElement.ActualWidth;

        /// <summary>
        /// Children that are not FrameworkElement have no minimum and count as 0.
        /// </summary>
        private double GetPrimaryMinDimension(UIElement element)
        {
            var frameworkElement = element as FrameworkElement;
            if (frameworkElement == null)
            {
                return 0.0;
            }

            return Orientation == Orientation.Horizontal ? frameworkElement.MinWidth : frameworkElement.MinHeight;
        }

        /// <summary>
        /// Returns the primary length of one star unit. Stars whose minimum exceeds their share are
        /// moved among the fixed children at their minimum, and the unit is computed again until no
        /// more stars drop out.
        /// </summary>
        private double GetGrowableStarElementsPrimaryRatioDimension(double availablePrimaryDimension, List<UIElement> elements, List<UIElement> starElements)
        {
            var growableStarElements = new List<UIElement>(starElements);
            var nonStarElements = elements.Except(growableStarElements).ToList();
            double remainingPrimaryDimension, remainingPrimaryRatioSum;
            List<UIElement> elementsToBeExcluded;
            // Each pass can only shrink the set of growable stars, so the loop ends after at most
            // one pass per star.
            do
            {
                remainingPrimaryDimension = GetRemainingPrimaryDimensionForStarElements(availablePrimaryDimension, nonStarElements, elements.Count);
                remainingPrimaryRatioSum = growableStarElements.Sum(e => GetElementLength(e).Value);
                // With no star elements this divides by zero, giving infinity or NaN, but the
                // filter then runs over an empty list and the method returns 0.
                var remainingPrimaryRatioDimension = remainingPrimaryDimension / remainingPrimaryRatioSum;
                elementsToBeExcluded = growableStarElements.Where(e => GetPrimaryMinDimension(e) > GetElementLength(e).Value * remainingPrimaryRatioDimension).ToList();
                nonStarElements.AddRange(elementsToBeExcluded);
                foreach (var element in elementsToBeExcluded)
                {
                    growableStarElements.Remove(element);
                }
                // Once every star is held at its minimum, 0 is returned, and the callers' Math.Max
                // gives each star its minimum.
                if (growableStarElements.Count == 0)
                {
                    return 0.0;
                }
            }
            while (elementsToBeExcluded.Count != 0);

            return GetRemainingPrimaryDimensionForStarElements(availablePrimaryDimension, nonStarElements, elements.Count) / growableStarElements.Sum(e => GetElementLength(e).Value);
        }

        /// <summary>
        /// Subtracts the fixed sizes of the given elements, with stars counted at their minimum,
        /// and one gap between each pair of all totalElementsCount elements.
        /// </summary>
        private double GetRemainingPrimaryDimensionForStarElements(double availablePrimaryDimension, List<UIElement> elements, int totalElementsCount)
        {
            var totalElementsPrimaryDimension =
                GetAutoElements(elements).Sum(GetDesiredPrimaryDimension) +
                GetAbsoluteElements(elements).Sum(c => GetElementLength(c).Value) +
                GetStarElements(elements).Sum(GetPrimaryMinDimension) +
                (totalElementsCount - 1) * Gap;

            // Clamped so a crowded line yields 0 rather than a negative share.
            return Math.Max(0.0, (availablePrimaryDimension - totalElementsPrimaryDimension));
        }

        /// <summary>
        /// Written by MeasureOverrideWrapped and read by ArrangeOverrideWrapped; null until the
        /// first wrapped measure.
        /// </summary>
        private List<List<UIElement>> wrappedLines;
    }
}
