/*
 * Serializes an object to JSON with Json.NET's default settings.
 */
using Newtonsoft.Json;

namespace JalviNo.Kernel
{
    public static class Utility
    {
        public static string JsonSerialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
