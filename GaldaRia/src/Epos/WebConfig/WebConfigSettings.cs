/*
 * Groups six configuration sections into the one settings object that MivolixWebConfig holds and
 * clones through Json.NET. Each section setter hands the new reference and its name to the
 * inherited DoChange. Equality walks the sections with object.Equals, so two settings are equal
 * when each pair of sections is equal or both are null. Hashing mixes the section hashes in the
 * same order as Equals walks them.
 */
using Newtonsoft.Json;
using System;

namespace GaldaRia.Epos.WebConfig
{
    public class WebConfigSettings : NotifyPropertyChangedHelper, IEquatable<WebConfigSettings>
    {
        private DocumentPath documentPath;
        private ServerDirectPrint serverDirectPrint;
        private PHP php;
        private StatusNotification statusNotification;
        private WebContentsUpdater webContentsUpdater;
        private EposPrint eposPrint;

        public DocumentPath DocumentPath
        {
            get => documentPath;
            set => DoChange(ref documentPath, value, "DocumentPath");
        }

        public PHP PHP
        {
            get => php;
            set => DoChange(ref php, value, "PHP");
        }

        public ServerDirectPrint ServerDirectPrint
        {
            get => serverDirectPrint;
            set => DoChange(ref serverDirectPrint, value, "ServerDirectPrint");
        }

        public StatusNotification StatusNotification
        {
            get => statusNotification;
            set => DoChange(ref statusNotification, value, "StatusNotification");
        }

        public WebContentsUpdater WebContentsUpdater
        {
            get => webContentsUpdater;
            set => DoChange(ref webContentsUpdater, value, "WebContentsUpdater");
        }

        /// <summary>
        /// The attribute only renames the property to ePOS-Print for Json.NET serialization and
        /// deserialization; the name handed to DoChange stays EposPrint.
        /// </summary>
        [JsonProperty("ePOS-Print")]
        public EposPrint EposPrint
        {
            get => eposPrint;
            set => DoChange(ref eposPrint, value, "EposPrint");
        }

        public WebConfigSettings()
        { }

        public override bool Equals(object obj)
        {
            WebConfigSettings other = obj as WebConfigSettings;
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
                int hash = 17 * 23;
                // Section hashes come from their own property values, so editing a nested string
                // changes this hash as well. A null section makes the running sum 0 through ??.
                hash = (hash + DocumentPath?.GetHashCode() ?? 0) * 23;
                hash = (hash + PHP?.GetHashCode() ?? 0) * 23;
                hash = (hash + ServerDirectPrint?.GetHashCode() ?? 0) * 23;
                hash = (hash + StatusNotification?.GetHashCode() ?? 0) * 23;
                hash = (hash + WebContentsUpdater?.GetHashCode() ?? 0) * 23;
                return hash + EposPrint?.GetHashCode() ?? 0;
            }
        }

        public bool Equals(WebConfigSettings other)
        {
            if (other == null)
            {
                return false;
            }
            if (this == other)
            {
                return true;
            }

            // object.Equals returns true for two nulls and false for one null, and otherwise calls
            // the section's Equals(object). For DocumentPath, PHP, ServerDirectPrint,
            // StatusNotification and EposPrint, that override compares property values.
            return object.Equals(DocumentPath, other.DocumentPath) &&
                   object.Equals(PHP, other.PHP) &&
                   object.Equals(ServerDirectPrint, other.ServerDirectPrint) &&
                   object.Equals(StatusNotification, other.StatusNotification) &&
                   object.Equals(WebContentsUpdater, other.WebContentsUpdater) &&
                   object.Equals(EposPrint, other.EposPrint);
        }
    }
}
