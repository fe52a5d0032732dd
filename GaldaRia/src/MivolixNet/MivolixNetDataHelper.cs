using Newtonsoft.Json;

namespace GaldaRia.MivolixNet
{
    /// <summary>
    /// Helper with JsonConvert.Serialize/Deserialize
    /// </summary>
    public static class MivolixNetDataHelper
    {
         /// <summary>
         /// The clone is always a plain MivolixNetData, so the copy keeps only the members
         /// MivolixNetData declares and drops model-specific settings.
         /// </summary>
         public static IMivolixNetData Clone(this IMivolixNetData source)
        {
            var json = JsonConvert.SerializeObject(source);
            return JsonConvert.DeserializeObject<MivolixNetData>(json);
        }
        /// <summary>
        /// T must be deserializable from the JSON of the source's runtime type; members T lacks are
        /// dropped.
        /// </summary>
        public static T Clone<T>(this IMivolixNetData source)
        {
            var json = JsonConvert.SerializeObject(source);
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
