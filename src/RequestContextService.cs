/*
 * Keeps the current user's login in a static `AsyncLocal` shared by all instances, so it follows
 * the async flow, not the object. The constructor takes the HTTP user's name when one is present.
 * Background work can instead start a user context and dispose it to clear the name. Reading
 * `UserName` with neither set throws.
 */
namespace Cyriren.Mdm;

using System;
using System.Threading;
using Microsoft.AspNetCore.Http;

internal class RequestContextService : IRequestContextService
{
    /// <summary>
    /// Holds a mutable holder object. Flows that share the same holder instance see each other's
    /// field changes, even though reassigning `Value` does not flow back to callers.
    /// </summary>
    private static readonly AsyncLocal<UserHolder> _currentContext = new();

    private class UserContext : IDisposable
    {
        public UserContext()
        {
            // Assumes `StartUserContext` has just set a holder. The context registers itself as
            // the owner so that only it can clear the user later.
            _currentContext.Value!.DisposableObject = this;
        }

        public void Dispose()
        {
            // Only the owning context clears the user. If a newer context has taken over the
            // holder, disposing this one changes nothing.
            if (_currentContext.Value?.DisposableObject == this)
            {
                _currentContext.Value.DisposableObject = null;
                _currentContext.Value.User = null;
            }
        }
    }

    private class UserHolder
    {
        public object? DisposableObject;
        public string? User;
    }

    public RequestContextService(IHttpContextAccessor httpContextAccessor)
    {
        // Without an HTTP context or an authenticated name, nothing is set, and any user already
        // in the async flow is kept.
        var httpUserLogin = httpContextAccessor?.HttpContext?.User.Identity?.Name;

        if (httpUserLogin != null)
        {
            // Set synchronously in the constructor, so the value is visible to the code that
            // resolved this service in the same flow.
            _currentContext.Value = new UserHolder
            {
                User = httpUserLogin,
            };
        }
    }

    public string UserName
    {
        get
        {
            var userName = _currentContext.Value?.User;
            if (userName == null)
            {
                throw new Exception("Не удалось определить контекст пользователя");
            }

            return userName;
        }
    }

    /// <summary>
    /// Meant for flows without an HTTP user. It throws if a user is already set, whether by HTTP or
    /// an earlier context that has not been disposed.
    /// </summary>
    public IDisposable StartUserContext(string userName)
    {
        if (_currentContext.Value?.User != null)
        {
            throw new Exception($"Попытка переопределить контекст пользователя");
        }

        _currentContext.Value = new UserHolder
        {
            User = userName,
        };

        // Disposing the returned object clears the user name from the shared holder.
        return new UserContext();
    }
}
