/*
 * Wraps a single Active string as the section that WebConfigSettings serializes under the JSON
 * name ePOS-Print, with equality on that string.
 */
using System;

namespace GaldaRia.Epos.WebConfig
{
    public class EposPrint : NotifyPropertyChangedHelper, IEquatable<EposPrint>
    {
        private string active;

        public string Active
        {
            get => active;
            set => DoChange(ref active, value, "Active");
        }

        public override bool Equals(object obj)
        {
            EposPrint other = obj as EposPrint;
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
                // Yields 391 plus the hash of Active, or 0 when Active is null, since ?? applies
                // to the whole sum.
                return 17 * 23 + Active?.GetHashCode() ?? 0;
            }
        }

        public bool Equals(EposPrint other)
        {
            if (other == null)
            {
                return false;
            }
            if (this == other)
            {
                return true;
            }

            // object.Equals treats two nulls as equal and compares strings ordinally, so null and
            // an empty string differ.
            return other != null &&
                   object.Equals(Active, other.Active);
        }
    }
}
