/*
 * Top-level wrapper around WebConfigSettings plus a free message string. It compares by the
 * settings alone and makes a deep copy through a Json.NET round trip.
 */
using System;

namespace GaldaRia.Epos.WebConfig
{
    public class MivolixWebConfig : NotifyPropertyChangedHelper, IEquatable<MivolixWebConfig>
    {
        private WebConfigSettings setting;

        public WebConfigSettings Setting
        {
            get => setting;
            set => DoChange(ref setting, value, "Setting");
        }

        /// <summary>
        /// message takes no part in Equals or GetHashCode, so two configs that differ only in
        /// message compare equal.
        /// </summary>
        public string message { get; set; }

        public MivolixWebConfig()
        { }

        public override bool Equals(object obj)
        {
            MivolixWebConfig other = obj as MivolixWebConfig;
            if (other == null)
            {
                return false;
            }
            return Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return 17 * 23 + Setting?.GetHashCode() ?? 0;
            }
        }

        public bool Equals(MivolixWebConfig other)
        {
            if (other == null)
            {
                return false;
            }
            if (this == other)
            {
                return true;
            }

            return object.Equals(Setting, other.Setting);
        }

        public MivolixWebConfig Clone()
        {
            // Serializing and then deserializing builds a fresh object graph, so every nested
            // section in the copy is a new instance. The public message is copied too, and
            // EposPrint round-trips under its ePOS-Print JSON name.
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<MivolixWebConfig>(json);
        }
    }
}
