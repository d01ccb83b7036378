/*
 * Contracts for registering and deregistering the running service, plus a processor variant that
 * also reports time-to-live passes.
 */
using System.Threading.Tasks;

namespace Common.ServiceInfrastructure.Service
{
    public interface IServiceRegistrar
    {
        /// <summary>
        /// Unless a value is given, a failing registration is deregistered after 120 seconds.
        /// </summary>
        Task RegisterThisService(double secondsToDeregisterIfFailing = 120);
        Task DeregisterThisService();
    }

    public interface IProcessorRegistrar : IServiceRegistrar
    {
        Task PassTTL();
    }

}
