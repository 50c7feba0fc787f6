using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using gs.log;

namespace gs.di
{
    /// <summary>
    /// Builds services by constructor injection. The config maps a service type's full name (usually an
    /// interface) to the full name of the class that implements it: {"gs.store.Store": "gs.store.FileStore"}.
    /// A service is built once (a singleton per implementation class): its public constructor with the most
    /// parameters is called, each parameter being resolved the same way by its type: through the config, else the
    /// type itself when it is a concrete class, else the parameter's default value if it has one (otherwise the
    /// build fails). A Lifecycle service is started (OnStartup) right after it is built, so the services it was
    /// given are started before it. Types are found by full name in the loaded assemblies. Dispose disposes the
    /// services built here, the last built first.
    /// </summary>
    public class DefaultInjector : IDisposable
    {
        private static readonly Logger logger = LoggerFactory.GetLogger<DefaultInjector>();

        private readonly Dictionary<string, string> map = new Dictionary<string, string>();
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        private readonly List<object> built = new List<object>();
        private readonly HashSet<Type> building = new HashSet<Type>();

        public DefaultInjector(IDictionary<string, object> config)
        {
            if (config != null)
            {
                foreach (KeyValuePair<string, object> kvp in config)
                {
                    string implementation = kvp.Value as string;
                    if (string.IsNullOrEmpty(implementation))
                    {
                        logger.Warn("Service {0}: the implementation must be a class name; got {1}", kvp.Key, kvp.Value);
                        continue;
                    }
                    map[kvp.Key] = implementation;
                }
            }
            services[typeof(DefaultInjector)] = this;
        }

        /// <summary>Makes instance the service for type (and for its own class).</summary>
        public void Register(Type type, object instance)
        {
            services[type] = instance;
            services[instance.GetType()] = instance;
        }

        /// <summary>The service for T, built if need be; null when nothing implements T.</summary>
        public T GetService<T>()
        {
            return (T)Resolve(typeof(T), false);
        }

        /// <summary>Every service that is a T: those the config names (built if need be) and those built or registered already.</summary>
        public IEnumerable<T> IterateServices<T>()
        {
            foreach (KeyValuePair<Type, Type> service in MappedServices())
            {
                if (typeof(T).IsAssignableFrom(service.Value))
                {
                    Resolve(service.Key, true);
                }
            }
            return services.Values.Distinct().OfType<T>().ToList();
        }

        /// <summary>Builds every service the config names whose type exists, the PriorityService ones first.</summary>
        public void StartAll()
        {
            List<KeyValuePair<Type, Type>> all = MappedServices();
            foreach (KeyValuePair<Type, Type> service in all.Where(s => typeof(PriorityService).IsAssignableFrom(s.Value)))
            {
                Resolve(service.Key, true);
            }
            foreach (KeyValuePair<Type, Type> service in all)
            {
                Resolve(service.Key, true);
            }
        }

        public void Dispose()
        {
            for (int i = built.Count - 1; i >= 0; i--)
            {
                IDisposable disposable = built[i] as IDisposable;
                if (disposable == null)
                {
                    continue;
                }
                try
                {
                    disposable.Dispose();
                }
                catch (Exception e)
                {
                    logger.Error("Disposing {0} failed: {1}", built[i].GetType().FullName, e);
                }
            }
            built.Clear();
            services.Clear();
        }

        /// <summary>The (service type, implementation class) pairs of the config whose service type exists.</summary>
        private List<KeyValuePair<Type, Type>> MappedServices()
        {
            List<KeyValuePair<Type, Type>> result = new List<KeyValuePair<Type, Type>>();
            foreach (string name in map.Keys.ToList())
            {
                Type serviceType = FindType(name);
                if (serviceType == null)
                {
                    logger.Debug("Service type {0} is not in any loaded assembly; skipped", name);
                    continue;
                }
                Type implementation = ImplementationOf(serviceType);
                if (implementation != null)
                {
                    result.Add(new KeyValuePair<Type, Type>(serviceType, implementation));
                }
            }
            return result;
        }

        private object Resolve(Type type, bool required)
        {
            object instance;
            if (services.TryGetValue(type, out instance))
            {
                return instance;
            }
            Type implementation = ImplementationOf(type);
            if (implementation == null)
            {
                if (required)
                {
                    throw new InvalidOperationException("No implementation of " + type.FullName);
                }
                return null;
            }
            if (!services.TryGetValue(implementation, out instance))
            {
                instance = Build(implementation);
                services[implementation] = instance;
                built.Add(instance);
                Lifecycle lifecycle = instance as Lifecycle;
                if (lifecycle != null)
                {
                    lifecycle.OnStartup();
                }
            }
            services[type] = instance;
            return instance;
        }

        private Type ImplementationOf(Type type)
        {
            string name;
            if (map.TryGetValue(type.FullName, out name))
            {
                Type implementation = FindType(name);
                if (implementation == null)
                {
                    logger.Warn("{0} is mapped to {1}, which no loaded assembly declares", type.FullName, name);
                    return null;
                }
                if (!type.IsAssignableFrom(implementation) || !IsConcrete(implementation))
                {
                    throw new InvalidOperationException(name + " is not a concrete class implementing " + type.FullName);
                }
                return implementation;
            }
            return IsConcrete(type) ? type : null;
        }

        private object Build(Type implementation)
        {
            if (!building.Add(implementation))
            {
                throw new InvalidOperationException("Circular dependency while building " + implementation.FullName);
            }
            try
            {
                ConstructorInfo constructor = implementation.GetConstructors()
                    .OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault();
                if (constructor == null)
                {
                    throw new InvalidOperationException(implementation.FullName + " has no public constructor");
                }
                ParameterInfo[] parameters = constructor.GetParameters();
                object[] arguments = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    object argument = Resolve(parameters[i].ParameterType, !parameters[i].HasDefaultValue);
                    arguments[i] = argument ?? (parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null);
                }
                try
                {
                    return constructor.Invoke(arguments);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }
            finally
            {
                building.Remove(implementation);
            }
        }

        private static bool IsConcrete(Type type)
        {
            return type.IsClass && !type.IsAbstract && type != typeof(string) && !type.ContainsGenericParameters
                && !typeof(Delegate).IsAssignableFrom(type);
        }

        private static Type FindType(string name)
        {
            Type type = Type.GetType(name);
            if (type != null)
            {
                return type;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(name);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }
    }
}
