/*
 * Contract for writing any reference-type event object to an event log.
 */
using System.Threading.Tasks;

namespace Common.ServiceInfrastructure.Logging
{
    public interface IEventLogger
    {
        Task LogEvent<TEvent>(TEvent eventObject) where TEvent : class;
    }
}
