namespace AlbeLix.Encryption.BCrypt
{
    /// <summary>
    /// bcrypt hashing, handed on to the BCrypt.Net-Next package.
    /// </summary>
    public static class BCrypt
    {
        /// <param name="salt">a full bcrypt salt such as "$2a$04$" and 22 characters</param>
        public static string HashPassword(string password, string salt)
        {
            return global::BCrypt.Net.BCrypt.HashPassword(password, salt);
        }
    }
}
