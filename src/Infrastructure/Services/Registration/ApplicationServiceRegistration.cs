using DnsmasqWebUI.Infrastructure.Services.Logs;
using DnsmasqWebUI.Infrastructure.Services.Registration.Abstractions;

/// <summary>
/// Registers the app's classes by the marker interface each carries (see
/// Infrastructure/Services/Registration/Abstractions).
/// </summary>
public static class ApplicationServiceRegistration
{
    public static IServiceCollection AddApplicationServices(this IServiceCollection services)
    {
        var markers = new[] { typeof(IApplicationSingleton), typeof(IApplicationScopedService), typeof(IApplicationMultiSingleton) };
        foreach (var impl in typeof(Program).Assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false, IsGenericTypeDefinition: false }))
        {
            var interfaces = impl.GetInterfaces();
            ServiceLifetime? lifetime = interfaces.Contains(typeof(IApplicationScopedService)) ? ServiceLifetime.Scoped
                : interfaces.Contains(typeof(IApplicationSingleton)) || interfaces.Contains(typeof(IApplicationMultiSingleton)) ? ServiceLifetime.Singleton
                : null;
            if (lifetime is null)
                continue;
            // One instance of the class stands behind each of its application interfaces.
            services.Add(new ServiceDescriptor(impl, impl, lifetime.Value));
            foreach (var service in interfaces.Where(i => i.Namespace?.StartsWith("DnsmasqWebUI.") == true && !markers.Contains(i)))
                services.Add(new ServiceDescriptor(service, sp => sp.GetRequiredService(impl), lifetime.Value));
        }
        // The app logs section shows what the app logs.
        services.AddSingleton<ILoggerProvider, AppLogsLoggerProvider>();
        return services;
    }
}
