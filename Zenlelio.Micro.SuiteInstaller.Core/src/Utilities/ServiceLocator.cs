using Autofac;

namespace Zenlelio.Micro.SuiteInstaller.Core.Utilities;

/// <summary>
///   Fills in container.
/// </summary>
public static class ServiceLocator
{
    #region Static methods

    /// <summary>
    /// Must be set with SetContainer before GetInstance is used; otherwise GetInstance throws a
    /// null reference.
    /// </summary>
    private static IComponentContext? container;

    /// <summary>
    ///   Gets a value indicating whether it has been set.
    /// </summary>
    public static bool IsContainerSet => container != null;

    /// <summary>
    ///   Sets the context.
    /// </summary>
    /// <param name = "context">Context to set</param>
    public static void SetContainer(IComponentContext context)
    {
        container = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    ///   Gets an instance for the type specified.
    /// </summary>
    /// <typeparam name = "T">Type of requested object</typeparam>
    /// <returns>The resolved object or null if none found</returns>
    public static T GetInstance<T>()
    {
        // Throws when T is not registered, despite the doc comment; use TryGetInstance to get null
        // instead.
        return container!.Resolve<T>();
    }

    /// <summary>
    ///   Returns a registered instance of the supplied type T or null if no instance could be resolved.
    /// </summary>
    /// <typeparam name = "T">Type of requested object</typeparam>
    /// <returns>The resolved object or null if none found</returns>
    public static T? TryGetInstance<T>() where T : class
    {
        // Returns null both when no container is set and when T is not registered.
        return container?.TryResolve<T>(out var instance) == true ? instance : null;
    }

    #endregion
}
