// Stand-in for Unity's serialised prefabs and Instantiate: builds a prefab asset for a component type from its
// serialised fields, and clones a hierarchy pointing references inside it at the clones. Working replacement.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's prefab serialisation and Instantiate with reflection. Build makes a prefab
    /// of a component type and walks its serialised fields, base classes first. Null references are
    /// filled: a GameObject or component field gets a new child object, a string gets "", an array
    /// or list gets an empty one, and a serialisable class gets an instance. Building stops at
    /// MAX_BUILD_DEPTH and on types already in the chain. Clone copies a hierarchy in two passes.
    /// The first pass creates every GameObject and component and records originals against copies
    /// in a map. The second pass copies fields through that map, so references inside the hierarchy
    /// point at the copies.
    /// </summary>
    public static class Prefabs
    {
        /// <summary>How deep the builder goes creating child objects for null component references.</summary>
        public const int MAX_BUILD_DEPTH = 4;
        const int MAX_CLASS_DEPTH = 10;
        const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        #region Serialisation rules

        /// <summary>Unity's rule: public or [SerializeField], not static, readonly, const or [NonSerialized], of a serialisable type.</summary>
        public static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
            {
                return false;
            }
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
            {
                return false;
            }
            return IsSerializableType(f.FieldType);
        }

        public static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string))
            {
                return true;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableType(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type e = t.GetGenericArguments()[0];
                return !e.IsArray && !(e.IsGenericType && e.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(e);
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t == typeof(object))
            {
                return false;
            }
            if (t.IsGenericType && !t.IsValueType && t.GetGenericTypeDefinition().Namespace == "System.Collections.Generic")
            {
                return false;
            }
            return t.IsSerializable;
        }

        /// <summary>The serialised fields of a type, base classes first, up to the engine's own base types.</summary>
        public static List<FieldInfo> SerializedFields(Type type)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            Stack<Type> chain = new Stack<Type>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                chain.Push(t);
            }
            while (chain.Count > 0)
            {
                foreach (FieldInfo f in chain.Pop().GetFields(FIELDS))
                {
                    if (IsSerialized(f))
                    {
                        fields.Add(f);
                    }
                }
            }
            return fields;
        }

        static bool IsEngineType(Type t)
        {
            return t.Assembly == typeof(Object).Assembly;
        }

        #endregion

        #region Build

        /// <summary>A prefab asset of T, its null serialised references filled: a component or GameObject with a new child object, a string with "", a serialisable class with an instance.</summary>
        public static T Build<T>(string name) where T : Component
        {
            return (T)Build(typeof(T), name);
        }

        public static Component Build(Type type, string name)
        {
            return BuildObject(type, name, 0, null, new HashSet<Type>());
        }

        static Component BuildObject(Type type, string name, int depth, Transform parent, HashSet<Type> chain)
        {
            GameObject go = new GameObject(name, true);
            if (parent != null)
            {
                go.m_transform.m_parent = parent;
                parent.m_children.Add(go.m_transform);
            }
            Component c = go.AddComponent(type);
            HashSet<Type> inner = new HashSet<Type>(chain);
            inner.Add(type);
            if (!IsEngineType(type))
            {
                FillFields(c, c.GetType(), depth, go, inner, 0);
            }
            return c;
        }

        static void FillFields(object target, Type type, int depth, GameObject owner, HashSet<Type> chain, int classDepth)
        {
            foreach (FieldInfo f in SerializedFields(type))
            {
                object value = f.GetValue(target);
                object filled = Fill(value, f.FieldType, f.Name, depth, owner, chain, classDepth);
                if (!ReferenceEquals(filled, value))
                {
                    f.SetValue(target, filled);
                }
            }
        }

        static object Fill(object value, Type t, string fieldName, int depth, GameObject owner, HashSet<Type> chain, int classDepth)
        {
            string objName = fieldName.StartsWith("m_") ? fieldName.Substring(2) : fieldName;
            bool isPrefabRef = fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            if (value is Object uo)
            {
                return Object.IsDead(uo) ? Fill(null, t, fieldName, depth, owner, chain, classDepth) : value;
            }
            if (t == typeof(string))
            {
                return value ?? "";
            }
            if (t.IsArray)
            {
                return value ?? Array.CreateInstance(t.GetElementType(), 0);
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return value ?? Activator.CreateInstance(t);
            }
            if (t == typeof(GameObject))
            {
                if (depth >= MAX_BUILD_DEPTH)
                {
                    return null;
                }
                GameObject go = new GameObject(objName, true);
                if (!isPrefabRef)
                {
                    go.m_transform.m_parent = owner.m_transform;
                    owner.m_transform.m_children.Add(go.m_transform);
                }
                return go;
            }
            if (typeof(Component).IsAssignableFrom(t))
            {
                Type concrete = t == typeof(Transform) ? typeof(RectTransform) : t;
                if (concrete.IsAbstract || depth >= MAX_BUILD_DEPTH || chain.Contains(concrete))
                {
                    return null;
                }
                if (typeof(Transform).IsAssignableFrom(concrete))
                {
                    GameObject holder = new GameObject(objName, true);
                    holder.m_transform.m_parent = owner.m_transform;
                    owner.m_transform.m_children.Add(holder.m_transform);
                    return holder.m_transform;
                }
                return BuildObject(concrete, objName, depth + 1, isPrefabRef ? null : owner.m_transform, chain);
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                Type concrete = t == typeof(Texture) ? typeof(Texture2D) : t;
                if (concrete.IsAbstract)
                {
                    return null;
                }
                Object asset = (Object)Activator.CreateInstance(concrete, true);
                asset.name = objName;
                return asset;
            }
            if (!t.IsValueType && !t.IsAbstract && t.IsSerializable && classDepth < MAX_CLASS_DEPTH && !typeof(Delegate).IsAssignableFrom(t))
            {
                object instance = value ?? Activator.CreateInstance(t, true);
                if (!IsEngineType(t))
                {
                    FillFields(instance, t, depth, owner, chain, classDepth + 1);
                }
                return instance;
            }
            return value;
        }

        #endregion

        #region Instantiate

        internal static Object Clone(Object original, Transform parent)
        {
            if (Object.IsDead(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject root = original is GameObject g ? g : original is Component c ? c.m_gameObject : null;
            if (root == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyEngineFields(original, copy, original.GetType(), new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject newRoot = CloneObjects(root, map);
            newRoot.name = root.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component src && !(src is Transform))
                {
                    CopyComponent(src, (Component)pair.Value, map);
                }
            }
            if (parent != null)
            {
                newRoot.m_transform.m_parent = parent;
                parent.m_children.Add(newRoot.m_transform);
            }
            if (newRoot.activeInHierarchy)
            {
                EngineLoop.OnHierarchyActiveChanged(newRoot, true);
            }
            return original is GameObject ? newRoot : (Object)map[original];
        }

        static GameObject CloneObjects(GameObject src, Dictionary<object, object> map)
        {
            GameObject dst = new GameObject(src.name, false);
            dst.m_activeSelf = src.m_activeSelf;
            dst.tag = src.tag;
            dst.layer = src.layer;
            map[src] = dst;
            map[src.m_transform] = dst.m_transform;
            CopyEngineFields(src.m_transform, dst.m_transform, src.m_transform.GetType(), map);
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.AddComponentRaw(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.m_transform.m_children)
            {
                GameObject childCopy = CloneObjects(child.m_gameObject, map);
                childCopy.m_transform.m_parent = dst.m_transform;
                dst.m_transform.m_children.Add(childCopy.m_transform);
            }
            return dst;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Behaviour sb)
            {
                ((Behaviour)dst).m_enabled = sb.m_enabled;
            }
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(FIELDS))
                {
                    if (IsEngineType(t))
                    {
                        if (!f.IsStatic && !f.IsLiteral)
                        {
                            f.SetValue(dst, CopyValue(f.GetValue(src), map, false, 0));
                        }
                    }
                    else if (IsSerialized(f))
                    {
                        f.SetValue(dst, CopyValue(f.GetValue(src), map, true, 0));
                    }
                }
            }
        }

        static void CopyEngineFields(object src, object dst, Type type, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(FIELDS))
                {
                    if (!f.IsStatic && !f.IsLiteral && !f.IsInitOnly && f.Name != "m_parent")
                    {
                        f.SetValue(dst, CopyValue(f.GetValue(src), map, false, 0));
                    }
                }
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool serialised, int depth)
        {
            if (v == null)
            {
                return null;
            }
            if (v is Object uo)
            {
                return map.TryGetValue(uo, out object mapped) ? mapped : uo;
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType)
            {
                return v;
            }
            // A UnityEvent is replaced by a new, empty instance, so its listeners are not carried
            // over to the copy. Unity copies the persistent listeners of a serialised event when
            // it instantiates.
            if (v is Events.UnityEventBase)
            {
                return Activator.CreateInstance(t, true);
            }
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    copy.SetValue(CopyValue(a.GetValue(i), map, serialised, depth), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v)
                {
                    copy.Add(CopyValue(item, map, serialised, depth));
                }
                return copy;
            }
            if (serialised && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && depth < MAX_CLASS_DEPTH)
            {
                object copy = Activator.CreateInstance(t, true);
                foreach (FieldInfo f in SerializedFields(t))
                {
                    f.SetValue(copy, CopyValue(f.GetValue(v), map, true, depth + 1));
                }
                return copy;
            }
            return v;
        }

        #endregion
    }
}
