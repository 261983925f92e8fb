using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ObvaVex.IoC
{
    /// <summary>
    /// The application's service container, written <c>IoC.Instance.Resolve&lt;T&gt;()</c> by its callers.
    /// A singleton registration gives the same instance to every caller; any other registration, and any concrete
    /// type that is not registered, is built anew through its constructor, whose parameters are resolved in turn.
    /// An interface or abstract class that is not registered resolves to null.
    /// </summary>
    public static class Instance
    {
        private class Registration
        {
            public Type Implementation;
            public bool Singleton;
            public object Value;
        }

        private static readonly ConcurrentDictionary<Type, Registration> registrations = new ConcurrentDictionary<Type, Registration>();
        private static readonly List<Assembly> customAssemblies = new List<Assembly>();
        private static readonly object syncRoot = new object();

        /// <summary>Assemblies added by the application, searched by whoever looks types up by name.</summary>
        public static IReadOnlyList<Assembly> CustomAssemblies
        {
            get { lock (syncRoot) return customAssemblies.ToList(); }
        }

        /// <summary>Maps <typeparamref name="TService"/> to <typeparamref name="TImplementation"/>.</summary>
        public static void Register<TService, TImplementation>(bool singleton = true) where TImplementation : TService
        {
            registrations[typeof(TService)] = new Registration { Implementation = typeof(TImplementation), Singleton = singleton };
        }

        /// <summary>Registers a concrete type.</summary>
        public static void Register<TService>(bool singleton = true)
        {
            registrations[typeof(TService)] = new Registration { Implementation = typeof(TService), Singleton = singleton };
        }

        /// <summary>Resolves <typeparamref name="T"/>.</summary>
        public static T Resolve<T>()
        {
            return (T)Resolve(typeof(T));
        }

        /// <summary>Resolves <paramref name="type"/> and hands it out as <typeparamref name="T"/>.</summary>
        public static T Resolve<T>(Type type)
        {
            return (T)Resolve(type);
        }

        /// <summary>Resolves <paramref name="type"/>.</summary>
        public static object Resolve(Type type)
        {
            if (registrations.TryGetValue(type, out Registration registration))
            {
                if (!registration.Singleton)
                    return Create(registration.Implementation);

                lock (registration)
                {
                    if (registration.Value == null)
                        registration.Value = Create(registration.Implementation);
                    return registration.Value;
                }
            }

            if (type.IsInterface || type.IsAbstract || type.IsGenericTypeDefinition)
                return null;

            return Create(type);
        }

        /// <summary>Adds an assembly whose types the application looks up by name.</summary>
        public static void AddCustomAssembly(Assembly assembly)
        {
            lock (syncRoot)
            {
                if (assembly != null && !customAssemblies.Contains(assembly))
                    customAssemblies.Add(assembly);
            }
        }

        /// <summary>Forgets every registration, instance and custom assembly.</summary>
        public static void Reset()
        {
            registrations.Clear();
            lock (syncRoot)
                customAssemblies.Clear();
        }

        private static object Create(Type type)
        {
            ConstructorInfo constructor = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .OrderBy(item => item.IsPublic ? 0 : 1)
                .ThenByDescending(item => item.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
                return Activator.CreateInstance(type);

            object[] arguments = constructor.GetParameters()
                .Select(parameter => parameter.HasDefaultValue && !registrations.ContainsKey(parameter.ParameterType)
                    ? parameter.DefaultValue
                    : Resolve(parameter.ParameterType))
                .ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
