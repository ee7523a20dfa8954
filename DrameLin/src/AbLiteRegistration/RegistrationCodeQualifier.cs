namespace AbLiteRegistration
{
    /// <summary>
    /// The registration service's answer to a request for the activation email.
    /// </summary>
    public enum RegistrationCodeQualifier
    {
        /// <summary>
        /// The user is already registered for this program.
        /// </summary>
        KNOWN_APP_REQUEST,

        /// <summary>
        /// The request was accepted: the activation email is on its way.
        /// </summary>
        UP_LEVEL_APP_REQUEST,

        /// <summary>
        /// The service could not be reached.
        /// </summary>
        NO_INTERNET_ACCESS,

        /// <summary>
        /// The service refused the request.
        /// </summary>
        INVALID_REQUEST
    }
}
