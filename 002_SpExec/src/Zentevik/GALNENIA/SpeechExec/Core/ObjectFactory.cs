using System;
using System.Collections.Concurrent;

namespace Zentevik.GALNENIA.SpeechExec.Core
{
    /// <summary>
    /// Hands out the program's service objects. A registered implementation always wins; otherwise
    /// the class itself is created through its parameterless constructor, public or internal.
    /// </summary>
    public static class ObjectFactory
    {
        private static readonly ConcurrentDictionary<Type, object> Registered = new ConcurrentDictionary<Type, object>();
        private static readonly ConcurrentDictionary<Type, object> Shared = new ConcurrentDictionary<Type, object>();

        public static T GetInstance<T>()
        {
            return GetInstance<T>(true);
        }

        /// <param name="shared">true: one instance for the whole process; false: a new instance for this caller.</param>
        public static T GetInstance<T>(bool shared)
        {
            if (Registered.TryGetValue(typeof(T), out var registered))
            {
                return (T)registered;
            }

            return shared ? (T)Shared.GetOrAdd(typeof(T), type => Create<T>()) : Create<T>();
        }

        public static void Register<T>(T instance)
        {
            Registered[typeof(T)] = instance;
        }

        private static T Create<T>()
        {
            if (typeof(T).IsAbstract)
            {
                throw new InvalidOperationException("No implementation of " + typeof(T).FullName + " is registered.");
            }

            return (T)Activator.CreateInstance(typeof(T), nonPublic: true);
        }
    }
}
