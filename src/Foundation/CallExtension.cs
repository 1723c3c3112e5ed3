/*
 * A markup extension that turns an event attribute into a handler calling a view-model method by
 * name. ProvideValue finds the event's delegate type and returns either a direct delegate to
 * Handle or a compiled lambda that routes other signatures into HandleAny. When the event fires,
 * HandleAny resolves the tokens and walks the DataContexts from the sender outward. It asks
 * VMethodCall.Find on each distinct one and invokes the first fitting method. Errors are logged
 * instead of being thrown into WPF.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Serilog;
using Expr = System.Linq.Expressions.Expression;

namespace ZalveLix.Foundation;

/// <summary>
/// Used on event attributes: Click="{f:Call Refresh}", Click="{f:Call PhoneListOrder, 0}",
/// MouseLeftButtonUp="{f:Call PhoneOpen, '$dc $e'}". On the event it walks up from the sender to the first
/// DataContext with a public method of that name whose parameters fit the arguments, and calls it.
/// Tokens (space separated): $dc the sender's DataContext, $e the event args, $sender the sender, else a literal.
/// </summary>
[MarkupExtensionReturnType(typeof(Delegate))]
public class CallExtension : MarkupExtension
{
    public string Method { get; set; }
    public object Args { get; set; }
    private readonly List<object> args = new();

    public CallExtension() { }
    public CallExtension(string method) { Method = method; }
    public CallExtension(string method, object a1) : this(method) { args.Add(a1); }
    public CallExtension(string method, object a1, object a2) : this(method, a1) { args.Add(a2); }
    public CallExtension(string method, object a1, object a2, object a3) : this(method, a1, a2) { args.Add(a3); }

    private static readonly MethodInfo HandleMethod = typeof(CallExtension).GetMethod(nameof(Handle), BindingFlags.NonPublic | BindingFlags.Instance);
    private static readonly MethodInfo HandleAnyMethod = typeof(CallExtension).GetMethod(nameof(HandleAny), BindingFlags.NonPublic | BindingFlags.Instance);

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        var target = serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
        // The target is an EventInfo for an ordinary event, a MethodInfo for an attached event's
        // static Add...Handler (the handler is its second parameter), or an EventSetter in a
        // style.
        Type handlerType = target?.TargetProperty switch
        {
            EventInfo ei => ei.EventHandlerType,
            MethodInfo mi when mi.GetParameters().Length == 2 => mi.GetParameters()[1].ParameterType,
            _ => (target?.TargetObject as EventSetter)?.Event?.HandlerType
        };
        if (handlerType == null) return this;

        var invoke = handlerType.GetMethod("Invoke");
        var ps = invoke.GetParameters();
        // Delegate.CreateDelegate accepts handlers with more specific parameters than (object,
        // EventArgs), such as RoutedEventHandler, as long as the sender type is a reference type.
        if (ps.Length == 2 && !ps[0].ParameterType.IsValueType && typeof(EventArgs).IsAssignableFrom(ps[1].ParameterType))
            return Delegate.CreateDelegate(handlerType, this, HandleMethod);
        // handlers whose args are not EventArgs (e.g. DependencyPropertyChangedEventHandler)
        var pars = ps.Select(p => Expr.Parameter(p.ParameterType, p.Name)).ToArray();
        // Convert boxes value-type arguments. Missing first or second parameters become null, and
        // parameters after the second are ignored.
        var body = Expr.Call(Expr.Constant(this), HandleAnyMethod,
            pars.Length > 0 ? Expr.Convert(pars[0], typeof(object)) : Expr.Constant(null),
            pars.Length > 1 ? Expr.Convert(pars[1], typeof(object)) : Expr.Constant(null));
        return Expr.Lambda(handlerType, body, pars).Compile();
    }

    private void Handle(object sender, EventArgs e) => HandleAny(sender, e);

    private void HandleAny(object sender, object e)
    {
        try
        {
            var values = Tokens().Select(t => Resolve(t, sender, e)).ToArray();
            // Reference comparison means a view model reached along several paths, or one that
            // overrides Equals, is tried only once.
            var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
            foreach (var dc in DataContexts(sender))
            {
                if (!seen.Add(dc)) continue;
                var (method, callArgs) = VMethodCall.Find(dc.GetType(), Method, values);
                if (method == null) continue;
                var result = method.Invoke(dc, callArgs);
                // Without this continuation, a faulted async method would go unobserved. The
                // handler returns without waiting for the task.
                if (result is Task task)
                    task.ContinueWith(t => Log.Error(t.Exception, "Call {Method}", Method), TaskContinuationOptions.OnlyOnFaulted);
                return;
            }
            Log.Warning("Call: no DataContext above {Sender} has a method {Method} for {Count} argument(s)", sender, Method, values.Length);
        }
        catch (Exception ex)
        {
            // Reflection wraps the method's own exception in TargetInvocationException, so the
            // inner exception is logged.
            Log.Error(ex is TargetInvocationException { InnerException: not null } ? ex.InnerException : ex, "Call {Method}", Method);
        }
    }

    private IEnumerable<object> Tokens()
    {
        // A string splits into space-separated tokens, so "$dc $e" gives two. Other values are
        // wrapped in VMethodCall.Value.
        var list = Args == null ? args : args.Append(Args);
        foreach (var a in list)
        {
            if (a is string s)
                foreach (var t in s.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)) yield return t;
            else yield return new VMethodCall.Value(a);
        }
    }

    private static object Resolve(object token, object sender, object e) => token switch
    {
        "$dc" => new VMethodCall.Value(DataContextOf(sender)),
        "$e" => new VMethodCall.Value(e),
        "$sender" => new VMethodCall.Value(sender),
        _ => token
    };

    private static object DataContextOf(object o) => o switch
    {
        FrameworkElement fe => fe.DataContext,
        FrameworkContentElement fce => fce.DataContext,
        _ => null
    };

    /// <summary>The DataContexts from the sender upwards: visual parent, logical parent, Popup/ContextMenu/ToolTip -> PlacementTarget.</summary>
    private static IEnumerable<object> DataContexts(object sender)
    {
        if (sender is not DependencyObject start)
        {
            if (sender != null) yield return sender;
            yield break;
        }
        // The walk is breadth-first over several parent links, so nearer contexts come first. The
        // visited set stops loops where those links meet again.
        var visited = new HashSet<DependencyObject>();
        var queue = new Queue<DependencyObject>();
        queue.Enqueue(start);
        while (queue.Count > 0)
        {
            var el = queue.Dequeue();
            if (el == null || !visited.Add(el)) continue;
            var dc = DataContextOf(el);
            if (dc != null) yield return dc;
            // VisualTreeHelper.GetParent throws for non-visuals, so content elements such as a Run
            // follow only their logical parent.
            if (el is Visual or Visual3D) queue.Enqueue(VisualTreeHelper.GetParent(el));
            queue.Enqueue(LogicalTreeHelper.GetParent(el));
            queue.Enqueue(el switch
            {
                Popup p => p.PlacementTarget,
                ContextMenu cm => cm.PlacementTarget,
                ToolTip tt => tt.PlacementTarget,
                FrameworkElement fe => fe.TemplatedParent,
                _ => null
            });
        }
    }
}
