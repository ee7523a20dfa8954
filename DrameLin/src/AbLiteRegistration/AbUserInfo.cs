namespace AbLiteRegistration
{
    /// <summary>
    /// The details a user gives when registering.
    /// </summary>
    public class AbUserInfo
    {
        /// <summary>
        /// The user's id at the registration service, if it gave one.
        /// </summary>
        public string abid { get; set; }

        public string email { get; set; }

        public string firstName { get; set; }

        public string lastName { get; set; }
    }
}
