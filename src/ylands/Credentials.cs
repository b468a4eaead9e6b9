namespace ylands
{
    using System;

    /// <summary>
    /// Provides access to the credentials of currently logged-in user.
    /// </summary>
    public static class Credentials
    {
        /// <summary>
        /// Gets the UserName of the currently logged-in user. When using the public SDK in development,
        /// anonymous mode, in standalone player, this will be in the form
        /// "loginname@machinename".
        /// </summary>
        public static string UserName
        {
            get
            {
                // With no account name, this falls back to a local name such as "player@HOST".
                var userName = global::Base.GarleVex.Account.Instance.UserName;
                return userName ?? LocalName;
            }
        }

        /// <summary>
        /// Gets the Id of the currently logged-in user. When using the public SDK in development,
        /// anonymous mode, in standalone player, this will be in the form
        /// "loginname@machinename#ID".
        /// </summary>
        public static string Id
        {
            get
            {
                var id = global::Base.GarleVex.Account.Instance.Id;
                switch (id)
                {
                    case null:
                        // "#ID" is a literal suffix, giving for example "player@HOST#ID".
                        return LocalName + "#ID";
                    default:
                        return id;
                }
            }
        }

        private static string LocalName
        {
            get { return Environment.UserName + "@" + Environment.MachineName; }
        }
    }
}
