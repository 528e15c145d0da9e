/*
 * Plain record of a window's position, size and state that converts to and from a WPF Rect. The
 * parameterless constructor leaves all four numbers at 0 with Normal state, which is exactly the
 * case IsPositionZero reports; the DefaultWidth and DefaultHeight constants are not applied by any
 * constructor here.
 */
using System.Windows;

namespace Zenlelio.Micro.SuiteInstaller.Base.Settings;

/// <summary>
/// A POCO class for window settings persistence
/// </summary>
public class WindowSettings
{
    public const int DefaultWidth = 1024;
    public const int DefaultHeight = 768;

    public WindowSettings() : this(0, 0, 0, 0)
    {
        State = WindowState.Normal;
    }

    public WindowSettings(Rect rect) : this(rect.X, rect.Y, rect.Width, rect.Height)
    {
        State = WindowState.Normal;
    }

    public WindowSettings(double x, double y, double width, double height)
    {
        X = x;
        Y = y;
        Width = width;
        Height = height;
        State = WindowState.Normal;
    }

    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
    public WindowState State { get; set; }

    public bool IsPositionZero()
    {
        return X == 0 && Y == 0 && Width == 0 && Height == 0 && State == WindowState.Normal;
    }

    public Rect ToRect()
    {
        return new Rect(this.X, this.Y, this.Width, this.Height);
    }

    /// <summary>
    /// Gives the four numbers comma-separated, e.g. 10,20,1024,768; State is left out.
    /// </summary>
    public override string ToString()
    {
        return $"{this.X},{this.Y},{this.Width},{this.Height}";
    }
}
