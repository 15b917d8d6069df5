namespace GroupOffice.Common
{
    /// <summary>
    /// Switches of this build of GroupOffice: https only (every request over https whatever the server's
    /// login config says), and a chat window always opened active on an incoming message.
    /// </summary>
    class BuildConfig
    {
        private static BuildConfig instance;

        /// <summary>
        /// Both switches start false and nothing here changes them, so IsHttpsOnly and
        /// IsAlwaysChatActiveOpen return false.
        /// </summary>
        private bool mHttpsOnly = false;
        private bool mAlwaysChatActiveOpen = false;

        /// <summary>
        /// Single shared instance, created on the first call.
        /// </summary>
        public static BuildConfig GetConfig()
        {
            if (instance == null)
            {
                instance = new BuildConfig();
            }
            return instance;
        }

        public bool IsHttpsOnly()
        {
            return mHttpsOnly;
        }

        public bool IsAlwaysChatActiveOpen()
        {
            return mAlwaysChatActiveOpen;
        }
    }
}
