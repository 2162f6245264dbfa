// Stand-in for TerminalService.Sdk, the maker's terminal-management service (not served by any registry):
// it keeps the attributes the terminal sends, and hands a configuration that the management server pushes to its subscribers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TerminalService.Sdk.Interfaces
{
    public interface ITerminalService
    {
        void SubscribeUpdateConfiguration<T>(Action<T> handler);

        Task UpdateAttributesAsync(IEnumerable<KeyValuePair<string, string>> attributes);
    }
}

namespace TerminalService.Sdk.Services
{
    public class TerminalService : Interfaces.ITerminalService
    {
        private readonly List<Delegate> _subscribers = new();

        /// <summary>The attributes the terminal has sent, the last value under each name.</summary>
        public Dictionary<string, string> Attributes { get; } = new();

        public void SubscribeUpdateConfiguration<T>(Action<T> handler)
        {
            lock (_subscribers)
            {
                _subscribers.Add(handler);
            }
        }

        public Task UpdateAttributesAsync(IEnumerable<KeyValuePair<string, string>> attributes)
        {
            lock (Attributes)
            {
                foreach (var attribute in attributes)
                {
                    Attributes[attribute.Key] = attribute.Value;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>Hands the configuration to every subscriber of its type, as the management server does when it pushes one.</summary>
        public void PushConfiguration<T>(T configuration)
        {
            List<Delegate> subscribers;
            lock (_subscribers)
            {
                subscribers = new List<Delegate>(_subscribers);
            }

            foreach (var handler in subscribers)
            {
                (handler as Action<T>)?.Invoke(configuration);
            }
        }
    }
}
