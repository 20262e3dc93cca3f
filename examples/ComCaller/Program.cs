// Plays the desktop application that uses SyreVia through COM: it creates a class by its ProgId
// (or full name) and calls a method late-bound, the arguments converted to the parameter types.
// Usage: mono ComCaller.exe SyreVia.Conversor Base64Encode Olá
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

static class ComCaller
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: ComCaller ProgId Method [argument ...]");
            return 2;
        }
        Type type = typeof(SyreVia.Ini).Assembly.GetTypes().FirstOrDefault(t =>
            t.FullName == args[0] || (t.GetCustomAttribute<ProgIdAttribute>()?.Value == args[0]));
        string[] values = args.Skip(2).ToArray();
        MethodInfo method = type?.GetMethods().FirstOrDefault(m => m.Name == args[1] && m.GetParameters().Length == values.Length);
        if (method == null)
        {
            Console.Error.WriteLine("not found: " + args[0] + "." + args[1] + " with " + values.Length + " arguments");
            return 2;
        }
        ParameterInfo[] parameters = method.GetParameters();
        object[] arguments = parameters.Select((p, i) => ToType(values[i], p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType)).ToArray();
        object result = method.Invoke(Activator.CreateInstance(type), arguments);
        if (method.ReturnType != typeof(void))
            Console.WriteLine(Show(result));
        for (int i = 0; i < parameters.Length; i++)
            if (parameters[i].ParameterType.IsByRef)
                Console.WriteLine(parameters[i].Name + " = " + Show(arguments[i]));
        return 0;
    }

    // Arrays are given as comma-separated items, enums by name, the rest as invariant text.
    static object ToType(string value, Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        if (type.IsArray)
        {
            string[] items = value.Length == 0 ? new string[0] : value.Split(',');
            Array array = Array.CreateInstance(type.GetElementType(), items.Length);
            for (int i = 0; i < items.Length; i++)
                array.SetValue(ToType(items[i], type.GetElementType()), i);
            return array;
        }
        if (type.IsEnum)
            return Enum.Parse(type, value, true);
        return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    static string Show(object value)
    {
        return value is Array array && !(value is byte[])
            ? string.Join(Environment.NewLine, array.Cast<object>())
            : value is byte[] bytes ? Convert.ToBase64String(bytes) : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
