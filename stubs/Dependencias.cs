// Stand-in for the platform's container builders (Solribex.Framework.Infraestrutura.
// DependencyInversion, Solribex.Infraestrutura.Dependency), handing on to
// Microsoft.Extensions.DependencyInjection.
using Microsoft.Extensions.DependencyInjection;
using Solribex.Infraestrutura.Dependency;

namespace Solribex.Infraestrutura.Dependency
{
    /// <summary>One type to register, its lifetime and whether its interfaces resolve to it.</summary>
    public sealed record ContainerRegistration(Type Tipo, ServiceLifetime Duracao, bool ComAbstracoes = false)
    {
        public ContainerRegistration WithAbstractions() => this with { ComAbstracoes = true };
    }
}

namespace Solribex.Framework.Infraestrutura.DependencyInversion
{
    public abstract class ImmutableContainerBuilder(IEnumerable<ContainerRegistration> registrations)
    {
        protected static ContainerRegistration CreateTransient<T>() where T : class => new(typeof(T), ServiceLifetime.Transient);

        protected static ContainerRegistration CreateSingleton<T>() where T : class => new(typeof(T), ServiceLifetime.Singleton);

        /// <summary>The types this builder registers, each with its abstractions when asked.</summary>
        public IEnumerable<Type> TiposRegistrados => registrations.SelectMany(r => TiposDe(r));

        /// <summary>Adds the registrations to the host's services, in order.</summary>
        public IServiceCollection Registrar(IServiceCollection services)
        {
            foreach (ContainerRegistration registro in registrations)
            {
                services.Add(new ServiceDescriptor(registro.Tipo, registro.Tipo, registro.Duracao));
                foreach (Type abstracao in TiposDe(registro).Skip(1))
                    services.Add(new ServiceDescriptor(abstracao, provider => provider.GetRequiredService(registro.Tipo), registro.Duracao));
            }
            return services;
        }

        private static IEnumerable<Type> TiposDe(ContainerRegistration registro)
            => registro.ComAbstracoes ? [registro.Tipo, .. registro.Tipo.GetInterfaces()] : [registro.Tipo];
    }
}
