/*
 * Holds a pair of path strings as one section of WebConfigSettings, compared by value over both
 * strings. Each setter passes the new value and the property's name to the inherited DoChange.
 * Equals and GetHashCode let WebConfigSettings compare whole configurations section by section.
 */
namespace GaldaRia.Epos.WebConfig
{
    public class DocumentPath : NotifyPropertyChangedHelper, System.IEquatable<DocumentPath>
    {
        private string userWebAppPath;
        private string webConfigPath;

        public string UserWebAppPath
        {
            get => userWebAppPath;
            set => DoChange(ref userWebAppPath, value, "UserWebAppPath");
        }

        public string WebConfigPath
        {
            get => webConfigPath;
            set => DoChange(ref webConfigPath, value, "WebConfigPath");
        }

        public override bool Equals(object obj)
        {
            DocumentPath other = obj as DocumentPath;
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
                // Because + binds tighter than ??, a null UserWebAppPath makes the sum null and ??
                // turns it into 0. With both paths set, the result is (391 + h1) * 23 + h2, which
                // wraps on overflow.
                hash = (hash + UserWebAppPath?.GetHashCode() ?? 0) * 23;
                return hash + WebConfigPath?.GetHashCode() ?? 0;
            }
        }

        public bool Equals(DocumentPath other)
        {
            if (other == null)
            {
                return false;
            }
            if (this == other)
            {
                return true;
            }

            return other != null &&
                   object.Equals(UserWebAppPath, other.UserWebAppPath) &&
                   object.Equals(WebConfigPath, other.WebConfigPath);
        }
    }
}
