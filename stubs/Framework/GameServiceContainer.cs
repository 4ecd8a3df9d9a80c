// Stand-in for XNA Game Studio 3.1's GameServiceContainer (Microsoft.Xna.Framework).
// A type-to-object map; leaves out nothing the game uses.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    /// <summary>The game's services, looked up by type.</summary>
    public class GameServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>Registers a service; a second registration of the same type throws ArgumentException.</summary>
        public void AddService(Type type, object provider)
        {
            lock (services)
            {
                services.Add(type, provider);
            }
        }

        public void RemoveService(Type type)
        {
            lock (services)
            {
                services.Remove(type);
            }
        }

        /// <summary>The service registered for the type, or null.</summary>
        public object GetService(Type serviceType)
        {
            lock (services)
            {
                object provider;
                services.TryGetValue(serviceType, out provider);
                return provider;
            }
        }
    }
}
