// Instantiate's copy (no Unity counterpart of its own): a deep copy of an object tree with its serialized fields, references inside the tree pointing into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);

            bool wasBuilding = Engine.BuildingAsset;
            Engine.BuildingAsset = true;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            try
            {
                copy = CopyTree(source, null, map);
                foreach (var pair in new List<KeyValuePair<object, object>>(map))
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map, 0);
            }
            finally { Engine.BuildingAsset = wasBuilding; }
            copy.name = source.name + "(Clone)";
            if (!wasBuilding)
                foreach (Transform t in copy.transform.AllInHierarchy(true)) if (t != copy.transform) t.gameObject.isAsset = false;
            if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
            if (!wasBuilding)
            {
                copy.isAsset = false;
                if (parent == null) Engine.ActivationChanged(copy, new List<Behaviour>());
            }
            return original is GameObject ? copy : (Object)map[original];
        }

        static Object CloneAsset(Object original)
        {
            MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            // MemberwiseClone is shallow: array and object fields of the copy point to the
            // original's, such as a Texture2D's loaded PNG bytes, whereas Unity's copy of an asset
            // holds its own data.
            Object copy = (Object)memberwise.Invoke(original, null);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name);
            if (!source.activeSelf) copy.SetActive(false);
            copy.layer = source.layer;
            copy.tag = source.tag;
            Transform t = copy.transform;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = t;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component cc = copy.AddComponentInternal(c.GetType());
                if (c is Behaviour b) ((Behaviour)cc).SetEnabledRaw(b.enabled);
                map[c] = cc;
            }
            if (parent != null) t.SetParent(parent, false);
            foreach (Transform child in source.transform.children.ToArray()) CopyTree(child.gameObject, t, map);
            return copy;
        }

        // Unity's rule: public fields and [SerializeField] ones, not static, readonly or [NonSerialized].
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType) || f.FieldType.IsArray && !f.FieldType.IsSZArray) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) yield return f;
                }
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                object value = f.GetValue(from);
                if (IsSerializable(f.FieldType) || value is Object) f.SetValue(to, CopyValue(value, map, depth));
            }
        }

        static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsArray) return IsSerializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(type.GetGenericArguments()[0]);
            // Any struct counts here and, through CopyValue, is copied whole with all its fields;
            // Unity serializes a struct of the game's own only when it is marked [Serializable],
            // and then only its serialized fields.
            return type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type);
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            if (depth > 10) return null;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            if (value.GetType().IsValueType) return value;
            // Two fields holding the same plain object get one shared copy here; Unity serializes
            // such objects inline, so each field gets its own copy.
            if (map.TryGetValue(value, out object done)) return done;
            object fresh;
            try { fresh = Activator.CreateInstance(value.GetType(), true); }
            catch (MissingMethodException) { fresh = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(value.GetType()); }
            map[value] = fresh;
            CopyFields(value, fresh, map, depth + 1);
            return fresh;
        }
    }
}
