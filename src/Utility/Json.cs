/*
 * JSON helpers built on System.Text.Json. ToJson keeps non-ASCII text unescaped. Clone copies an
 * object by serializing and deserializing it with default options.
 */
using System.Text.Encodings.Web;
using System.Text.Json;

namespace ALSARIA.Utility
{
    public static class Json
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string ToJson(this object obj)
        {
            // Serializing by runtime type includes the members of derived classes. A null object
            // is passed as typeof(object) and comes out as null.
            return JsonSerializer.Serialize(obj, obj == null ? typeof(object) : obj.GetType(), options);
        }
    }

    public static class Clones
    {
        /// <summary>
        /// کپی عمیق شیء (از طریق سریال کردن)
        /// </summary>
        public static T Clone<T>(this T source)
        {
            return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(source));
        }
    }
}
