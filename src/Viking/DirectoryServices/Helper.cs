/*
 * Wraps System.DirectoryServices to check credentials and list a user's groups, either in the
 * machine's domain over LDAP or among local accounts over WinNT. The domain and local root entries
 * are created once, lazily, under a shared lock, and bound at creation. The authentication methods
 * signal failure by throwing when the bind happens; the lookup methods strip any DOMAIN\ prefix,
 * find the account and return its name, domain and '|'-joined groups, or null when nothing
 * matches.
 */
using System;
using System.Collections;
using System.DirectoryServices;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;

namespace Viking.DirectoryServices
{
    /// <summary>
    /// Provides common method to handle Active Directory (LDAP)
    /// </summary>
    public static class DirectoryHelper
    {
        private static DirectoryEntry domainRoot;
        private static DirectoryEntry localRoot;
        private static object padLock = "For locking";

        private static DirectoryEntry GetDomainRoot()
        {
            // The outer test skips the lock once the entry exists; the inner one keeps two threads
            // from both creating it.
            if (domainRoot == null)
            {
                lock (padLock)
                {
                    if (domainRoot == null)
                    {
                        string domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                        string[] domainNames = domain.Split('.');
                        StringBuilder ldapRoot = new StringBuilder();
                        ldapRoot.Append("LDAP://");
                        foreach (string name in domainNames)
                            ldapRoot.AppendFormat("DC={0},", name);
                        // remove last ,
                        ldapRoot.Remove(ldapRoot.Length - 1, 1);
                        // load current domain infos
                        domainRoot = new DirectoryEntry(ldapRoot.ToString());
                        // Reading NativeObject forces the bind, so a bad path or unreachable
                        // server fails here rather than on first use.
                        object nativeObject = domainRoot.NativeObject;
                    }
                }
            }
            return domainRoot;
        }
        private static DirectoryEntry GetLocalRoot()
        {
            if (localRoot == null)
            {
                lock (padLock)
                {
                    if (localRoot == null)
                    {
                        localRoot = new DirectoryEntry("WinNT://.");
                        object nativeObject = localRoot.NativeObject;
                    }
                }
            }
            return localRoot;
        }
        /// <summary>
        /// Escapes a value for use inside an LDAP search filter.
        /// </summary>
        /// <param name="value">The value to escape.</param>
        /// <returns>The escaped value.</returns>
        private static string EscapeLdapFilterValue(string value)
        {
            // Escapes characters that have meaning in a search filter as a backslash and two hex
            // digits, so a*b becomes a\2ab and matches literally.
            StringBuilder escaped = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }
        /// <summary>
        /// Authenticates the domain user.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <exception cref="System.Runtime.InteropServices.COMException">Thrown in authentication is incorrect</exception>
        public static void AuthenticateDomainUser(string username, string password)
        {
            // Binds to the domain root with the given credentials; reading NativeObject performs
            // the bind, so bad credentials throw and success returns silently.
            using (DirectoryEntry ldapEntry = new DirectoryEntry(GetDomainRoot().Path, username, password, AuthenticationTypes.Secure))
            {
                object nativeObject = ldapEntry.NativeObject;
            }
        }
        /// <summary>
        /// Authenticates the local user
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <exception cref="System.Runtime.InteropServices.COMException">Thrown in authentication is incorrect</exception>
        public static void AuthenticateLocalUser(string username, string password)
        {
            using (DirectoryEntry localEntry = new DirectoryEntry("WinNT://" + Environment.MachineName, username, password))
            {
                // Enumerating the children forces the bind with the given credentials; the loop
                // stops at once because only the bind matters.
                localEntry.Children.SchemaFilter.Clear();
                localEntry.Children.SchemaFilter.Add("User");
                foreach (DirectoryEntry child in localEntry.Children)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Gets the Domain user infos.
        /// </summary>
        /// <param name="username">The username to get informations about.</param>
        /// <returns>The user infos, or <c>null</c> if the user is not found.</returns>
        public static DirectoryUserInfos GetDomainUserInfos(string username)
        {
            DirectoryUserInfos infos = null;
            // kill domain «*\»
            if (username.LastIndexOf("\\") >= 0)
            {
                username = username.Substring(username.LastIndexOf("\\") + 1);
            }
            // find groups
            StringBuilder groups = new StringBuilder();
            DirectoryEntry rootEntry = GetDomainRoot();
            DirectorySearcher searcher = new DirectorySearcher(rootEntry);
            string filterName = EscapeLdapFilterValue(username);
            // Matches a user by cn or SAMAccountName; FindOne returns the first match, or null
            // when there is none.
            searcher.Filter = "(&(objectClass=user)(|(cn=" + filterName + ")(SAMAccountName=" + filterName + ")))";
            searcher.PropertiesToLoad.Add("MemberOf");
            SearchResult res = searcher.FindOne();
            if (res != null)
            {
                for (int i = 0 ; i < res.Properties["MemberOf"].Count ; i++)
                {
                    string current = res.Properties["MemberOf"][i].ToString();
                    // Splitting on commas not preceded by a backslash keeps escaped commas in the
                    // first part. For CN=Sales\, East,OU=Groups,DC=corp,DC=com the first part is
                    // CN=Sales\, East; cutting after the first '=' and unescaping gives Sales,
                    // East.
                    string groupName = Regex.Split(current, @"(?<!\\),")[0].Substring(current.IndexOf("=") + 1).Replace("\\,", ",");
                    groups.AppendFormat("|{0}", groupName);
                }
                string[] parts = Regex.Split(res.Path.Split('/')[2], @"(?<!\\),"); // "\," is a comma inside a name
                // The returned name is the value of the first part of the distinguished name,
                // which can differ from the name searched for.
                string logonName = parts[0].Split('=')[1].Replace("\\,", ",");
                // domain
                string domain = string.Empty;
                // Walks DC parts from the right, so the last one kept is the leftmost:
                // DC=corp,DC=example,DC=com gives corp.
                for (int i = parts.Length - 1 ; parts[i].StartsWith("DC=") ; i--)
                {
                    domain = parts[i].Split('=')[1];
                }
                // Each group was prefixed with '|', trimmed once here: |A|B becomes A|B, and no
                // groups gives an empty string.
                infos = new DirectoryUserInfos("Kerberos", domain, logonName, groups.ToString().TrimStart('|'));
            }
            return infos;
        }
        /// <summary>
        /// Gets the local user infos.
        /// </summary>
        /// <param name="username">The username to get informations about.</param>
        /// <returns>The user infos, or <c>null</c> if the user is not found.</returns>
        public static DirectoryUserInfos GetLocalUserInfos(string username)
        {
            DirectoryUserInfos infos = null;
            // kill domain «*\»
            if (username.LastIndexOf("\\") >= 0)
            {
                username = username.Substring(username.LastIndexOf("\\") + 1);
            }
            // find groups
            StringBuilder groups = new StringBuilder();
            DirectoryEntry rootEntry = GetLocalRoot();
            // The filter is set on the shared local root and limits enumeration to User objects.
            rootEntry.Children.SchemaFilter.Clear();
            rootEntry.Children.SchemaFilter.Add("User");
            foreach (DirectoryEntry child in rootEntry.Children)
            {
                // Names compare case-insensitively; the loop stops at the first match, and null is
                // returned when none matches.
                if (child.Name.ToUpperInvariant() == username.ToUpperInvariant())
                {
                    // The ADSI Groups method yields group objects; each is wrapped in a
                    // DirectoryEntry only to read its path, whose last '/' segment is the group
                    // name.
                    foreach (object group in (IEnumerable)child.Invoke("Groups", new object[0]))
                    {
                        using (DirectoryEntry childGroup = new DirectoryEntry(group))
                        {
                            string adsPath = childGroup.Path;
                            string groupName = adsPath.Substring(adsPath.LastIndexOf("/") + 1);
                            groups.AppendFormat("|{0}", groupName);
                        }
                    }
                    // The machine name fills the domain field, and the name keeps the case stored
                    // on the account.
                    infos = new DirectoryUserInfos("NTLM", Environment.MachineName, child.Name, groups.ToString().TrimStart('|'));
                    break;
                }
            }
            return infos;
        }
    }
}
