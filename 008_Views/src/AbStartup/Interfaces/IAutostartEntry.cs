namespace AbStartup.Interfaces
{
    /// <summary>
    /// A program started at logon.
    /// </summary>
    public interface IAutostartEntry
    {
        /// <summary>
        /// The Run value's name or the Startup file's name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The full path of the Run key holding the value; null for a Startup file.
        /// </summary>
        string RegistryKeyPath { get; }

        /// <summary>
        /// The Startup file's full path; null for a Run value.
        /// </summary>
        string FilePath { get; }
    }
}
