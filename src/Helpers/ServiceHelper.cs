using Microsoft.Extensions.DependencyInjection;

namespace CarRental.Helpers;

/// <summary>
/// Provides access to the app's DI container from non-DI classes
/// like AppShell and page constructors that can't use constructor injection.
/// </summary>
public static class ServiceHelper
{
    private static IServiceProvider? _services;

    public static void Initialize(IServiceProvider services)
        => _services = services;

    /// <summary>
    /// Initialize must run first. Before that, _services is null and this throws.
    /// </summary>
    public static T Get<T>() where T : notnull
        => _services!.GetRequiredService<T>();
}
