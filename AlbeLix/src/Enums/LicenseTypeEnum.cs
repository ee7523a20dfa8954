namespace AlbeLix.Enums
{
    /// <summary>
    /// The edition a program runs as; the names are stored in the settings.
    /// </summary>
    public enum LicenseTypeEnum
    {
        LITE,
        SHARE,
        PRO
    }
}
