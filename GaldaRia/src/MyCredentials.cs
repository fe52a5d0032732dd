/*
 * Pairs a NetworkCredential with an authentication-type string. It is built either from a user
 * name and password or from an existing credential, and neither value can change after
 * construction.
 */
using System.Net;

namespace GaldaRia
{
    public class MyCredentials
    {
        public MyCredentials(string username, string password, string authType)
        {
            this.Credentials = new NetworkCredential(username, password);
            this.AuthType = authType;
        }

        public MyCredentials(string authType, NetworkCredential cred)
        {
            this.Credentials = cred;
            this.AuthType = authType;
        }

        public NetworkCredential Credentials { get; }

        public string AuthType { get; }
    }
}
