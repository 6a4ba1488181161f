/*
 * Wraps JS interop calls on the runtime and on imported modules, so the listed interop failures
 * yield default instead of throwing. Every overload goes through Safe. The void overloads return a
 * dummy true only to fit its generic signature.
 */
using Microsoft.JSInterop;

namespace DnsmasqWebUI.Extensions.Interop;

/// <summary>
/// JS calls that give the default value instead of throwing when the browser is gone, the call
/// fails, it is cancelled, or JS is not available yet (prerendering).
/// </summary>
public static class JSRuntimeSafeExtensions
{
    public static ValueTask<T?> InvokeAsyncSafe<T>(this IJSRuntime js, string identifier, params object?[]? args) =>
        Safe(() => js.InvokeAsync<T?>(identifier, args));

    public static ValueTask<T?> InvokeAsyncSafe<T>(this IJSRuntime js, string identifier, CancellationToken ct, params object?[]? args) =>
        Safe(() => js.InvokeAsync<T?>(identifier, ct, args));

    public static async ValueTask InvokeVoidAsyncSafe(this IJSRuntime js, string identifier, CancellationToken ct, params object?[]? args) =>
        await Safe(async () => { await js.InvokeVoidAsync(identifier, ct, args); return true; });

    public static ValueTask<T?> InvokeAsyncSafe<T>(this IJSObjectReference module, string identifier, params object?[]? args) =>
        Safe(() => module.InvokeAsync<T?>(identifier, args));

    public static async ValueTask InvokeVoidAsyncSafe(this IJSObjectReference module, string identifier, params object?[]? args) =>
        await Safe(async () => { await module.InvokeVoidAsync(identifier, args); return true; });

    public static async ValueTask DisposeAsyncSafe(this IJSObjectReference? module)
    {
        // A null module is skipped, so a caller can dispose a module whose import never happened
        // or returned null.
        if (module is not null)
            await Safe(async () => { await module.DisposeAsync(); return true; });
    }

    private static async ValueTask<T?> Safe<T>(Func<ValueTask<T?>> call)
    {
        try
        {
            return await call();
        }
        catch (Exception e) when (e is JSDisconnectedException or JSException or TaskCanceledException or ObjectDisposedException or InvalidOperationException)
        {
            return default;
        }
    }
}
