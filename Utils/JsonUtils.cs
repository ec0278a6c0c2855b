using Newtonsoft.Json;

namespace Utils
{
    public static class JsonUtils
    {
        public static string ToJSON(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// Null for text that is empty or can't be read as a T.
        /// </summary>
        public static T FromJSON<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return default;
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException ex)
            {
                LogHelper.WriteLog(LogLevel.DEBUG, "JsonUtils.FromJSON can't read the text as " + typeof(T).Name, ex);
                return default;
            }
        }
    }
}
