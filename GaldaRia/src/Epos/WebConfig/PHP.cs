/*
 * Holds a time difference and a time zone, both kept as strings, as the PHP section of
 * WebConfigSettings, compared by value across the two.
 */
namespace GaldaRia.Epos.WebConfig
{
    public class PHP : NotifyPropertyChangedHelper, System.IEquatable<PHP>
    {
        private string timeDifference;
        private string timeZone;

        public string TimeDifference
        {
            get => timeDifference;
            set => DoChange(ref timeDifference, value, "TimeDifference");
        }

        public string TimeZone
        {
            get => timeZone;
            set => DoChange(ref timeZone, value, "TimeZone");
        }

        public override bool Equals(object obj)
        {
            PHP php = obj as PHP;
            if (php == null)
            {
                return false;
            }
            return Equals(php);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17 * 23;
                // A null TimeDifference turns the parenthesized sum into null and ?? makes it 0,
                // so hash restarts at 0 before TimeZone is added. A null TimeZone makes the whole
                // result 0.
                hash = (hash + TimeDifference?.GetHashCode() ?? 0) * 23;
                return hash + TimeZone?.GetHashCode() ?? 0;
            }
        }

        public bool Equals(PHP other)
        {
            if (other == null)
            {
                return false;
            }
            if (this == other)
            {
                return true;
            }

            // Both strings are compared with object.Equals, so a pair of nulls matches but null
            // and empty differ.
            return other != null &&
                object.Equals(TimeDifference, other.TimeDifference) &&
                object.Equals(TimeZone, other.TimeZone);
        }
    }
}
