/*
 * Holds one web contents update entry as thirteen string properties, and each setter passes its
 * backing field by ref, together with the property name, to the inherited DoChange. Value equality
 * and the hash cover twelve of them, every property except Password. As a result, two entries that
 * differ only in their password count as equal and produce the same hash.
 */
using System;

namespace GaldaRia.Epos.WebConfig
{
    public class WebContentsUpdater : NotifyPropertyChangedHelper, IEquatable<WebContentsUpdater>
    {
        private string active;
        private string day;
        private string hour;
        private string minute;
        private string id;
        private string week;
        private string useServerAuthentication;
        private string useProxy;
        private string url;
        private string timeInterval;
        private string schedule;
        private string password;
        private string name;

        public string Active { get => active; set => DoChange(ref active, value, nameof(Active)); }
        public string Day { get => day; set => DoChange(ref day, value, nameof(Day)); }
        public string Hour { get => hour; set => DoChange(ref hour, value, nameof(Hour)); }
        public string ID { get => id; set => DoChange(ref id, value, nameof(ID)); }
        public string Minute { get => minute; set => DoChange(ref minute, value, nameof(Minute)); }
        public string Name { get => name; set => DoChange(ref name, value, nameof(Name)); }
        /// <summary>
        /// Password takes no part in Equals or GetHashCode.
        /// </summary>
        public string Password { get => password; set => DoChange(ref password, value, nameof(Password)); }
        public string Schedule { get => schedule; set => DoChange(ref schedule, value, nameof(Schedule)); }
        public string TimeInterval { get => timeInterval; set => DoChange(ref timeInterval, value, nameof(TimeInterval)); }
        public string Url { get => url; set => DoChange(ref url, value, nameof(Url)); }
        public string UseProxy { get => useProxy; set => DoChange(ref useProxy, value, nameof(UseProxy)); }
        public string UseServerAuthentication { get => useServerAuthentication; set => DoChange(ref useServerAuthentication, value, nameof(UseServerAuthentication)); }
        public string Week { get => week; set => DoChange(ref week, value, nameof(Week)); }

        /// <summary>
        /// Anything that isn't a WebContentsUpdater, null included, is unequal; otherwise the typed
        /// Equals decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as WebContentsUpdater;
            if (other == null)
                return false;

            return Equals(other);
        }

        /// <summary>
        /// Folds the same twelve properties as Equals, with seed 17 and factor 23, and the
        /// multiplications are unchecked so they wrap on overflow. Each step adds a nullable int,
        /// so a null property makes the sum null, and GetValueOrDefault turns that into 0 at the
        /// next step, dropping everything hashed before it. For example, with Active null the hash
        /// becomes null and the Day step starts from 0 * 23. Equal objects still hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = unchecked(17 * 23) + Active?.GetHashCode();
            hash = unchecked(hash.GetValueOrDefault() * 23) + Day?.GetHashCode();
            hash = unchecked(hash.GetValueOrDefault() * 23) + Hour?.GetHashCode();
            hash = unchecked(hash.GetValueOrDefault() * 23) + ID?.GetHashCode();
            hash = unchecked(hash.GetValueOrDefault() * 23) + Minute?.GetHashCode();
            hash = unchecked(hash.GetValueOrDefault() * 23) + Name?.GetHashCode();
            hash = unchecked(hash.GetValueOrDefault() * 23) + Schedule?.GetHashCode();
            hash = unchecked(hash.GetValueOrDefault() * 23) + TimeInterval?.GetHashCode();
            hash = unchecked(hash.GetValueOrDefault() * 23) + Url?.GetHashCode();
            hash = unchecked(hash.GetValueOrDefault() * 23) + UseProxy?.GetHashCode();
            hash = unchecked(hash.GetValueOrDefault() * 23) + UseServerAuthentication?.GetHashCode();
            hash = unchecked(hash.GetValueOrDefault() * 23) + Week?.GetHashCode();
            // A null Week leaves hash null at this point, so the method returns 0.
            return hash.GetValueOrDefault();
        }

        /// <summary>
        /// Compares with string ==, so values match ordinally by content and two null properties
        /// count as equal.
        /// </summary>
        public bool Equals(WebContentsUpdater other)
        {
            //Check whether the compared object is null.
            if (ReferenceEquals(other, null))
                return false;

            //Check whether the compared object references the same data.
            if (ReferenceEquals(this, other))
                return true;

            //Check whether the properties are equal.
            return Active == other.Active && Day == other.Day && Hour == other.Hour &&
                ID == other.ID && Minute == other.Minute && Name == other.Name &&
                Schedule == other.Schedule && TimeInterval == other.TimeInterval &&
                Url == other.Url && UseProxy == other.UseProxy &&
                UseServerAuthentication == other.UseServerAuthentication && Week == other.Week;
        }
    }
}
