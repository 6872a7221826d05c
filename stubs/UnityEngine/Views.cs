// Scenes, prefabs and Resources.Load for the engine stand-in (no Unity counterpart of its own): objects built from views, data read from <Engine.ResourcesFolder>/views.json.
//
// views.json (src/Resources/views.json, copied next to the game's assembly):
//   {"scenes": {"GameLogin": [<object>, ...], "Intro": [...], ...},            scenes in build order (index 0 first)
//     a scene given as a string ("Copy": "Other") is built from the view of the scene it names
//    "prefabs": {"Prefabs/Common/PopupAlert": <object>, "MainSceneController.prefabTeamEditor": <object>, ...}}
//   <object> = {"name": "UI Root", "active": true, "layer": 0, "position": [x, y, z], "components": [<component>, ...], "children": [<object>, ...]}
//     every key but "name" may be left out ("active" is true, "position" is the local position; a prefab's name defaults to its key's last part)
//   <component> = "TypeName" | {"type": "TypeName", "<member>": <value>, ...}
//     TypeName: simple or full name of a Component type, looked up in Assembly-CSharp first, then in the other loaded assemblies.
//     <member>: a serialized field (public or [SerializeField], inherited ones too), else a public settable property.
//     <value>: numbers, bools, strings converted to the member's type (enums by name or number); Vector2/3/4, Quaternion, Color, Rect
//       as arrays of numbers; AnimationCurve as [[time, value], ...]; other serializable classes as objects of their fields;
//       arrays and List<T> as arrays, or a number N for N blank entries. A Unity Object member takes a string:
//       "Path/From/The/Root" ("" or "." is the view's root; "/Root/Path" starts at another root object of the scene)
//       naming that GameObject or its component of the member's type; "prefab:<key>" for a prefab from "prefabs";
//       for other asset types (Texture, Font, TextAsset...) the Resources path of the asset. null keeps the member null.
// After the values are set, every component of the view has its unset serialized fields filled, as Unity leaves none null:
//   a GameObject or Component field gets the prefab keyed "<Class>.<field>" (Class: the component's class or a base class down to
//   the field's declaring class) when "prefabs" holds one, else a blank child named after the field carrying that component;
//   other asset fields get a blank placeholder; null entries of arrays/lists of those types are filled the same way (children "<field> <i>").
//   The components so added are filled in turn, down to FillDepth levels. Fields with [HideInInspector] are left alone.
//   Null strings become "", null arrays and lists empty ones, null serializable classes of the game new instances.
//   Components that code adds with AddComponent are not filled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static partial class Engine
    {
        // The folder of views.json and the text files Resources.Load reads; the host and the tests may point it elsewhere.
        public static string ResourcesFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        // The name of the scene loaded last ("" before the first).
        public static string SceneName { get; private set; } = "";
        const int FillDepth = 3;

        static string viewsFrom;
        static JsonDocument viewsDocument;
        static readonly List<string> sceneNames = new List<string>();
        static readonly Dictionary<string, JsonElement> sceneViews = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, JsonElement> prefabViews = new Dictionary<string, JsonElement>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, GameObject> prefabAssets = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> loadedAssets = new Dictionary<string, Object>();
        static Dictionary<string, string> textFiles;
        static readonly List<KeyValuePair<string, AsyncOperation>> pendingScenes = new List<KeyValuePair<string, AsyncOperation>>();
        static Dictionary<string, Type> componentTypes;
        static int componentTypesAssemblies;

        static partial void ResetScenes()
        {
            ForgetViews();
            SceneName = "";
            pendingScenes.Clear();
        }

        static void ForgetViews()
        {
            viewsFrom = null; viewsDocument = null; textFiles = null;
            sceneNames.Clear(); sceneViews.Clear(); prefabViews.Clear(); prefabAssets.Clear(); loadedAssets.Clear();
        }

        static void EnsureViews()
        {
            string file = Path.Combine(ResourcesFolder, "views.json");
            if (viewsFrom == file) return;
            ForgetViews();
            if (!File.Exists(file)) { Debug.LogWarning("No views at " + file); viewsFrom = file; return; }
            viewsDocument = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            viewsFrom = file;
            JsonElement root = viewsDocument.RootElement;
            if (root.TryGetProperty("scenes", out JsonElement scenes))
                foreach (JsonProperty p in scenes.EnumerateObject()) { sceneNames.Add(p.Name); sceneViews[p.Name] = p.Value; }
            if (root.TryGetProperty("prefabs", out JsonElement prefabs))
                foreach (JsonProperty p in prefabs.EnumerateObject()) prefabViews[p.Name] = p.Value;
        }

        // ---- scenes ----
        internal static string SceneNameAt(int index)
        {
            EnsureViews();
            if (index >= 0 && index < sceneNames.Count) return sceneNames[index];
            Debug.LogError("Scene with build index " + index + " couldn't be loaded: views.json has " + sceneNames.Count + " scenes");
            return null;
        }

        // Destroys every root object not kept by DontDestroyOnLoad, then creates the scene's root objects from its view.
        public static void LoadScene(string name)
        {
            EnsureViews();
            if (name == null) return;
            if (!sceneViews.TryGetValue(name, out JsonElement view)) { Debug.LogError("Scene '" + name + "' couldn't be loaded: it is not in views.json"); return; }
            if (view.ValueKind == JsonValueKind.String) view = sceneViews[view.GetString()];
            foreach (GameObject root in Roots()) if (!root.keepOnLoad) root.DestroyNow();
            SceneName = sceneNames.First(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            levelLoadTime = time;
            List<GameObject> built = BuildAsset(() =>
            {
                List<GameObject> roots = new List<GameObject>();
                List<Pending> pending = new List<Pending>();
                foreach (JsonElement obj in view.EnumerateArray()) roots.Add(Create(obj, null, null, pending, "GameObject"));
                Apply(pending, roots);
                return roots;
            });
            foreach (GameObject root in built)
                foreach (Transform t in root.transform.AllInHierarchy(true)) t.gameObject.isAsset = false;
            foreach (GameObject root in built) if (!root.destroyed) ActivationChanged(root, new List<Behaviour>());
        }

        // The switch happens in the next frame, after the Start of the objects made before it; the operation is done after it.
        internal static AsyncOperation LoadSceneAsync(string name)
        {
            AsyncOperation op = new AsyncOperation();
            pendingScenes.Add(new KeyValuePair<string, AsyncOperation>(name, op));
            return op;
        }

        static void LoadPendingScenes()
        {
            foreach (var load in pendingScenes.ToArray())
            {
                pendingScenes.Remove(load);
                LoadScene(load.Key);
                load.Value.progress = 1f;
                load.Value.isDone = true;
            }
        }

        static T BuildAsset<T>(Func<T> build)
        {
            bool was = BuildingAsset;
            BuildingAsset = true;
            try { return build(); }
            finally { BuildingAsset = was; }
        }

        // ---- Resources ----
        internal static GameObject Prefab(string key)
        {
            EnsureViews();
            if (key == null) return null;
            if (prefabAssets.TryGetValue(key, out GameObject built)) return built;
            if (!prefabViews.TryGetValue(key, out JsonElement view)) return null;
            return BuildAsset(() =>
            {
                List<Pending> pending = new List<Pending>();
                GameObject root = Create(view, null, null, pending, key.Substring(key.LastIndexOf('/') + 1));
                prefabAssets[key] = root;
                Apply(pending, new List<GameObject> { root });
                return root;
            });
        }

        // Resources.Load: a prefab view (GameObject or its component), a TextAsset from a text file, or a blank placeholder for other assets.
        internal static Object LoadResource(string path, Type type)
        {
            if (path == null) return null;
            bool any = type == typeof(Object);
            if (any || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = Prefab(path);
                if (prefab != null) return any || type == typeof(GameObject) ? prefab : prefab.GetComponent(type);
                if (!any) return null;
            }
            string key = path.ToLowerInvariant() + "|" + type.FullName;
            if (loadedAssets.TryGetValue(key, out Object loaded)) return loaded;
            if (any || typeof(TextAsset).IsAssignableFrom(type))
            {
                string file = TextFile(path);
                if (file != null) return loadedAssets[key] = new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
                return null;
            }
            Object placeholder = Placeholder(type, path.Substring(path.LastIndexOf('/') + 1));
            if (placeholder != null) loadedAssets[key] = placeholder;
            return placeholder;
        }

        static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        static string TextFile(string path)
        {
            EnsureViews();
            if (textFiles == null)
            {
                textFiles = new Dictionary<string, string>();
                if (Directory.Exists(ResourcesFolder))
                    foreach (string file in Directory.EnumerateFiles(ResourcesFolder, "*", SearchOption.AllDirectories))
                    {
                        if (!TextExtensions.Contains(Path.GetExtension(file).ToLowerInvariant())) continue;
                        string relative = Path.GetRelativePath(ResourcesFolder, file).Replace('\\', '/');
                        textFiles.TryAdd(relative.Substring(0, relative.Length - Path.GetExtension(file).Length).ToLowerInvariant(), file);
                    }
            }
            return textFiles.TryGetValue(path.Replace('\\', '/').ToLowerInvariant(), out string found) ? found : null;
        }

        // A blank asset (texture, sprite, material, font, sound...) of the given type; null for types that are not art.
        static Object Placeholder(Type type, string name)
        {
            if (type.IsAbstract || type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)
                || type == typeof(TextAsset) || type == typeof(AssetBundle) || !typeof(Object).IsAssignableFrom(type)) return null;
            try
            {
                Object o = (Object)Activator.CreateInstance(type, true);
                o.name = name;
                return o;
            }
            catch (MissingMethodException) { return null; }
        }

        // ---- building a view ----
        sealed class Pending
        {
            public Component component;
            public JsonElement entry;
            public GameObject root;
        }

        static GameObject Create(JsonElement view, Transform parent, GameObject root, List<Pending> pending, string defaultName)
        {
            GameObject go = new GameObject(view.TryGetProperty("name", out JsonElement n) ? n.GetString() : defaultName);
            if (parent != null) go.transform.SetParent(parent, false);
            root = root ?? go;
            if (view.TryGetProperty("layer", out JsonElement layer)) go.layer = layer.GetInt32();
            if (view.TryGetProperty("position", out JsonElement position)) go.transform.localPosition = (Vector3)ConvertValue(position, typeof(Vector3), null);
            if (view.TryGetProperty("components", out JsonElement components))
                foreach (JsonElement entry in components.EnumerateArray())
                {
                    string typeName = entry.ValueKind == JsonValueKind.String ? entry.GetString() : entry.GetProperty("type").GetString();
                    Type type = ComponentType(typeName);
                    if (type == null) { Debug.LogError("views: no component type " + typeName + " (on " + go.name + ")"); continue; }
                    Component c = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                    pending.Add(new Pending { component = c, entry = entry, root = root });
                }
            if (view.TryGetProperty("children", out JsonElement children))
                foreach (JsonElement child in children.EnumerateArray()) Create(child, go.transform, root, pending, "GameObject");
            if (view.TryGetProperty("active", out JsonElement active) && !active.GetBoolean()) go.SetActive(false);
            return go;
        }

        sealed class ViewContext
        {
            public GameObject root;
            public List<GameObject> roots;
        }

        static void Apply(List<Pending> pending, List<GameObject> roots)
        {
            foreach (Pending p in pending)
            {
                if (p.entry.ValueKind != JsonValueKind.Object) continue;
                ViewContext context = new ViewContext { root = p.root, roots = roots };
                foreach (JsonProperty member in p.entry.EnumerateObject())
                {
                    if (member.Name == "type") continue;
                    try { SetMember(p.component, member.Name, member.Value, context); }
                    catch (Exception e)
                    { Debug.LogError("views: " + p.component.GetType().Name + "." + member.Name + " on " + p.component.name + ": " + (e.InnerException ?? e).Message); }
                }
            }
            foreach (Pending p in pending)
            {
                if (p.component is Transform) continue;
                HashSet<string> given = new HashSet<string>();
                if (p.entry.ValueKind == JsonValueKind.Object) foreach (JsonProperty member in p.entry.EnumerateObject()) given.Add(member.Name);
                Fill(p.component, 0, given);
            }
        }

        static void SetMember(object target, string name, JsonElement value, ViewContext context)
        {
            FieldInfo field = Cloner.SerializedFields(target.GetType()).FirstOrDefault(f => f.Name == name);
            if (field != null) { field.SetValue(target, ConvertValue(value, field.FieldType, context)); return; }
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                PropertyInfo property = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (property == null || property.GetSetMethod() == null || property.GetIndexParameters().Length > 0) continue;
                property.SetValue(target, ConvertValue(value, property.PropertyType, context));
                return;
            }
            Debug.LogWarning("views: " + target.GetType().Name + " has no field " + name);
        }

        static object ConvertValue(JsonElement v, Type type, ViewContext context)
        {
            if (v.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (type == typeof(bool)) return v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0 || v.ValueKind == JsonValueKind.String && v.GetString() == "true";
            if (type.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString(), true) : Enum.ToObject(type, v.GetInt64());
            if (type.IsPrimitive || type == typeof(decimal))
                return Convert.ChangeType(v.ValueKind == JsonValueKind.String ? double.Parse(v.GetString(), CultureInfo.InvariantCulture) : v.GetDouble(), type, CultureInfo.InvariantCulture);
            if (type == typeof(Vector2)) { float[] a = Floats(v, 2); return new Vector2(a[0], a[1]); }
            if (type == typeof(Vector3)) { float[] a = Floats(v, 3); return new Vector3(a[0], a[1], a[2]); }
            if (type == typeof(Vector4)) { float[] a = Floats(v, 4); return new Vector4(a[0], a[1], a[2], a[3]); }
            if (type == typeof(Quaternion)) { float[] a = Floats(v, 4); return v.GetArrayLength() == 3 ? Quaternion.Euler(a[0], a[1], a[2]) : new Quaternion(a[0], a[1], a[2], a[3]); }
            if (type == typeof(Color)) { float[] a = Floats(v, 4); return new Color(a[0], a[1], a[2], v.GetArrayLength() == 3 ? 1f : a[3]); }
            if (type == typeof(Rect)) { float[] a = Floats(v, 4); return new Rect(a[0], a[1], a[2], a[3]); }
            if (type == typeof(AnimationCurve))
            {
                AnimationCurve curve = new AnimationCurve();
                foreach (JsonElement point in v.EnumerateArray()) { float[] a = Floats(point, 2); curve.AddPoint(a[0], a[1]); }
                return curve;
            }
            if (typeof(Object).IsAssignableFrom(type)) return Reference(v.GetString(), type, context);
            Type element = ElementType(type);
            if (element != null)
            {
                List<object> items = new List<object>();
                if (v.ValueKind == JsonValueKind.Number) for (int i = 0; i < v.GetInt32(); i++) items.Add(Blank(element));
                else foreach (JsonElement item in v.EnumerateArray()) items.Add(ConvertValue(item, element, context));
                return NewCollection(type, element, items);
            }
            if (v.ValueKind == JsonValueKind.Object)
            {
                object o = Activator.CreateInstance(type, true);
                foreach (JsonProperty member in v.EnumerateObject()) SetMember(o, member.Name, member.Value, context);
                foreach (FieldInfo f in Cloner.SerializedFields(type)) if (f.GetValue(o) == null) f.SetValue(o, Blank(f.FieldType));
                return o;
            }
            Debug.LogWarning("views: can't make a " + type.Name + " of " + v.GetRawText());
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        static float[] Floats(JsonElement v, int count)
        {
            float[] a = new float[Math.Max(count, v.GetArrayLength())];
            int i = 0;
            foreach (JsonElement x in v.EnumerateArray()) a[i++] = (float)x.GetDouble();
            return a;
        }

        static Type ElementType(Type type)
        {
            if (type.IsArray) return type.GetElementType();
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }

        static object NewCollection(Type type, Type element, List<object> items)
        {
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                return array;
            }
            IList list = (IList)Activator.CreateInstance(type);
            foreach (object item in items) list.Add(item);
            return list;
        }

        static object Reference(string path, Type type, ViewContext context)
        {
            if (path != null && path.StartsWith("prefab:"))
            {
                GameObject prefab = Prefab(path.Substring(7));
                if (prefab == null) { Debug.LogWarning("views: no prefab " + path.Substring(7)); return null; }
                return Pick(prefab, type, path);
            }
            if (type != typeof(GameObject) && type != typeof(Object) && !typeof(Component).IsAssignableFrom(type)) return LoadResource(path, type);
            GameObject found = null;
            if (string.IsNullOrEmpty(path) || path == ".") found = context.root;
            else if (path.StartsWith("/"))
            {
                string rest = path.Substring(1);
                int slash = rest.IndexOf('/');
                GameObject root = context.roots.FirstOrDefault(r => r.name == (slash < 0 ? rest : rest.Substring(0, slash)));
                found = root == null || slash < 0 ? root : root.transform.Find(rest.Substring(slash + 1))?.gameObject;
            }
            else found = context.root.transform.Find(path)?.gameObject;
            if (found == null) { Debug.LogWarning("views: no object " + path + " under " + context.root.name); return null; }
            return Pick(found, type, path);
        }

        static Object Pick(GameObject go, Type type, string what)
        {
            if (type == typeof(GameObject) || type == typeof(Object)) return go;
            Component c = go.GetComponent(type);
            if (c == null) Debug.LogWarning("views: " + what + " has no " + type.Name);
            return c;
        }

        // ---- filling unset fields ----
        static void Fill(Component component, int depth, HashSet<string> given)
        {
            foreach (FieldInfo f in Cloner.SerializedFields(component.GetType()))
            {
                bool isGiven = given != null && given.Contains(f.Name);
                bool fillable = depth < FillDepth && !f.IsDefined(typeof(HideInInspector), true);
                Type type = f.FieldType;
                object value = f.GetValue(component);
                Type element = ElementType(type);
                if (typeof(Object).IsAssignableFrom(type))
                {
                    if (!isGiven && fillable && !Object.IsAlive(value as Object)) f.SetValue(component, FillObject(component, f, type, f.Name, depth));
                }
                else if (element != null)
                {
                    if (value == null && isGiven) continue;
                    if (value == null) f.SetValue(component, value = NewCollection(type, element, new List<object>()));
                    if (!typeof(Object).IsAssignableFrom(element) || !fillable) continue;
                    IList items = (IList)value;
                    for (int i = 0; i < items.Count; i++)
                        if (!Object.IsAlive(items[i] as Object)) items[i] = FillObject(component, f, element, f.Name + " " + i, depth);
                }
                else if (value == null && !isGiven) f.SetValue(component, Blank(type));
            }
        }

        static Object FillObject(Component owner, FieldInfo field, Type type, string childName, int depth)
        {
            for (Type t = owner.GetType(); t != null; t = t.BaseType)
            {
                string key = t.Name + "." + field.Name;
                if (prefabViews.ContainsKey(key)) return Pick(Prefab(key), type, key);
                if (t == field.DeclaringType) break;
            }
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) return Placeholder(type, childName);
            if (type.IsAbstract || type.ContainsGenericParameters) return null;
            GameObject child = new GameObject(childName);
            child.transform.SetParent(owner.transform, false);
            if (type == typeof(GameObject)) return child;
            Component added = type == typeof(Transform) ? child.transform : child.AddComponent(type);
            if (!(added is Transform)) Fill(added, depth + 1, null);
            return added;
        }

        // What Unity's serialization leaves in a field it has no value for: "" for a string, a new instance of a serializable class of the game.
        static object Blank(Type type)
        {
            if (type == typeof(string)) return "";
            if (type.IsValueType) return Activator.CreateInstance(type);
            if (!type.IsClass || type.IsAbstract || type.IsGenericType || !type.IsDefined(typeof(SerializableAttribute), false) || typeof(Object).IsAssignableFrom(type)
                || typeof(Delegate).IsAssignableFrom(type) || typeof(IEnumerable).IsAssignableFrom(type) || IsSystem(type.Assembly)
                || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            return Activator.CreateInstance(type, true);
        }

        static bool IsSystem(Assembly a)
        {
            string name = a.GetName().Name;
            return name.StartsWith("System") || name.StartsWith("Microsoft") || name == "mscorlib" || name == "netstandard";
        }

        // ---- component types by name ----
        static Type ComponentType(string name)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (componentTypes == null || !componentTypes.ContainsKey(name) && assemblies.Length != componentTypesAssemblies)
            {
                try { Assembly.Load("Assembly-CSharp"); } catch (Exception) { }
                assemblies = AppDomain.CurrentDomain.GetAssemblies();
                componentTypesAssemblies = assemblies.Length;
                componentTypes = new Dictionary<string, Type>();
                IEnumerable<Assembly> ordered = assemblies.Where(a => a.GetName().Name == "Assembly-CSharp")
                    .Concat(new[] { typeof(Engine).Assembly })
                    .Concat(assemblies.Where(a => a.GetName().Name != "Assembly-CSharp" && a != typeof(Engine).Assembly && !IsSystem(a) && !a.IsDynamic));
                foreach (Assembly a in ordered)
                {
                    Type[] types;
                    try { types = a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (Type t in types)
                    {
                        if (!typeof(Component).IsAssignableFrom(t) || t.IsGenericTypeDefinition) continue;
                        componentTypes.TryAdd(t.FullName, t);
                        componentTypes.TryAdd(t.Name, t);
                    }
                }
            }
            return componentTypes.TryGetValue(name, out Type found) ? found : null;
        }
    }
}
