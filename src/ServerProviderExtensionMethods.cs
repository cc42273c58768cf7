/*
 * Opens a dependency scope that runs under an "Admin" user context and returns both as one
 * IServiceScope. Disposing it ends the user context before the scope. If starting the context
 * fails, the new scope is disposed and the exception is rethrown.
 */
using Microsoft.Extensions.DependencyInjection;


namespace Cyriren.Mdm;


public static class ServerProviderExtensionMethods
{
  public static IServiceScope StartAdminScope(this IServiceProvider serviceProvider)
  {
    var scope = serviceProvider.CreateScope();
    var requestContext = scope.ServiceProvider.GetRequiredService<RequestContextService>();

    try
    {
        var userContext = requestContext.StartUserContext("Admin");

        return new AdminContextScope(scope, userContext);
    }
    catch
    {
        scope.Dispose();
        throw;
    }

  }

  class AdminContextScope(IServiceScope? scope, IDisposable? userContext) : IServiceScope
  {
    private IServiceScope? _scope = scope;
    private IDisposable? _userContext = userContext;

    public IServiceProvider ServiceProvider => _scope?.ServiceProvider ?? throw new ObjectDisposedException("AdminContext");

    /// <summary>
    /// Clearing the fields makes repeated Dispose calls do nothing and makes ServiceProvider throw
    /// ObjectDisposedException afterwards.
    /// </summary>
    public void Dispose()
    {
        _userContext?.Dispose();
        _scope?.Dispose();
        _userContext = null;
        _scope = null;
    }
  }

}
