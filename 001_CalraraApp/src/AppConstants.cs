/*
 * Holds string constants: a preferences name, plus key names for stored values such as access and
 * refresh tokens, a code verifier, account data, the guest-mode flag, the last sync time and a
 * help flag.
 */
namespace Calrara.App
{
    public class AppConstants
    {
        public const string PREFS_NAME = "CalraraPrefs";

        public const string ACCESS_CODE_KEY = "AccessCode";
        public const string ACCESS_TOKEN_KEY = "AccessToken";
        public const string CODE_VERIFIER_KEY = "CodeVerifier";

        public const string REFRESH_TOKEN_KEY = "RefreshToken";
        public const string BEARER_TOKEN_KEY = "BearerToken";

        public const string ACCOUNT_MODEL_KEY = "AccountModel";
        public const string ACCOUNT_ID_KEY = "AccountId";
        public const string IS_GUEST_MODE_KEY = "IsGuestMode";

        public const string LAST_SYNC = "LastSync";

        public const string DONT_SHOW_HELP = "DontShowHelp";
    }
}
