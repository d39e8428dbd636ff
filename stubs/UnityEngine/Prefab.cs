// Stand-in for Unity's prefab assets and serialization: a prefab is a JSON file listing its assets (ScriptableObjects),
// its objects (name, parent, active, layer, local position, rotation and scale) and their components with the values of
// their serialized fields. "@Name" refers to an object or asset of the same prefab; the field's type picks the component.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal sealed class Prefab
    {
        private JsonElement Root;

        public static GameObject Load(string file)
        {
            var root = JsonDocument.Parse(File.ReadAllText(file)).RootElement;
            return new GameObject(Path.GetFileNameWithoutExtension(file), false) { Prefab = new Prefab { Root = root } };
        }

        /// <summary>Builds a live copy of the prefab: all objects first, then their fields, then Awake and OnEnable.</summary>
        public static GameObject Instantiate(GameObject original)
        {
            var prefab = original?.Prefab ?? throw new ArgumentException("Only prefab assets can be instantiated");
            var named = new Dictionary<string, Object>();
            var fields = new List<(Object, JsonElement)>();
            GameObject first = null;
            Host.Loading++;
            try
            {
                foreach (var asset in Items(prefab.Root, "assets"))
                {
                    var instance = ScriptableObject.CreateInstance(FindType(asset.GetProperty("type").GetString()));
                    instance.name = asset.GetProperty("name").GetString();
                    named[instance.name] = instance;
                    fields.Add((instance, asset));
                }
                foreach (var item in Items(prefab.Root, "objects"))
                {
                    var go = new GameObject(item.GetProperty("name").GetString());
                    // The first object listed becomes the returned root. Names come straight from
                    // the file, so the root gets no "(Clone)" suffix as it would from Unity's
                    // Instantiate.
                    first ??= go;
                    named[go.name] = go;
                    if (item.TryGetProperty("parent", out var parent)) go.transform.SetParent(((GameObject)named[parent.GetString()]).transform, false);
                    if (item.TryGetProperty("layer", out var layer)) go.layer = layer.GetInt32();
                    if (item.TryGetProperty("position", out var p)) go.transform.localPosition = (Vector3)Convert(p, typeof(Vector3), named);
                    if (item.TryGetProperty("rotation", out var r)) go.transform.localRotation = Quaternion.Euler((Vector3)Convert(r, typeof(Vector3), named));
                    if (item.TryGetProperty("scale", out var s)) go.transform.localScale = (Vector3)Convert(s, typeof(Vector3), named);
                    if (item.TryGetProperty("active", out var active) && !active.GetBoolean()) go.SetActive(false);
                    foreach (var component in Items(item, "components"))
                        fields.Add((go.AddComponent(FindType(component.GetProperty("type").GetString())), component));
                }
                foreach (var (target, item) in fields)
                    if (item.TryGetProperty("fields", out var values)) SetFields(target, values, named);
            }
            finally
            {
                Host.Loading--;
            }
            Host.Refresh(named.Values.OfType<GameObject>().SelectMany(o => o.Components).OfType<MonoBehaviour>());
            return first;
        }

        private static IEnumerable<JsonElement> Items(JsonElement element, string name) =>
            element.TryGetProperty(name, out var list) ? list.EnumerateArray() : Enumerable.Empty<JsonElement>();

        private static Type FindType(string name) =>
            Host.Assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => typeof(Object).IsAssignableFrom(t) && (t.FullName == name || t.Name == name))
            ?? throw new TypeLoadException($"No type {name}");

        private static FieldInfo FindField(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                var field = t.GetField(name, flags) ?? t.GetField($"<{name}>k__BackingField", flags);
                if (field != null) return field;
            }
            return null;
        }

        private static object Convert(JsonElement json, Type type, Dictionary<string, Object> named)
        {
            if (json.ValueKind == JsonValueKind.String && json.GetString().StartsWith("@"))
            {
                var target = named[json.GetString().Substring(1)];
                if (target is GameObject go && type != typeof(GameObject))
                    return type == typeof(Transform) ? go.transform : go.GetComponent(type);
                return target;
            }
            if (type == typeof(string)) return json.GetString();
            if (type == typeof(bool)) return json.GetBoolean();
            if (type.IsEnum) return Enum.Parse(type, json.GetString());
            if (type == typeof(LayerMask)) return (LayerMask)json.GetInt32();
            if (type.IsPrimitive) return System.Convert.ChangeType(json.GetDouble(), type);
            // A clip is made from only a name and a length, as mono at 44100 samples per second.
            // Unity would load an imported audio asset here instead.
            if (type == typeof(AudioClip))
                return AudioClip.Create(json.GetProperty("name").GetString(), (int)(json.GetProperty("length").GetSingle() * 44100), 1, 44100, false);
            if (json.ValueKind == JsonValueKind.Array && (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Color)))
            {
                var v = json.EnumerateArray().Select(e => e.GetSingle()).ToArray();
                if (type == typeof(Vector2)) return new Vector2(v[0], v[1]);
                if (type == typeof(Vector3)) return new Vector3(v[0], v[1], v[2]);
                return new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f);
            }
            if (json.ValueKind == JsonValueKind.Array)
            {
                var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = json.EnumerateArray().Select(e => Convert(e, elementType, named)).ToArray();
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (var item in items) list.Add(item);
                if (!type.IsArray) return list;
                var array = Array.CreateInstance(elementType, items.Length);
                list.CopyTo(array, 0);
                return array;
            }
            var instance = Activator.CreateInstance(type);
            SetFields(instance, json, named);
            return instance;
        }

        private static void SetFields(object target, JsonElement values, Dictionary<string, Object> named)
        {
            foreach (var value in values.EnumerateObject())
            {
                // Any instance field can be set by name, including private fields and
                // auto-property backing fields. Unity's serializer fills only public or
                // [SerializeField] fields.
                var field = FindField(target.GetType(), value.Name) ?? throw new MissingFieldException(target.GetType().Name, value.Name);
                field.SetValue(target, Convert(value.Value, field.FieldType, named));
            }
        }

        /// <summary>As Unity's serializer does, fills serialized fields of [Serializable] classes and lists that are null.</summary>
        internal static void CreateSerializedDefaults(object target)
        {
            for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var type = field.FieldType;
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField));
                    bool creatable = type.IsClass && !type.IsAbstract && !typeof(Object).IsAssignableFrom(type) && type != typeof(string) &&
                                     (type.Attributes.HasFlag(TypeAttributes.Serializable) || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                                     && type.GetConstructor(Type.EmptyTypes) != null;
                    if (serialized && creatable && field.GetValue(target) == null) field.SetValue(target, Activator.CreateInstance(type));
                }
            }
        }
    }
}
