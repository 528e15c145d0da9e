namespace Zenlelio.WelleBex.Extended.Controls;

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Zenlelio.WelleBex.Extended.Contracts;

/// <summary>
/// Provides a progress bar.
/// </summary>
public class ExtendedProgressBar : ProgressBar {
  /// <summary>
  /// Identifies the IsSubProgressEnabled dependency property.
  /// </summary>
  public static readonly DependencyProperty IsSubProgressEnabledProperty = DependencyProperty.Register(
    "IsSubProgressEnabled",
    typeof(bool),
    typeof(ExtendedProgressBar),
    new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender)
  );

  /// <summary>
  /// Identifies the SubProgressMinimum dependency property.
  /// </summary>
  public static readonly DependencyProperty SubProgressMinimumProperty = DependencyProperty.Register(
    "SubProgressMinimum",
    typeof(double),
    typeof(ExtendedProgressBar),
    new FrameworkPropertyMetadata(0.0, OnSubProgressMinimumChanged)
  );

  /// <summary>
  /// Identifies the SubProgressMaximum dependency property.
  /// </summary>
  public static readonly DependencyProperty SubProgressMaximumProperty = DependencyProperty.Register(
    "SubProgressMaximum",
    typeof(double),
    typeof(ExtendedProgressBar),
    new FrameworkPropertyMetadata(0.0, OnSubProgressMaximumChanged)
  );

  /// <summary>
  /// Identifies the SubProgressValue dependency property.
  /// </summary>
  public static readonly DependencyProperty SubProgressValueProperty = DependencyProperty.Register(
    "SubProgressValue",
    typeof(double),
    typeof(ExtendedProgressBar),
    new FrameworkPropertyMetadata(0.0, OnSubProgressValueChanged)
  );

  /// <summary>
  /// Identifies the IsVisibleLayer5 dependency property.
  /// </summary>
  public static readonly DependencyProperty IsVisibleLayer5Property = DependencyProperty.Register(
    "IsVisibleLayer5",
    typeof(bool),
    typeof(ExtendedProgressBar),
    new UIPropertyMetadata(false)
  );

  /// <summary>
  /// Identifies the ProgressText dependency property.
  /// </summary>
  public static readonly DependencyProperty ProgressTextProperty = DependencyProperty.Register(
    "ProgressText",
    typeof(string),
    typeof(ExtendedProgressBar),
    new UIPropertyMetadata(string.Empty)
  );

  /// <summary>
  /// Identifies the SubProgressText dependency property.
  /// </summary>
  public static readonly DependencyProperty SubProgressTextProperty = DependencyProperty.Register(
    "SubProgressText",
    typeof(string),
    typeof(ExtendedProgressBar),
    new UIPropertyMetadata(string.Empty)
  );

  /// <summary>
  /// Identifies the Subtext dependency property.
  /// </summary>
  public static readonly DependencyProperty SubtextProperty = DependencyProperty.Register(
    "Subtext",
    typeof(string),
    typeof(ExtendedProgressBar),
    new UIPropertyMetadata("Subprocess:", Text_Changed)
  );

  /// <summary>
  /// Identifies the Text dependency property.
  /// </summary>
  public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
    "Text",
    typeof(string),
    typeof(ExtendedProgressBar),
    new UIPropertyMetadata("Process:", Text_Changed)
  );

  /// <summary>
  /// Identifies the ProgressState dependency property.
  /// </summary>
  public static readonly DependencyProperty ProgressStateProperty = DependencyProperty.Register(
    "ProgressState",
    typeof(ProgressStatus),
    typeof(ExtendedProgressBar),
    new FrameworkPropertyMetadata(ProgressStatus.Idle, FrameworkPropertyMetadataOptions.AffectsRender, OnProgressStateChanged)
  );

  /// <summary>
  /// Identifies the IsTextVisible dependency property.
  /// </summary>
  public static readonly DependencyProperty IsTextVisibleProperty = DependencyProperty.Register(
    "IsTextVisible",
    typeof(bool),
    typeof(ExtendedProgressBar),
    new FrameworkPropertyMetadata(true, OnIsTextVisibleChanged)
  );

  /// <summary>
  /// Identifies the StateText dependency property.
  /// </summary>
  public static readonly DependencyProperty StateTextProperty = DependencyProperty.Register(
    "StateText",
    typeof(string),
    typeof(ExtendedProgressBar),
    new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender)
  );

  private readonly ProgressBar subProgressBar = new ProgressBar();

  private TranslateTransform? transformLayer5;

  private Rectangle? layer5Rect;

  private DoubleAnimation? processingAnimation;

  // Without it the default style would be ProgressBar's, whose template holds none of the parts
  // OnApplyTemplate looks up; this points it to the style in Themes/Generic.xaml.
  static ExtendedProgressBar() {
    DefaultStyleKeyProperty.OverrideMetadata(typeof(ExtendedProgressBar), new FrameworkPropertyMetadata(typeof(ExtendedProgressBar)));
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="ExtendedProgressBar"/> class.
  /// </summary>
  public ExtendedProgressBar() {
    // The template is looked up while the control has no parent yet, so only resources reachable
    // at construction time are found; if none is found the sub bar keeps its default template.
    if (TryFindResource("subProgressBarTemplate") is ControlTemplate subTemplate) {
      SubProgressBar.Template = subTemplate;
    }
    SubProgressBar.ValueChanged += SubProgressBar_ValueChanged;
  }

  /// <summary>
  /// Gets or sets a value indication whether the sub progress is visible.
  /// </summary>
  public bool IsSubProgressEnabled {
    get {
      return (bool)GetValue(IsSubProgressEnabledProperty);
    }

    set {
      SetValue(IsSubProgressEnabledProperty, value);
    }
  }

  /// <summary>
  /// Gets or sets a minimum value of the sub progress.
  /// </summary>
  public double SubProgressMinimum {
    get {
      return (double)GetValue(SubProgressMinimumProperty);
    }

    set {
      SetValue(SubProgressMinimumProperty, value);
    }
  }

  /// <summary>
  /// Gets or sets a maximum value of the sub progress.
  /// </summary>
  public double SubProgressMaximum {
    get {
      return (double)GetValue(SubProgressMaximumProperty);
    }

    set {
      SetValue(SubProgressMaximumProperty, value);
    }
  }

  /// <summary>
  /// Gets or sets a value of the sub progress.
  /// </summary>
  public double SubProgressValue {
    get {
      return (double)GetValue(SubProgressValueProperty);
    }

    set {
      SetValue(SubProgressValueProperty, value);
    }
  }

  /// <summary>
  /// Gets sub progress control.
  /// </summary>
  public ProgressBar SubProgressBar {
    get {
      return this.subProgressBar;
    }
  }

  /// <summary>
  /// Gets or sets a value indication whether the indication layer is visible.
  /// </summary>
  public bool IsVisibleLayer5 {
    get {
      return (bool)GetValue(IsVisibleLayer5Property);
    }

    set {
      SetValue(IsVisibleLayer5Property, value);
    }
  }

  /// <summary>
  /// Gets or sets the subtext of the control.
  /// </summary>
  public string Subtext {
    get {
      return (string)GetValue(SubtextProperty);
    }

    set {
      SetValue(SubtextProperty, value);
    }
  }

  /// <summary>
  /// Gets or sets the text of the control.
  /// </summary>
  public string Text {
    get {
      return (string)GetValue(TextProperty);
    }

    set {
      SetValue(TextProperty, value);
    }
  }

  /// <summary>
  /// Gets or sets the progress text.
  /// </summary>
  public string ProgressText {
    get {
      return (string)GetValue(ProgressTextProperty);
    }

    set {
      SetValue(ProgressTextProperty, value);
    }
  }

  /// <summary>
  /// Gets or sets the progress text.
  /// </summary>
  public string SubProgressText {
    get {
      return (string)GetValue(SubProgressTextProperty);
    }

    set {
      SetValue(SubProgressTextProperty, value);
    }
  }

  /// <summary>
  /// Gets or sets the progress state of the process.
  /// </summary>
  public ProgressStatus ProgressState {
    get {
      return (ProgressStatus)GetValue(ProgressStateProperty);
    }

    // Outside code cannot set the state directly. It follows value changes, and Pause is the only
    // public way to set Paused.
    protected set {
      SetValue(ProgressStateProperty, value);
    }
  }

  /// <summary>
  /// Gets or sets the state text as part of the progress text.
  /// </summary>
  public string StateText {
    get {
      return (string)GetValue(StateTextProperty);
    }

    set {
      SetValue(StateTextProperty, value);
    }
  }

  /// <summary>
  /// Gets or sets a value indicating whether the progress text is displayed.
  /// </summary>
  public bool IsTextVisible {
    get {
      return (bool)GetValue(IsTextVisibleProperty);
    }

    set {
      SetValue(IsTextVisibleProperty, value);
    }
  }

  /// <inheritdoc/>
  public override void OnApplyTemplate() {
    base.OnApplyTemplate();

    // Set sub progress
    if (GetTemplateChild("PART_SubProgressBar") is ContentControl contentControl) {
      // The same sub progress bar instance is placed into the template's content host each time a
      // template is applied.
      if (SubProgressBar.Parent is ContentControl oldHost && !ReferenceEquals(oldHost, contentControl)) {
        oldHost.Content = null;
      }

      contentControl.Content = SubProgressBar;
    }

    // If these named parts are absent the fields stay null, and the layer 5 animation methods then
    // return without doing anything.
    this.transformLayer5 = Template.FindName("layer5Transform", this) as TranslateTransform;
    this.layer5Rect = Template.FindName("layer5", this) as Rectangle;

    SetProgressText();
  }

  /// <summary>
  /// Pause the process.
  /// </summary>
  public void Pause() {
    // Pausing only changes the state. The indicator loops stop at their next completion, and the
    // next increasing value change sets Running again and restarts them.
    ProgressState = ProgressStatus.Paused;
  }

  internal void SetProgressText() {
    string? percentText = null;

    if (IsIndeterminate) {
      StartIndeterminateAnimation();
    } else {
      // Get process progress
      if (Value > 0d) {
        // The main percentage text is shown only for a positive value in determinate mode. The
        // "0." format rounds to a whole number, so 42.6 becomes " 43 %".
        percentText = " " + Value.ToString("0.", CultureInfo.CurrentCulture) + " %";
      }
    }

    // A null value leaves the text empty when the value is zero or the bar is indeterminate.
    SetValue(ProgressTextProperty, percentText);
    // Resetting here means the sub text below starts from null, and concatenating null yields just
    // " 43 %".
    percentText = null;

    // Sub progress
    if (!SubProgressBar.IsIndeterminate) {
      double subPercent;

      // Get sub process progress
      if (Math.Abs(SubProgressMaximum - SubProgressMinimum) > 0.1d) {
        // The sub value's offset from the minimum is scaled by the width of the range. With minimum
        // 0, maximum 200 and value 50 the text is 25 %. A range of 0.1 or less is treated as if the
        // value were already a percentage.
        subPercent = ((SubProgressBar.Value - SubProgressMinimum) / Math.Abs(SubProgressMaximum - SubProgressMinimum)) * 100.0d;
      } else {
        subPercent = SubProgressBar.Value;
      }

      percentText = percentText + " " + subPercent.ToString("0.", CultureInfo.CurrentCulture) + " %";
    }

    SetValue(SubProgressTextProperty, percentText);
  }

  /// <summary>
  /// Called when value of the progress bar has been changed.
  /// </summary>
  /// <param name="oldValue"> The old value. </param>
  /// <param name="newValue"> The new value. </param>
  protected override void OnValueChanged(double oldValue, double newValue) {
    base.OnValueChanged(oldValue, newValue);
    SetProgressText();

    if (IsIndeterminate) {
      return;
    }

    // This is checked before the idle test, so reaching or passing Maximum always ends as
    // Completed and leaves the indicators untouched.
    if (newValue >= Maximum) {
      ProgressState = ProgressStatus.Completed;
      return;
    }

    // A value within 0.01 of zero or of Minimum counts as idle. The sliding indicator is hidden
    // and its animation is cleared.
    if (Math.Abs(newValue) < 0.01 || Math.Abs(newValue - Minimum) < 0.01) {
      ProgressState = ProgressStatus.Idle;
      IsVisibleLayer5 = false;

      // Stop animation
      this.transformLayer5?.BeginAnimation(TranslateTransform.XProperty, null);
      return;
    }

    // The previous state is captured before it is overwritten with Running, so that resuming from
    // Paused can restart the animations below.
    var previousState = ProgressState;

    ProgressState = ProgressStatus.Running;

    // When the value falls, the indicator is restarted so its travel matches the shorter fill. It
    // stays visible only while the new value is still above a tenth of Maximum.
    if (newValue < oldValue) {
      if (oldValue > (Maximum / 10)) {
        IsVisibleLayer5 = false;
        this.transformLayer5?.BeginAnimation(TranslateTransform.XProperty, null);

        if (newValue > (Maximum / 10)) {
          IsVisibleLayer5 = true;
          StartLayer5Animation();
        }
      }

      return;
    }

    // The spinner starts when the value first leaves Minimum, or on any increase after a pause.
    if ((oldValue <= Minimum && newValue > Minimum) || previousState == ProgressStatus.Paused) {
      StartPolylineAnimation();
    }

    // The sliding indicator appears only past a tenth of Maximum; for example, with Maximum 100 it
    // appears above 10.
    if ((oldValue <= (Maximum / 10) && newValue > (Maximum / 10))
      || (previousState == ProgressStatus.Paused && newValue > (Maximum / 10))) {
      IsVisibleLayer5 = true;
      StartLayer5Animation();
    }
  }

  /// <summary>
  /// Called when a property of the control has been changed.
  /// </summary>
  /// <param name="e"> The arguments of the event. </param>
  protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
    base.OnPropertyChanged(e);

    // Only a change of IsIndeterminate refreshes the texts. Switching to indeterminate also starts
    // the looping animation.
    if (!string.Equals(e.Property.Name, "IsIndeterminate", StringComparison.OrdinalIgnoreCase)) {
      return;
    }

    SetProgressText();
  }

  /// <summary>
  /// Starts the indicator animation.
  /// </summary>
  protected void StartLayer5Animation() {
    if (Template == null) {
      return;
    }

    if (this.transformLayer5 == null) {
      return;
    }

    double rectWidth = 0;

    if (this.layer5Rect != null) {
      rectWidth = this.layer5Rect.Width;
    }

    // This guards the division by Maximum below. A rectangle without an explicit Width reports
    // NaN, and then no animation is started.
    if (double.IsNaN(rectWidth) || double.IsNaN(ActualWidth) || Math.Abs(Maximum) < 0.01) {
      return;
    }

    // With Value 50, Maximum 100, ActualWidth 400 and a rectangle 20 wide, the indicator slides to
    // x = 180 in 1.5 s. AutoReverse brings it back, so one round trip takes 3 s.
    var finalX = ((Value / Maximum) * ActualWidth) - rectWidth;
    var animationSeconds = (Value / Maximum) * 3.0d;

    this.processingAnimation = new DoubleAnimation(0.0, finalX, new Duration(TimeSpan.FromSeconds(animationSeconds)));
    this.processingAnimation.AutoReverse = true;
    // Each run re-arms itself through this handler, which gives a loop without RepeatBehavior so
    // the distance is recomputed from the current value.
    this.processingAnimation.Completed += ProcessingAnimationCompleted;
    this.transformLayer5.BeginAnimation(TranslateTransform.XProperty, this.processingAnimation);
  }

  /// <summary>
  /// Handles completed processing animation.
  /// </summary>
  /// <param name="sender"> The sender of the event. </param>
  /// <param name="e"> The arguments of the event. </param>
  protected void ProcessingAnimationCompleted(object? sender, EventArgs e) {
    // The loop continues only while running with a value strictly between zero and Maximum.
    // Otherwise the indicator is hidden, which is how Pause and completion end it.
    if (Math.Abs(Value) > 0.01 && Value < Maximum && ProgressState == ProgressStatus.Running) {
      StartLayer5Animation();
      return;
    }

    IsVisibleLayer5 = false;
  }

  /// <summary>
  /// Starts the window indicator polyline animation.
  /// </summary>
  protected void StartPolylineAnimation() {
    RotateTransform? layer8Transform = Template?.FindName("layer8Transform", this) as RotateTransform;

    if (layer8Transform == null) {
      return;
    }

    if (Template.FindName("layer8Polyline", this) is not Polyline layer8Polyline) {
      return;
    }

    var animationRotate = new DoubleAnimation(0.0, 360.0, new Duration(TimeSpan.FromSeconds(3.0)))
    {
      By = 60,
    };

    animationRotate.Completed += PolylineAnimationCompleted;
    // The rotation is centred on (6.5, 6.5) in the polyline's coordinates, so the glyph spins in
    // place.
    layer8Transform.CenterX = 6.5;
    layer8Transform.CenterY = 6.5;
    layer8Transform.BeginAnimation(RotateTransform.AngleProperty, animationRotate);
  }

  /// <summary>
  /// Handles completed polyline animation.
  /// </summary>
  /// <param name="sender"> The sender of the event. </param>
  /// <param name="e"> The arguments of the event. </param>
  protected void PolylineAnimationCompleted(object? sender, EventArgs e) {
    // The spinner restarts under the same conditions as the sliding indicator. Unlike that
    // indicator, it is not hidden when it stops.
    if (Math.Abs(Value) > 0.01 && Value < Maximum && ProgressState == ProgressStatus.Running) {
      StartPolylineAnimation();
    }
  }

  /// <summary>
  /// Starts the indeterminate animation where the edges of the filling shoot forth and move towards the right, e.g. like rocket flames or pulse waves.
  /// </summary>
  protected void StartIndeterminateAnimation() {
    if (Template == null) {
      return;
    }

    if (Template.FindName("indeterminateTransform", this) is not TranslateTransform translateTransform) {
      return;
    }

    if (Template.FindName("indeterminateRectangle", this) is not Rectangle rect) {
      return;
    }

    // The rectangle is pulled 16 units left and then slid 16 units right in 0.5 s. This repeats
    // through the completion handler while IsIndeterminate stays true.
    double margin = 16.0;
    rect.Margin = new Thickness(-margin, 0.0, 0.0, 0.0);
    double width = margin;

    DoubleAnimation animationX = new DoubleAnimation(0.0, width, new Duration(TimeSpan.FromSeconds(0.5)));
    animationX.Completed += IndeterminateAnimationCompleted;
    translateTransform.BeginAnimation(TranslateTransform.XProperty, animationX);
  }

  /// <summary>
  /// Handles the completion of the indeterminate animation.
  /// </summary>
  /// <param name="sender"> The sender of the event. </param>
  /// <param name="e"> The arguments of the event. </param>
  protected void IndeterminateAnimationCompleted(object? sender, EventArgs e) {
    // Clearing IsIndeterminate ends the loop after the current half-second pass.
    if (IsIndeterminate) {
      StartIndeterminateAnimation();
    }
  }

  private static void OnProgressStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
    if (d is ExtendedProgressBar progressBar) {
      var newState = (ProgressStatus)e.NewValue;
      // Only Paused produces a state note; every other state clears it.
      progressBar.StateText = newState == ProgressStatus.Paused ? " - Paused" : string.Empty;
    }
  }

  /// <summary>
  /// Changes to Text or Subtext recompute both percentage texts.
  /// </summary>
  private static void Text_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
    if (d is ExtendedProgressBar progressBar) {
      progressBar.SetProgressText();
    }
  }

  /// <summary>
  /// The sub progress properties are forwarded to the hosted sub bar, which stores the actual range
  /// and value.
  /// </summary>
  private static void OnSubProgressMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
    if (d is ExtendedProgressBar progressBar) {
      progressBar.SubProgressBar.Minimum = (double)e.NewValue;
    }
  }

  private static void OnSubProgressMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
    if (d is ExtendedProgressBar progressBar) {
      progressBar.SubProgressBar.Maximum = (double)e.NewValue;
    }
  }

  private static void OnSubProgressValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
    if (d is ExtendedProgressBar progressBar) {
      progressBar.SubProgressBar.Value = (double)e.NewValue;
    }
  }

  private static void OnIsTextVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
    if (d is ExtendedProgressBar progressBar) {
      progressBar.IsTextVisible = (bool)e.NewValue;
    }
  }

  /// <summary>
  /// Any change of the sub bar's value, including one made through SubProgressBar directly,
  /// refreshes the texts.
  /// </summary>
  private void SubProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
    SetProgressText();
  }
}
