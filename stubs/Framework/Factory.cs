// Stand-in for the maker's Framework library: the service factory that finds the class
// marked as the production target of an interface and creates it.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Framework.Common.Factory
{
    /// <summary>
    /// How long a created service lives.
    /// </summary>
    public enum FactoryTargetLifetime
    {
        Transient,
        Singleton
    }

    /// <summary>
    /// Marks a class as what ServiceFactory creates for the target type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FactoryProductionTargetAttribute : Attribute
    {
        public FactoryProductionTargetAttribute(Type target)
        {
            Target = target;
        }

        public Type Target { get; private set; }

        public FactoryTargetLifetime Lifetime { get; set; }
    }

    /// <summary>
    /// Creates the class marked [FactoryProductionTarget(typeof(T))] in the loaded assemblies.
    /// </summary>
    public class ServiceFactory
    {
        private static readonly Dictionary<Type, object> Singletons = new Dictionary<Type, object>();

        public T ResolveService<T>()
        {
            lock (Singletons)
            {
                object instance;
                if (Singletons.TryGetValue(typeof(T), out instance))
                {
                    return (T)instance;
                }

                foreach (var type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(GetTypes))
                {
                    var attribute = type.GetCustomAttributes(typeof(FactoryProductionTargetAttribute), false)
                        .Cast<FactoryProductionTargetAttribute>()
                        .FirstOrDefault(a => a.Target == typeof(T));
                    if (attribute == null)
                    {
                        continue;
                    }

                    instance = Activator.CreateInstance(type);
                    if (attribute.Lifetime == FactoryTargetLifetime.Singleton)
                    {
                        Singletons[typeof(T)] = instance;
                    }
                    return (T)instance;
                }
            }
            throw new InvalidOperationException("No class is marked [FactoryProductionTarget(typeof(" + typeof(T).FullName + "))].");
        }

        private static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                return exception.Types.Where(type => type != null);
            }
        }
    }
}
