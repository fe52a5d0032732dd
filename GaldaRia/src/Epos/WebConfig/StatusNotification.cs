/*
 * Holds the status notification settings of WebConfigSettings as strings: an ID, a name, a
 * password, one URL, one interval, an Active string and three Use* strings. Setters forward the
 * value and the property's name to the inherited DoChange. Equals and GetHashCode both cover every
 * property except Password, which keeps the two consistent with each other.
 */
using System;

namespace GaldaRia.Epos.WebConfig
{
    public class StatusNotification : NotifyPropertyChangedHelper, IEquatable<StatusNotification>
    {
        private string active;
        private string id;
        private string interval;
        private string name;
        private string password;
        private string url;
        private string useProxy;
        private string useServerAuthentication;
        private string useUrlEncode;

        public string Active
        {
            get => active;
            set => DoChange(ref active, value, "Active");
        }

        public string ID
        {
            get => id;
            set => DoChange(ref id, value, "ID");
        }

        public string Interval
        {
            get => interval;
            set => DoChange(ref interval, value, "Interval");
        }

        public string Name
        {
            get => name;
            set => DoChange(ref name, value, "Name");
        }

        /// <summary>
        /// Password is excluded from equality and hashing. Changing only the password therefore
        /// leaves an instance equal to a copy made before the change, such as one inside a
        /// MivolixWebConfig.Clone result.
        /// </summary>
        public string Password
        {
            get => password;
            set => DoChange(ref password, value, "Password");
        }

        public string Url
        {
            get => url;
            set => DoChange(ref url, value, "Url");
        }

        public string UseProxy
        {
            get => useProxy;
            set => DoChange(ref useProxy, value, "UseProxy");
        }

        public string UseServerAuthentication
        {
            get => useServerAuthentication;
            set => DoChange(ref useServerAuthentication, value, "UseServerAuthentication");
        }

        public string UseUrlEncode
        {
            get => useUrlEncode;
            set => DoChange(ref useUrlEncode, value, "UseUrlEncode");
        }

        public override bool Equals(object obj)
        {
            StatusNotification other = obj as StatusNotification;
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
                // Starts at 17 * 23 = 391. With every property set, the value is ((391 + hActive)
                // * 23 + hID) * 23 and so on through UseUrlEncode, which is added last without a
                // further multiply, wrapping on overflow.
                int hash = 17 * 23;
                // A null property turns its step's sum into null, which ?? replaces with 0 after
                // the addition, so the running value drops to 0 at that step.
                hash = (hash + Active?.GetHashCode() ?? 0) * 23;
                hash = (hash + ID?.GetHashCode() ?? 0) * 23;
                hash = (hash + Interval?.GetHashCode() ?? 0) * 23;
                hash = (hash + Name?.GetHashCode() ?? 0) * 23;
                hash = (hash + Url?.GetHashCode() ?? 0) * 23;
                hash = (hash + UseProxy?.GetHashCode() ?? 0) * 23;
                hash = (hash + UseServerAuthentication?.GetHashCode() ?? 0) * 23;
                return hash + UseUrlEncode?.GetHashCode() ?? 0;
            }
        }

        public bool Equals(StatusNotification other)
        {
            if (other == null)
            {
                return false;
            }
            // Returns true at once when this == other, skipping the eight property comparisons.
            if (this == other)
            {
                return true;
            }

            // Strings compare case-sensitively through object.Equals, so "True" and "true" in
            // Active differ, while two nulls match.
            return other != null &&
                   object.Equals(Active, other.Active) &&
                   object.Equals(ID, other.ID) &&
                   object.Equals(Interval, other.Interval) &&
                   object.Equals(Name, other.Name) &&
                   object.Equals(Url, other.Url) &&
                   object.Equals(UseProxy, other.UseProxy) &&
                   object.Equals(UseServerAuthentication, other.UseServerAuthentication) &&
                   object.Equals(UseUrlEncode, other.UseUrlEncode);
        }
    }
}
