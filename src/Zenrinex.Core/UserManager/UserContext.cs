/*
 * Gives static access to the current request's HttpContext, building a new HttpContextAccessor on
 * every read.
 */
using Microsoft.AspNetCore.Http;

namespace Zenrinex.Core.UserManager
{
    public static class UserContext
    {
        /// <summary>
        /// 当前请求的 HttpContext
        /// </summary>
        public static HttpContext Context => new HttpContextAccessor().HttpContext;
    }
}
