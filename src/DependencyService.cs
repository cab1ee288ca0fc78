/*
 * A static holder for a service provider; Get returns default until ServiceProvider is assigned.
 */
using Microsoft.Extensions.DependencyInjection;

namespace fenrator
{
    public static class DependencyService
    {
        public static IServiceProvider? ServiceProvider { get; set; }
        public static T? Get<T>() => ServiceProvider is null ? default : ServiceProvider.GetService<T>();
    }
}
