/*
 * Exposes the signed-in user as read-only views over the current request's claims. App.User
 * returns a new AspNetUser on every access, and each member reads its claim again through
 * UserContext.Context, so nothing is cached between reads.
 */
using System.Security.Claims;
using Zenrinex.Core.UserManager;

namespace Zenrinex.Core
{
    public static class App
    {
        /// <summary>
        /// 当前登录用户(取自当前请求的声明)
        /// </summary>
        public static AspNetUser User => new AspNetUser();
    }

    /// <summary>
    /// ID passes the claim text to Convert.ToInt64, which turns a null string into 0, so a missing
    /// context or claim reads as user 0 and non-numeric text throws FormatException.
    /// </summary>
    public class AspNetUser
    {
        /// <summary>
        /// 语言声明类型
        /// </summary>
        public const string LangIdClaimType = "LangId";

        /// <summary>
        /// 用户ID(声明 ClaimTypes.NameIdentifier)
        /// </summary>
        public long ID => Convert.ToInt64(GetClaimValue(ClaimTypes.NameIdentifier));

        /// <summary>
        /// 语言ID(声明 LangId)
        /// </summary>
        public int? GetLangId()
        {
            // TryParse fails on both null and non-numeric text, so either case gives null instead
            // of an error.
            return int.TryParse(GetClaimValue(LangIdClaimType), out int langId) ? langId : null;
        }

        private static string GetClaimValue(string claimType)
        {
            // FindFirst returns the first claim of that type; a null Context or a missing claim
            // yields null.
            return UserContext.Context?.User.FindFirst(claimType)?.Value;
        }
    }
}
