using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities;
using Zenlelio.Micro.SuiteInstaller.Core.Utilities.Events;

namespace Zenlelio.Micro.SuiteInstaller.Core.Gui;

/// <summary>
/// Base of the view models: keeps property values by name, raises PropertyChanged when a value
/// changes, and hands out the events of the application's event bus.
/// </summary>
public abstract class PropertyChangedBase : INotifyPropertyChanged
{
    private readonly Dictionary<string, object?> propertyValues = new();

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Returns the stored value of the property named by the expression, or the type's default
    /// when it was never set.
    /// </summary>
    protected T GetProperty<T>(Expression<Func<T>> property)
    {
        string name = GetPropertyName(property);
        lock (propertyValues)
        {
            return propertyValues.TryGetValue(name, out object? value) ? (T)value! : default!;
        }
    }

    /// <summary>
    /// Stores the value and raises PropertyChanged; returns false, raising nothing, when the value
    /// equals the current one.
    /// </summary>
    protected bool SetProperty<T>(Expression<Func<T>> property, T value)
    {
        return SetProperty(property, value, null);
    }

    /// <summary>
    /// As SetProperty, and runs changedCallback after PropertyChanged when the value changed.
    /// </summary>
    protected bool SetProperty<T>(Expression<Func<T>> property, T value, System.Action? changedCallback)
    {
        string name = GetPropertyName(property);
        lock (propertyValues)
        {
            T current = propertyValues.TryGetValue(name, out object? stored) ? (T)stored! : default!;
            if (EqualityComparer<T>.Default.Equals(current, value))
            {
                return false;
            }

            propertyValues[name] = value;
        }

        OnPropertyChanged(name);
        changedCallback?.Invoke();
        return true;
    }

    protected virtual void OnPropertyChanged(string? propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected void RaisePropertyChanged(string propertyName)
    {
        OnPropertyChanged(propertyName);
    }

    /// <summary>
    /// Raises PropertyChanged for each name given; with no name, for all properties at once.
    /// </summary>
    protected void RaisePropertiesChanged(params string[] propertyNames)
    {
        if (propertyNames.Length == 0)
        {
            OnPropertyChanged(string.Empty);
            return;
        }

        foreach (string propertyName in propertyNames)
        {
            OnPropertyChanged(propertyName);
        }
    }

    protected TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
    {
        return ServiceLocator.GetInstance<IEventBus>().GetEvent<TEvent>();
    }

    private static string GetPropertyName<T>(Expression<Func<T>> property)
    {
        Expression body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
        return body is MemberExpression member
            ? member.Member.Name
            : throw new ArgumentException("The expression must name a property.", nameof(property));
    }
}
