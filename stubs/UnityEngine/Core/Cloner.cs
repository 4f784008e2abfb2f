// Stand-in for Unity's Instantiate: clones a GameObject hierarchy (or any other Object) the way serialization would.
//
// Copied: on game classes the public and [SerializeField] instance fields (not [NonSerialized], const, static or
// readonly) of types Unity serializes: primitives, enums, strings, Object references, [Serializable] classes and
// structs (deep-copied), arrays and List<T> of these. On the stand-ins' own types (UnityEngine assembly: renderers,
// colliders, ...) every instance field except [NonSerialized] ones, Dictionary/HashSet-like collections and the
// engine's own bookkeeping. Object references that point into the cloned hierarchy are remapped to the clone;
// delegates held by stand-in classes (UnityEvent listeners) are re-bound to the clone when their target is cloned.
// Everything else keeps the clone constructor's initializer value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly s_stubs = typeof(Object).Assembly;
        const BindingFlags c_fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.m_gameObject;
            if (source == null) return CloneObject(original);

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Engine.Suspend();
            try
            {
                GameObject clone = CloneHierarchy(source, null, map);
                clone.SetName(source.name + "(Clone)");
                Transform st = source.m_transform, ct = clone.m_transform;
                if (parent == null || worldPositionStays)
                {
                    ct.m_localPosition = st.position; ct.m_localRotation = st.rotation; ct.m_localScale = st.lossyScale;
                }
                if (position.HasValue) ct.m_localPosition = position.Value;
                if (rotation.HasValue) ct.m_localRotation = CoreMath.Normalize(rotation.Value);
                foreach (var pair in new List<KeyValuePair<object, object>>(map))
                    if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
                Engine.s_liveVersion++;
                if (parent != null)
                {
                    if (Engine.s_assetScope == 0 && Engine.IsAssetGO(parent.m_gameObject)) Debug.LogError("Cannot instantiate under a Prefab Asset parent.");
                    else ct.SetParentInternal(parent, worldPositionStays || position.HasValue);
                }
                Engine.Refresh(clone);
                return original is GameObject ? clone : (Object)map[original];
            }
            finally { Engine.Resume(); }
        }

        static GameObject CloneHierarchy(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, true, src.m_transform.GetType());
            map[src] = go;
            map[src.m_transform] = go.m_transform;
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            go.m_activeSelf = src.m_activeSelf;
            go.hideFlags = src.hideFlags;
            Transform t = go.m_transform, s = src.m_transform;
            t.m_localPosition = s.m_localPosition; t.m_localRotation = s.m_localRotation; t.m_localScale = s.m_localScale;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); Engine.s_hierarchyVersion++; }
            CopyFields(s, t, map, true);
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var nc = (Component)Create(c.GetType());
                go.AttachComponent(nc);
                map[c] = nc;
                if (c is Behaviour b) ((Behaviour)nc).m_enabled = b.m_enabled;
            }
            foreach (Transform ch in s.m_children.ToArray()) CloneHierarchy(ch.m_gameObject, t, map);
            return go;
        }

        static Object CloneObject(Object original)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var clone = (Object)Create(original.GetType());
            map[original] = clone;
            CopyFields(original, clone, map);
            clone.hideFlags = original.hideFlags;
            clone.SetName(original.name + "(Clone)");
            if (clone is ScriptableObject so) ScriptableObject.Awaken(so);
            return clone;
        }

        static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        /// <summary>What Unity's serializer gives a new component or asset: empty strings, lists, arrays and
        /// [Serializable] class instances in the game's serialized fields that are still null.</summary>
        internal static void FillSerializedDefaults(object obj, int depth = 0)
        {
            // Nesting stops after eight levels here (depth 0 to 7), while Unity's serializer goes
            // down to its limit of ten levels of nesting.
            if (depth > 7) return;
            foreach (FieldInfo f in FieldsOf(obj.GetType()))
            {
                if (IsStubType(f.DeclaringType)) continue;
                Type t = f.FieldType;
                if (t.IsValueType)
                {
                    // A [Serializable] struct of the game's gets the same defaults inside (its arrays, lists, classes).
                    if (!t.IsPrimitive && !t.IsEnum && !IsStubType(t) && Serializable(t))
                    {
                        object boxed = f.GetValue(obj);
                        FillSerializedDefaults(boxed, depth + 1);
                        f.SetValue(obj, boxed);
                    }
                    continue;
                }
                if (f.GetValue(obj) != null) continue;
                if (t == typeof(string)) f.SetValue(obj, "");
                else if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(obj, Activator.CreateInstance(t));
                else if (!t.IsValueType && !typeof(Object).IsAssignableFrom(t))
                {
                    object v = Create(t);
                    f.SetValue(obj, v);
                    if (!IsStubType(t)) FillSerializedDefaults(v, depth + 1);
                }
            }
        }

        /// <summary>Copies the cloneable fields of an Object (the engine's own bookkeeping excluded).</summary>
        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, bool transformExtras = false)
        {
            foreach (FieldInfo f in FieldsOf(src.GetType()))
            {
                if (transformExtras && f.DeclaringType == typeof(Transform)) continue;
                object v = f.GetValue(src);
                if (TryCopy(v, f.FieldType, IsStubType(f.DeclaringType), map, out object copy)) f.SetValue(dst, copy);
            }
        }

        static FieldInfo[] FieldsOf(Type type)
        {
            if (s_fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
            var list = new List<FieldInfo>();
            for (Type k = type; k != null && k != typeof(object); k = k.BaseType)
            {
                if (k == typeof(Object) || k == typeof(Component) || k == typeof(Behaviour) || k == typeof(MonoBehaviour) || k == typeof(GameObject) || k == typeof(ScriptableObject) || k == typeof(Transform)) continue;
                bool stub = IsStubType(k);
                foreach (FieldInfo f in k.GetFields(c_fields))
                {
                    if (f.IsStatic || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (stub) { if (IsCollectionWeCannotCopy(f.FieldType)) continue; }
                    else if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(SerializeReference), false)) || !Serializable(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            return s_fieldCache[type] = list.ToArray();
        }

        static bool IsStubType(Type t) { return t.Assembly == s_stubs; }
        static bool IsCollectionWeCannotCopy(Type t)
        {
            if (t.IsArray || !t.IsGenericType) return false;
            Type g = t.GetGenericTypeDefinition();
            return g != typeof(List<>) && typeof(IEnumerable).IsAssignableFrom(t);
        }

        /// <summary>Whether Unity's serializer would keep a field of this type.</summary>
        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Jagged arrays and lists of lists pass this check by recursion and are then copied,
            // while Unity serializes no nested container types.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (IsStubType(t)) return !typeof(Delegate).IsAssignableFrom(t) && !t.IsInterface;
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsGenericTypeDefinition) return false;
            if (t.Assembly == typeof(object).Assembly) return false; // Dictionary, HashSet, object, ...
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool TryCopy(object v, Type declared, bool stubField, Dictionary<object, object> map, out object copy)
        {
            copy = v;
            if (v == null) return true;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return true;
            if (v is Object o) { if (map.TryGetValue(o, out object m)) copy = m; return true; }
            if (v is Delegate d) { copy = stubField ? Rebind(d, map) : null; return stubField; }
            if (map.TryGetValue(v, out object done)) { copy = done; return true; }
            if (v is Array arr)
            {
                Type et = t.GetElementType();
                Array na = Array.CreateInstance(et, arr.Length);
                map[v] = na;
                for (int i = 0; i < arr.Length; i++) if (TryCopy(arr.GetValue(i), et, stubField, map, out object e)) na.SetValue(e, i);
                copy = na;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                Type et = t.GetGenericArguments()[0];
                foreach (object e in (IList)v) nl.Add(TryCopy(e, et, stubField, map, out object ec) ? ec : null);
                copy = nl;
                return true;
            }
            if (t.IsValueType)
            {
                // Vector3, Color, ... : plain values; a stand-in struct with Object references (a Selectable's Navigation) is remapped.
                if ((IsStubType(t) && !HoldsObjects(t)) || t.Assembly == typeof(object).Assembly) return true;
                object box = Create(t);
                CopyPlain(v, box, map, stubField);
                copy = box;
                return true;
            }
            if (!stubField && !Serializable(t)) { copy = null; return false; }
            if (t.Assembly == typeof(object).Assembly) return stubField; // shared as-is
            object nc = Create(t);
            map[v] = nc;
            CopyPlain(v, nc, map, stubField || IsStubType(t));
            copy = nc;
            return true;
        }

        static readonly Dictionary<Type, bool> s_holdsObjects = new Dictionary<Type, bool>();
        static bool HoldsObjects(Type t)
        {
            if (!s_holdsObjects.TryGetValue(t, out bool holds))
                s_holdsObjects[t] = holds = Array.Exists(t.GetFields(c_fields), f => !f.IsStatic && typeof(Object).IsAssignableFrom(f.FieldType));
            return holds;
        }

        /// <summary>Deep copy of a [Serializable] class/struct or a stand-in helper class (AnimationCurve, UnityEvent, ...).</summary>
        static void CopyPlain(object src, object dst, Dictionary<object, object> map, bool allFields)
        {
            for (Type k = src.GetType(); k != null && k != typeof(object) && k != typeof(ValueType); k = k.BaseType)
            {
                bool stub = allFields || IsStubType(k);
                foreach (FieldInfo f in k.GetFields(c_fields))
                {
                    if (f.IsStatic || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (stub ? IsCollectionWeCannotCopy(f.FieldType)
                             : f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(SerializeReference), false)) || !Serializable(f.FieldType)) continue;
                    if (TryCopy(f.GetValue(src), f.FieldType, stub, map, out object c)) f.SetValue(dst, c);
                }
            }
        }

        static Delegate Rebind(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate part in d.GetInvocationList())
            {
                Delegate p = part;
                if (part.Target != null && map.TryGetValue(part.Target, out object target))
                {
                    try { p = Delegate.CreateDelegate(part.GetType(), target, part.Method); } catch (ArgumentException) { p = part; }
                }
                result = Delegate.Combine(result, p);
            }
            return result;
        }
    }
}
