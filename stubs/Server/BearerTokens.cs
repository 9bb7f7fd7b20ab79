// A stand-in replacement of the maker's API: the bearer JWT it hands out at sign-in and checks on every
// /api/v1 call, carrying the account id and its roles (settings section Jwt).
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Calrara.Sdk.Models.V1;
using Microsoft.IdentityModel.Tokens;

namespace Calrara.Server
{
    public class BearerTokens
    {
        private const string Issuer = "calrara-server";

        private readonly SymmetricSecurityKey _key;

        public int ExpiresIn { get; }

        public BearerTokens(IConfiguration settings)
        {
            _key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(settings["SigningKey"]));
            ExpiresIn = settings.GetValue("ExpiresIn", 86400);
        }

        /// <summary>
        /// The role claims have the full type ClaimTypes.Role, which the app reads, and the role's
        /// name in lower case.
        /// </summary>
        public string Issue(AccountModel account)
        {
            var claims = new List<Claim> { new Claim(JwtRegisteredClaimNames.Sub, account.id.ToString()) };
            foreach (var role in account.roles ?? new StandardRoles[0])
            {
                claims.Add(new Claim(ClaimTypes.Role, role.ToString().ToLowerInvariant()));
            }
            var now = DateTime.UtcNow;
            var token = new JwtSecurityToken(Issuer, Issuer, claims, now, now.AddSeconds(ExpiresIn),
                new SigningCredentials(_key, SecurityAlgorithms.HmacSha256));
            return new JwtSecurityTokenHandler().WriteToken(token);
        }

        /// <summary>
        /// The account id of a valid, unexpired "Bearer" token signed with the key, else null.
        /// </summary>
        public Guid? Validate(string authorization)
        {
            const string scheme = "Bearer ";
            if (authorization == null || !authorization.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            var parameters = new TokenValidationParameters
            {
                ValidIssuer = Issuer,
                ValidAudience = Issuer,
                IssuerSigningKey = _key,
                ClockSkew = TimeSpan.Zero
            };
            try
            {
                new JwtSecurityTokenHandler().ValidateToken(authorization.Substring(scheme.Length).Trim(), parameters, out var token);
                return Guid.TryParse(((JwtSecurityToken)token).Subject, out var id) ? id : null;
            }
            catch (Exception e) when (e is SecurityTokenException || e is ArgumentException)
            {
                return null;
            }
        }
    }
}
