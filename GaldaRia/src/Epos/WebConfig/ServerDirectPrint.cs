/*
 * Holds the server direct print settings as plain strings: an ID, a name, a password, three URLs,
 * three intervals, a cut reserve timeout, Active and three Use* strings. Every setter passes the
 * new value and the property's name to the inherited DoChange. No value is parsed or checked, so
 * numbers and on/off values stay text exactly as given. Equality and hashing cover every property
 * except Password, so WebConfigSettings treats two sections that differ only in Password as the
 * same.
 */
using System;

namespace GaldaRia.Epos.WebConfig
{
    public class ServerDirectPrint : NotifyPropertyChangedHelper, IEquatable<ServerDirectPrint>
    {
        private string _active;
        private string _cutReserveTimeout;
        private string _id;
        private string _interval1;
        private string _interval2;
        private string _interval3;
        private string _name;
        /// <summary>
        /// Password is left out of both GetHashCode and Equals. If it is ever added to GetHashCode
        /// it must also be added to Equals, or objects that compare equal could hash differently.
        /// </summary>
        private string _password;
        private string _url1;
        private string _url2;
        private string _url3;
        private string _useProxy;
        private string _useServerAuthentication;
        private string _useUrlEncode;

        public string Active
        {
            get => _active;
            set => DoChange(ref _active, value, "Active");
        }

        public string CutReserveTimeout
        {
            get => _cutReserveTimeout;
            set => DoChange(ref _cutReserveTimeout, value, "CutReserveTimeout");
        }

        public string ID
        {
            get => _id;
            set => DoChange(ref _id, value, "ID");
        }

        public string Interval1
        {
            get => _interval1;
            set => DoChange(ref _interval1, value, "Interval1");
        }

        public string Interval2
        {
            get => _interval2;
            set => DoChange(ref _interval2, value, "Interval2");
        }

        public string Interval3
        {
            get => _interval3;
            set => DoChange(ref _interval3, value, "Interval3");
        }

        public string Name
        {
            get => _name;
            set => DoChange(ref _name, value, "Name");
        }

        public string Password
        {
            get => _password;
            set => DoChange(ref _password, value, "Password");
        }

        public string Url1
        {
            get => _url1;
            set => DoChange(ref _url1, value, "Url1");
        }

        public string Url2
        {
            get => _url2;
            set => DoChange(ref _url2, value, "Url2");
        }

        public string Url3
        {
            get => _url3;
            set => DoChange(ref _url3, value, "Url3");
        }

        public string UseProxy
        {
            get => _useProxy;
            set => DoChange(ref _useProxy, value, "UseProxy");
        }

        public string UseServerAuthentication
        {
            get => _useServerAuthentication;
            set => DoChange(ref _useServerAuthentication, value, "UseServerAuthentication");
        }

        public string UseUrlEncode
        {
            get => _useUrlEncode;
            set => DoChange(ref _useUrlEncode, value, "UseUrlEncode");
        }

        public override bool Equals(object obj)
        {
            // as yields null for a null argument or for an object of another type, and both return
            // false. Instances of a subclass of ServerDirectPrint go on to the typed Equals.
            ServerDirectPrint other = obj as ServerDirectPrint;
            if (other == null)
            {
                return false;
            }
            return Equals(other);
        }

        public override int GetHashCode()
        {
            // Lets the repeated multiplication by 23 wrap on overflow instead of throwing, even if
            // the project enables checked arithmetic.
            unchecked
            {
                int hash = 17 * 23;
                // Each step adds one property's hash and multiplies by 23, starting from 17 * 23 =
                // 391. Because + binds tighter than ??, a null property makes that step's sum
                // null, and ?? turns it into 0, which drops everything accumulated before it.
                hash = (hash + Active?.GetHashCode() ?? 0) * 23;
                hash = (hash + CutReserveTimeout?.GetHashCode() ?? 0) * 23;
                hash = (hash + ID?.GetHashCode() ?? 0) * 23;
                hash = (hash + Interval1?.GetHashCode() ?? 0) * 23;
                hash = (hash + Interval2?.GetHashCode() ?? 0) * 23;
                hash = (hash + Interval3?.GetHashCode() ?? 0) * 23;
                hash = (hash + Name?.GetHashCode() ?? 0) * 23;
                hash = (hash + Url1?.GetHashCode() ?? 0) * 23;
                hash = (hash + Url2?.GetHashCode() ?? 0) * 23;
                hash = (hash + Url3?.GetHashCode() ?? 0) * 23;
                hash = (hash + UseProxy?.GetHashCode() ?? 0) * 23;
                hash = (hash + UseServerAuthentication?.GetHashCode() ?? 0) * 23;
                // A null UseUrlEncode makes the returned value 0, whatever the other properties
                // hold.
                return hash + UseUrlEncode?.GetHashCode() ?? 0;
            }
        }

        public bool Equals(ServerDirectPrint other)
        {
            if (other == null)
            {
                return false;
            }
            // When this == other, returns true without comparing the thirteen properties.
            if (this == other)
            {
                return true;
            }

            // The comparison stops at the first property that differs. Each property goes through
            // object.Equals, which treats two nulls as equal and compares strings
            // case-sensitively.
            return other != null &&
                    object.Equals(Active, other.Active) &&
                    object.Equals(CutReserveTimeout, other.CutReserveTimeout) &&
                    object.Equals(ID, other.ID) &&
                    object.Equals(Interval1, other.Interval1) &&
                    object.Equals(Interval2, other.Interval2) &&
                    object.Equals(Interval3, other.Interval3) &&
                    object.Equals(Name, other.Name) &&
                    object.Equals(Url1, other.Url1) &&
                    object.Equals(Url2, other.Url2) &&
                    object.Equals(Url3, other.Url3) &&
                    object.Equals(UseProxy, other.UseProxy) &&
                    object.Equals(UseServerAuthentication, other.UseServerAuthentication) &&
                    object.Equals(UseUrlEncode, other.UseUrlEncode);
        }
    }
}
