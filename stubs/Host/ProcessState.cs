// Part of the host stand-in: each start of the app in one process (as the tests do) begins as a fresh
// Android process would, with the app's static fields as they were before its first start.
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Albelio.Solrimex.Host;

public static class ProcessState
{
    private static readonly List<(FieldInfo field, object value)> initial = new();
    private static readonly List<object> emptyCollections = new();

    private static IEnumerable<Assembly> appAssemblies() => new[]
    {
        typeof(Albelio.Solrimex.MobileMaui.App).Assembly,
        typeof(Microsoft.Maui.Controls.MessagingCenter).Assembly
    };

    public static void Snapshot()
    {
        // Pages and views are left out: their type initializers build views, which needs the
        // running app, and they keep no state of their own in static fields.
        foreach (var type in appAssemblies().SelectMany(a => a.GetTypes()).Where(t => !t.ContainsGenericParameters
            && (!typeof(BindableObject).IsAssignableFrom(t) || t == typeof(Albelio.Solrimex.MobileMaui.App))))
        {
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.IsLiteral)
                    continue;
                var value = field.GetValue(null);
                if (!field.IsInitOnly)
                    initial.Add((field, value));
                else if (value is ICollection { Count: 0 } && (value is IDictionary || value is IList))
                    emptyCollections.Add(value);
            }
        }
    }

    public static void Restore()
    {
        foreach (var (field, value) in initial)
            field.SetValue(null, value);
        foreach (var collection in emptyCollections)
        {
            lock (collection)
            {
                if (collection is IDictionary dictionary)
                    dictionary.Clear();
                else
                    ((IList)collection).Clear();
            }
        }
    }
}
