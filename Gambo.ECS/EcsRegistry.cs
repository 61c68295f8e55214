/*
 * Hands out entity IDs from a counter and keeps, per component type, a sorted map from entity ID
 * to component, created on first use of that type by any call, reads included. Components are
 * built by reflection from the args given. Lookups of a missing component give null rather than
 * throwing, and View pairs two types by walking the first type's map and probing the second, so
 * its results come in ascending ID order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gambo.ECS
{
    /// <summary>
    /// Creates entities and stores at most one component of each type per entity.
    /// </summary>
    public class EcsRegistry
    {
        // Per component type, the components keyed by entity ID, so iteration follows entity order.
        private readonly Dictionary<Type, SortedDictionary<int, object>> components = new();
        private int nextId;

        public EcsEntity CreateEntity()
        {
            // IDs start at 0 and are never reused: the post-increment returns the old value, so
            // three calls give IDs 0, 1 and 2.
            return new EcsEntity(nextId++);
        }

        public T AddComponent<T>(EcsEntity entity, params object[] args) where T : class
        {
            var store = GetStore(typeof(T));
            // Checked before construction, so a second component of the same type on one entity
            // throws without building anything.
            if (store.ContainsKey(entity.ID))
            {
                throw new InvalidOperationException(
                    $"Entity {entity.ID} already has a component of type {typeof(T).Name}");
            }

            var component = (T)Activator.CreateInstance(typeof(T), args);
            store.Add(entity.ID, component);
            return component;
        }

        public T GetComponent<T>(EcsEntity entity) where T : class
        {
            return GetStore(typeof(T)).TryGetValue(entity.ID, out var component) ? (T)component : null;
        }

        public IEnumerable<T> GetComponentsOfType<T>() where T : class
        {
            return GetStore(typeof(T)).Values.Cast<T>();
        }

        public IEnumerable<(T1, T2)> View<T1, T2>() where T1 : class where T2 : class
        {
            var second = GetStore(typeof(T2));
            foreach (var pair in GetStore(typeof(T1)))
            {
                if (second.TryGetValue(pair.Key, out var other))
                {
                    yield return ((T1)pair.Value, (T2)other);
                }
            }
        }

        private SortedDictionary<int, object> GetStore(Type type)
        {
            if (!components.TryGetValue(type, out var store))
            {
                store = new SortedDictionary<int, object>();
                components.Add(type, store);
            }

            return store;
        }
    }
}
