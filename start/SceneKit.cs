using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// Small helpers for the scene builders: objects made inactive, components added with their serialized
// values set by name, the art left unassigned filled with blanks, then the whole scene activated at once.
public static class SceneKit
{
    const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    // The assembly holding the game's own classes: only their object references are filled with blanks.
    static readonly Assembly s_game = typeof(GameBase).Assembly;

    // A new object; a root stays inactive until activate, a child is hidden by its inactive root.
    public static GameObject make(string name, GameObject parent = null)
    {
        GameObject go = new GameObject(name);
        if (parent == null)
        {
            go.SetActive(false);
        }
        else
        {
            go.transform.parent = parent.transform;
            go.transform.localPosition = Vector3.zero;
        }
        return go;
    }

    // A component of type T on go, its fields set from name/value pairs.
    public static T add<T>(GameObject go, params object[] fields) where T : Component
    {
        return (T) add(go, typeof(T), fields);
    }

    public static Component add(GameObject go, Type type, params object[] fields)
    {
        MethodInfo generic = typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(type);
        Component c = (Component) generic.Invoke(go, null);
        set_all(c, fields);
        return c;
    }

    // A panel of a UIPanelManager (its direct child).
    public static GameObject panel(GameObject manager, string name)
    {
        return add<UIPanel>(make(name, manager)).gameObject;
    }

    // A control calling the method of that name on the script when tapped.
    public static T button<T>(GameObject parent, string name, MonoBehaviour script, string method) where T : ControlBase
    {
        return art<T>(parent, name, "scriptWithMethodToInvoke", script, "methodToInvoke", method);
    }

    // A piece of art under parent: a child carrying a T and the renderer that draws it.
    public static T art<T>(GameObject parent, string name, params object[] fields) where T : Component
    {
        T c = (T) art(make(name, parent), typeof(T));
        set_all(c, fields);
        return c;
    }

    static Component art(GameObject go, Type type)
    {
        Component c = add(go, type);
        if (!go.GetComponent<Renderer>())
        {
            go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Diffuse"));
        }
        return c;
    }

    // A text mesh showing text under parent.
    public static TextMesh text(GameObject parent, string name, string text = "")
    {
        return art<TextMesh>(parent, name, "text", text);
    }

    // Sets pairs of (field name, value) on target.
    public static void set_all(object target, params object[] fields)
    {
        for (int i = 0; i + 1 < fields.Length; i += 2)
        {
            set(target, (string) fields[i], fields[i + 1]);
        }
    }

    // Sets a field (private ones of base classes included) or else a property by name, converting the value
    // to its type.
    public static void set(object target, string name, object value)
    {
        FieldInfo f = field(target.GetType(), name);
        if (f != null)
        {
            f.SetValue(target, convert(value, f.FieldType));
            return;
        }
        PropertyInfo p = target.GetType().GetProperty(name);
        if (p == null)
        {
            throw new ArgumentException(target.GetType().Name + " has no field " + name);
        }
        p.SetValue(target, convert(value, p.PropertyType));
    }

    public static object get(object target, string name)
    {
        return field(target.GetType(), name).GetValue(target);
    }

    // A plain serializable object (one of a component's data classes) with its fields set.
    static object data(Type type, params object[] fields)
    {
        object o = Activator.CreateInstance(type, true);
        set_all(o, fields);
        return o;
    }

    // An array field filled with data objects of its element type, one per list of name/value pairs.
    public static void set_items(object target, string name, params object[][] items)
    {
        Type element = element_type(field(target.GetType(), name).FieldType);
        Array array = Array.CreateInstance(element, items.Length);
        for (int i = 0; i < items.Length; i++)
        {
            array.SetValue(data(element, items[i]), i);
        }
        set(target, name, array);
    }

    static FieldInfo field(Type type, string name)
    {
        for (Type t = type; t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, FIELDS);
            if (f != null)
            {
                return f;
            }
        }
        return null;
    }

    static Type element_type(Type t)
    {
        if (t.IsArray)
        {
            return t.GetElementType();
        }
        return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
    }

    // An object given for a component field is the component on it, a component given for an object field
    // its object, a list of values an array or List of the field's element type, a number an enum.
    static object convert(object value, Type type)
    {
        if (value == null || type.IsInstanceOfType(value))
        {
            return value;
        }
        if (value is GameObject && typeof(Component).IsAssignableFrom(type))
        {
            return ((GameObject) value).GetComponent(type);
        }
        if (value is Component && type == typeof(GameObject))
        {
            return ((Component) value).gameObject;
        }
        if (type.IsEnum)
        {
            return Enum.ToObject(type, value);
        }
        Type element = element_type(type);
        if (element != null && value is IEnumerable)
        {
            List<object> items = new List<object>();
            foreach (object item in (IEnumerable) value)
            {
                items.Add(convert(item, element));
            }
            Array array = Array.CreateInstance(element, items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                array.SetValue(items[i], i);
            }
            return type.IsArray ? array : Activator.CreateInstance(type, array);
        }
        return Convert.ChangeType(value, type);
    }

    // Serialized as Unity does: public, or private with [SerializeField]; never static, const or [NonSerialized].
    static bool serialized(FieldInfo f)
    {
        return !f.IsStatic && !f.IsLiteral && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
            && (f.IsPublic || f.GetCustomAttributes(typeof(SerializeField), true).Length > 0);
    }

    // Fills every serialized field of c left unassigned as the scene would hold it: strings empty, arrays and
    // lists empty, and the game's own object references with blank objects (children of c's object); the
    // fields named in keep_null stay unassigned.
    public static void fill_blanks(Component c, params string[] keep_null)
    {
        fill(c, c.GetType(), c.gameObject, 0, keep_null);
        // A renderer draws with a material.
        Renderer r = c as Renderer;
        if (r && r.material == null)
        {
            r.material = new Material(Shader.Find("Diffuse"));
        }
    }

    // fill_blanks on every component of root and its children.
    public static void fill_all(GameObject root)
    {
        foreach (Component c in root.GetComponentsInChildren<Component>(true))
        {
            fill_blanks(c);
        }
    }

    static void fill(object target, Type type, GameObject owner, int depth, string[] keep_null = null)
    {
        for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(FIELDS))
            {
                if (serialized(f) && (keep_null == null || Array.IndexOf(keep_null, f.Name) < 0))
                {
                    object value = f.GetValue(target);
                    object filled = blank(value, f.FieldType, f.Name, owner, t.Assembly == s_game, depth);
                    if (filled != value)
                    {
                        f.SetValue(target, filled);
                    }
                }
            }
        }
    }

    // The value a scene would hold for an unassigned field of this type.
    static object blank(object value, Type type, string name, GameObject owner, bool game_field, int depth)
    {
        if (type == typeof(string))
        {
            return value ?? "";
        }
        Type element = element_type(type);
        if (element != null)
        {
            if (value == null)
            {
                return type.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(type);
            }
            if (type.IsArray && plain(element) && depth < 3)
            {
                foreach (object item in (Array) value)
                {
                    if (item != null)
                    {
                        fill(item, element, owner, depth + 1);
                    }
                }
            }
            return value;
        }
        if (!game_field || depth > 3)
        {
            return value;
        }
        if (plain(type))
        {
            object o = value ?? Activator.CreateInstance(type, true);
            fill(o, type, owner, depth + 1);
            return o;
        }
        // A destroyed or missing object reads as false.
        bool missing = value == null || (value is UnityEngine.Object && !(UnityEngine.Object) value);
        if (!missing)
        {
            return value;
        }
        name = name.StartsWith("m_") ? name.Substring(2) : name;
        if (type == typeof(GameObject))
        {
            return make(name, owner);
        }
        if (type == typeof(Transform))
        {
            return make(name, owner).transform;
        }
        // Components of the engine and UI package only; the game's own components are the builders' to place.
        if (typeof(Component).IsAssignableFrom(type) && type.Assembly != s_game)
        {
            Type concrete = type;
            if (concrete.IsAbstract)
            {
                concrete = Array.Find(type.Assembly.GetTypes(), x => !x.IsAbstract && type.IsAssignableFrom(x));
            }
            if (concrete == null)
            {
                return value;
            }
            // Text meshes and sprites are drawn; other components (cameras, colliders, sounds...) are not.
            bool drawn = concrete == typeof(TextMesh) || typeof(SpriteRoot).IsAssignableFrom(concrete);
            return drawn ? art(make(name, owner), concrete) : add(make(name, owner), concrete);
        }
        return value;
    }

    // One of the game's serializable data classes.
    static bool plain(Type t)
    {
        return t.Assembly == s_game && t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)
            && !typeof(Delegate).IsAssignableFrom(t) && !typeof(UnityEngine.Object).IsAssignableFrom(t);
    }

    // Activates root so Awake and OnEnable run with every field set.
    public static void activate(GameObject root)
    {
        root.SetActive(true);
    }
}
