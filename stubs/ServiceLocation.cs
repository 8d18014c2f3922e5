/*
 * Stand-in for the commerce host's service location (EPiServer.ServiceLocation): the host sets
 * the service provider once at start, and Injected<T> resolves its service from it on each read.
 */
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.ServiceLocation
{
    public static class ServiceLocator
    {
        public static IServiceProvider Current { get; set; } = default!;
    }

    public struct Injected<T> where T : notnull
    {
        public T Service => ServiceLocator.Current.GetRequiredService<T>();
    }
}
