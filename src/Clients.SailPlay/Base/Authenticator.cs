/*
 * Authenticates each RestSharp request. It asks the login client for a token, then adds the
 * department id and that token as request parameters. When no token comes back, it logs the reason
 * and throws AuthenticationException instead of adding anything.
 */
using System.Security.Authentication;
using System.Threading.Tasks;
using Clients.SailPlay.Interfaces;
using Clients.SailPlay.Models;
using RestSharp;
using RestSharp.Authenticators;
using Serilog;

namespace Clients.SailPlay.Base
{
    /// <summary>
    /// Добавляет к каждому запросу раздел и токен, полученный через <see cref="ILoginClient"/>
    /// </summary>
    public class Authenticator : IAuthenticator
    {
        private readonly ILoginClient _loginClient;
        private readonly SailPlayConfig _sailPlayConfig;
        private readonly ILogger _logger;

        public Authenticator(ILoginClient loginClient, SailPlayConfig sailPlayConfig, ILogger logger)
        {
            _loginClient = loginClient;
            _sailPlayConfig = sailPlayConfig;
            _logger = logger;
        }

        public ValueTask Authenticate(RestClient client, RestRequest request)
        {
            // Login is called on every request, so whether a token is reused or fetched again
            // depends on the login client.
            var response = _loginClient.Login();
            var token = response?.Data?.Token;
            if (string.IsNullOrWhiteSpace(token))
            {
                // The reason falls back from the server's message to the transport error text,
                // then to a fixed text, so the exception always has a message.
                var message = response?.Data?.Message ?? response?.ErrorMessage ?? "No token received";
                _logger?.Information("Authentication failed: {ErrorMessage}", message);
                throw new AuthenticationException(message);
            }

            // AddOrUpdateParameter replaces instead of adding, so a request that SafeExecute sends
            // again still carries one department id and one token.
            request.AddOrUpdateParameter("store_department_id", _sailPlayConfig.StoreDepartmentId);
            request.AddOrUpdateParameter("token", token);

            // All work here is synchronous, so a completed default ValueTask is returned.
            return default;
        }
    }
}
