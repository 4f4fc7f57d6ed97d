namespace Viking.DirectoryServices
{
    /// <summary>
    /// Represents an Active Directory user information in this schema «DOMAIN\Login».
    /// </summary>
    public class DirectoryUsername
    {
        private string domain;
        private string login;
        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryUsername"/> class.
        /// </summary>
        /// <param name="domain">The domain.</param>
        /// <param name="login">The login.</param>
        public DirectoryUsername(string domain, string login)
        {
            this.domain = domain;
            this.login = login;
        }
        /// <summary>
        /// Gets the domain.
        /// </summary>
        /// <value>The domain.</value>
        public string Domain
        {
            get { return this.domain; }
        }
        /// <summary>
        /// Gets the login.
        /// </summary>
        /// <value>The login.</value>
        public string Login
        {
            get { return this.login; }
        }
        public override string ToString()
        {
            // Only the domain is upper-cased, so ("corp", "jdoe") gives "CORP\jdoe". A null domain
            // throws NullReferenceException.
            return this.domain.ToUpper()+"\\"+this.login;
        }
    }
}
