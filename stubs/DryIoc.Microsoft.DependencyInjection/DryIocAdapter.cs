// Stand-in for DryIoc and DryIoc.Microsoft.DependencyInjection (neither package is served here):
// the container takes the application's service registrations, and the service provider built from
// it is Microsoft.Extensions.DependencyInjection's.
using System;
using System.Collections.Generic;
using global::Microsoft.Extensions.DependencyInjection;

namespace DryIoc
{
    /// <summary>
    /// Holds the service registrations until the provider is built.
    /// </summary>
    public class Container
    {
        internal IServiceCollection Services { get; } = new ServiceCollection();
    }
}

namespace DryIoc.Microsoft.DependencyInjection
{
    public static class DryIocAdapter
    {
        /// <summary>
        /// Adds the registrations to the container; a descriptor for which
        /// <paramref name="registerDescriptor"/> returns true is taken as registered by that
        /// function and is not added.
        /// </summary>
        public static Container WithDependencyInjectionAdapter(this Container container, IEnumerable<ServiceDescriptor> descriptors = null, Func<Container, ServiceDescriptor, bool> registerDescriptor = null)
        {
            foreach (var descriptor in descriptors ?? Array.Empty<ServiceDescriptor>())
            {
                if (registerDescriptor?.Invoke(container, descriptor) != true)
                {
                    container.Services.Add(descriptor);
                }
            }

            return container;
        }

        public static IServiceProvider BuildServiceProvider(this Container container)
        {
            return container.Services.BuildServiceProvider();
        }
    }
}
