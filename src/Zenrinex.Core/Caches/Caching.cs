/*
 * Puts IMemoryCache behind the async ICaching interface; both methods finish synchronously and
 * return completed tasks.
 */
using Microsoft.Extensions.Caching.Memory;

namespace Zenrinex.Core.Caches
{
    public interface ICaching
    {
        Task<T> GetAsync<T>(string key);
        Task SetAsync<T>(string key, T value);
    }

    /// <summary>
    /// 内存缓存
    /// </summary>
    public class Caching(IMemoryCache cache) : ICaching
    {
        public Task<T> GetAsync<T>(string key)
        {
            // A missing key gives default(T), so a miss on a value type reads as 0.
            return Task.FromResult(cache.Get<T>(key));
        }

        public Task SetAsync<T>(string key, T value)
        {
            // No expiry options are passed, so an entry stays until replaced or removed by the
            // cache.
            cache.Set(key, value);
            return Task.CompletedTask;
        }
    }
}
