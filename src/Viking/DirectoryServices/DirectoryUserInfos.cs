namespace Viking.DirectoryServices
{
    /// <summary>
    /// Represents an Active Directory authenticated user.
    /// </summary>
    public class DirectoryUserInfos
    {
        private string      authType;
        /// <summary>
        /// Groups are held as one string, exactly as passed in, and are never split here.
        /// </summary>
        private string      groups;
        private DirectoryUsername username;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryUserInfos"/> class.
        /// </summary>
        /// <param name="authType">Type of the auth.</param>
        /// <param name="domain">The domain.</param>
        /// <param name="login">The login.</param>
        /// <param name="groups">The groups.</param>
        public DirectoryUserInfos(string authType, string domain, string login, string groups)
        {
            this.authType   = authType;
            // Domain and login are kept together in a DirectoryUsername, so ToString gives the
            // DOMAIN\Login form.
            this.username   = new DirectoryUsername(domain, login);
            this.groups     = groups;
        }
        /// <summary>
        /// Gets the type of the auth.
        /// </summary>
        /// <value>The type of the auth.</value>
        public string AuthType
        {
            get { return this.authType; }
        }
        /// <summary>
        /// Gets the username.
        /// </summary>
        /// <value>The username.</value>
        public DirectoryUsername Username
        {
            get { return this.username; }
        }
        /// <summary>
        /// Gets the groups.
        /// </summary>
        /// <value>The groups.</value>
        public string Groups
        {
            get { return this.groups; }
        }
    }
}
