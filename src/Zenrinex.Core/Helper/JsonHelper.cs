/*
 * Deserializes JSON text into T with Json.NET's default settings.
 */
using Newtonsoft.Json;

namespace Zenrinex.Core.Helper
{
    public static class JsonHelper
    {
        public static T JsonToObj<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
