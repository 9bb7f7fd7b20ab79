/*
 * Lists three grant type names: code, refresh_token and authorization_code.
 */
namespace Calrara.Sdk.Models.IdMe
{
    public enum GrantType
    {
        code,
        refresh_token,
        authorization_code
    }
}
