using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace ZalveLix.Foundation;

/// <summary>
/// Picks the method that CallExtension calls (no WPF type here). A token is either a Value (an argument whose
/// value is known: $dc, $e, $sender) or a string literal that is converted to the parameter's type.
/// </summary>
public static class VMethodCall
{
    public sealed record Value(object Object);

    /// <summary>
    /// The public instance method of that name whose parameters fit the tokens (missing trailing parameters must be
    /// optional), with the arguments to call it with; (null, null) when none fits. Among several, exact types and
    /// literals converted to a non-string type win.
    /// </summary>
    public static (MethodInfo method, object[] args) Find(Type type, string name, IReadOnlyList<object> tokens)
    {
        MethodInfo best = null;
        object[] bestArgs = null;
        int bestScore = -1;
        foreach (var m in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
        {
            if (m.Name != name || m.IsGenericMethodDefinition) continue;
            var ps = m.GetParameters();
            if (tokens.Count > ps.Length || ps.Skip(tokens.Count).Any(p => !p.IsOptional)) continue;
            var args = new object[ps.Length];
            int score = 0;
            bool fits = true;
            for (int i = 0; i < ps.Length && fits; i++)
            {
                if (i >= tokens.Count) { args[i] = Type.Missing; continue; }
                fits = TryFit(tokens[i], ps[i].ParameterType, out args[i], out int s);
                score += s;
            }
            if (fits && score > bestScore) { best = m; bestArgs = args; bestScore = score; }
        }
        return (best, bestArgs);
    }

    private static bool TryFit(object token, Type type, out object result, out int score)
    {
        result = null;
        score = 0;
        if (token is Value v)
        {
            if (v.Object == null) return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            if (!type.IsInstanceOfType(v.Object)) return false;
            result = v.Object;
            score = v.Object.GetType() == type ? 2 : 1;
            return true;
        }
        var text = token as string ?? "";
        if (type == typeof(string) || type == typeof(object)) { result = text; score = 1; return true; }
        try
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum) result = Enum.Parse(target, text, true);
            else if (target.IsPrimitive || target == typeof(decimal)) result = Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
            else
            {
                var converter = TypeDescriptor.GetConverter(target);
                if (!converter.CanConvertFrom(typeof(string))) return false;
                result = converter.ConvertFromInvariantString(text);
            }
            score = 2;
            return result != null;
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException or ArgumentException or NotSupportedException)
        {
            return false;
        }
    }
}
