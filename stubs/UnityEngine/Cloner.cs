// Stand-in for Unity's Instantiate: clones a GameObject with its children and components. Fields are copied
// as Unity serializes them: a script's public and [SerializeField] fields (base classes included) of
// serializable types, deep-copying arrays, List<T> and [Serializable] classes; the engine's own components
// copy all their state. References to objects inside the cloned hierarchy point at the clones.
// Awake/OnEnable run on the clone once it is complete (if active).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object instantiate(Object original, Vector3? position, Quaternion rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original is Component ? ((Component)original).gameObject : original as GameObject;
            if (source == null)
            {
                Object copy = original.shallow_copy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = copy_tree(source, null, map);
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component)
                {
                    copy_fields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
                }
            }
            clone.name = source.name + "(Clone)";
            Transform t = clone.m_transform;
            t.localPosition = position ?? source.m_transform.position;
            t.localRotation = position.HasValue ? rotation : source.m_transform.rotation;
            t.localScale = source.m_transform.localScale;
            EngineCore.refresh(clone);
            return (Object)map[original];
        }

        private static GameObject copy_tree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(source.name);
            go.tag = source.tag;
            go.layer = source.layer;
            go.m_active_self = source.m_active_self;
            map[source] = go;
            map[source.m_transform] = go.m_transform;
            if (parent != null)
            {
                go.m_transform.m_parent = parent;
                parent.m_children.Add(go.m_transform);
            }
            foreach (Component c in source.m_components)
            {
                if (!(c is Transform) && !c.m_destroyed)
                {
                    Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.m_game_object = go;
                    go.m_components.Add(copy);
                    map[c] = copy;
                }
            }
            foreach (Transform child in source.m_transform.m_children)
            {
                copy_tree(child.m_game_object, go.m_transform, map);
            }
            return go;
        }

        private static bool is_engine(Type t)
        {
            return t.Namespace == "UnityEngine" && t.Assembly == typeof(Object).Assembly;
        }

        // Copies the fields Unity would serialize, from the type up to (not including) Object.
        private static void copy_fields(object from, object to, Type type, Dictionary<object, object> map, int depth)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = is_engine(t);
                foreach (FieldInfo f in t.GetFields(FIELDS))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral)
                    {
                        continue;
                    }
                    if (!engine && (f.IsInitOnly || !serializable(f.FieldType)
                        || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))))
                    {
                        continue;
                    }
                    f.SetValue(to, copy_value(f.GetValue(from), map, depth));
                }
            }
        }

        private static bool serializable(Type t)
        {
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && serializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return serializable(t.GetGenericArguments()[0]);
            }
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsValueType && is_engine(t)) || (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract
                && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType);
        }

        private static object copy_value(object value, Dictionary<object, object> map, int depth)
        {
            // A null field stays null in the clone here, whereas Unity's serializer has no null
            // for a custom [Serializable] class and gives the clone a new instance of it.
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }
            object mapped;
            if (value is Object)
            {
                return map.TryGetValue(value, out mapped) ? mapped : value;
            }
            Type type = value.GetType();
            if (value is Array)
            {
                Array from = (Array)value;
                Array to = Array.CreateInstance(type.GetElementType(), from.Length);
                for (int i = 0; i < from.Length; i++)
                {
                    to.SetValue(copy_value(from.GetValue(i), map, depth), i);
                }
                return to;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList to = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    to.Add(copy_value(item, map, depth));
                }
                return to;
            }
            if ((type.IsValueType && is_engine(type)) || depth > 7 || !type.IsDefined(typeof(SerializableAttribute), false))
            {
                return value;
            }
            object copy = type.IsValueType ? value : RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType && type.GetConstructor(Type.EmptyTypes) != null)
            {
                copy = Activator.CreateInstance(type);
            }
            copy_fields(value, copy, type, map, depth + 1);
            return copy;
        }
    }
}
