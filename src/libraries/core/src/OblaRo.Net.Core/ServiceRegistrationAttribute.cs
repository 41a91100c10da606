using System;

namespace OblaRo
{
    /// <summary>How many instances of a registered service the host creates.</summary>
    public enum ServiceInstanceScope
    {
        Singleton,
        SharedInstance,
        Transient,
        Private
    }

    /// <summary>Marks a class as a service that the host registers under the given service types.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceRegistrationAttribute : Attribute
    {
        public ServiceRegistrationAttribute(ServiceInstanceScope scope = ServiceInstanceScope.Transient, params Type[] serviceTypes)
        {
            Scope = scope;
            ServiceTypes = serviceTypes;
        }

        public ServiceInstanceScope Scope { get; }

        public Type[] ServiceTypes { get; }
    }
}
