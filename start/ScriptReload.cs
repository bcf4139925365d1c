using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

// What Unity does when play starts: the scripts are loaded anew, so every static of the game's scripts, of the
// UI package and of the services is back at its first value (a second start in one process, as in the tests,
// finds no listener or singleton of the first).
public static class ScriptReload
{
    public static void reload()
    {
        List<Type> types = new List<Type>(typeof(Main).Assembly.GetTypes());
        foreach (Type type in typeof(EZGUIHost).Assembly.GetTypes())
        {
            if (type.Namespace != "UnityEngine")
            {
                types.Add(type);
            }
        }
        // The generic singletons the game names, closed over each type.
        foreach (Type type in types.ToArray())
        {
            if (type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && type.GetConstructor(Type.EmptyTypes) != null)
            {
                types.Add(typeof(Singleton<>).MakeGenericType(type));
            }
        }
        foreach (Type type in types)
        {
            if (type.ContainsGenericParameters)
            {
                continue;
            }
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!field.IsLiteral && !field.IsInitOnly)
                {
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
            }
            // The field initializers run again (reflection's Invoke of a type initializer that has run does nothing).
            if (type.TypeInitializer != null)
            {
                DynamicMethod rerun = new DynamicMethod("reload", null, Type.EmptyTypes, typeof(ScriptReload).Module, true);
                ILGenerator il = rerun.GetILGenerator();
                il.Emit(OpCodes.Call, type.TypeInitializer);
                il.Emit(OpCodes.Ret);
                ((Action)rerun.CreateDelegate(typeof(Action)))();
            }
        }
    }
}
