namespace AlbeLix
{
    /// <summary>
    /// The Windows versions WindowsVersionInfo tells apart; Windows_XP is another name for WinXP.
    /// </summary>
    public enum WindowsVersion
    {
        unknownVersion,
        Win98,
        WinME,
        WinNT,
        Win2000,
        WinXP,
        WinServer2003,
        WinVista,
        Win7,
        Win8,
        Win81,
        Win10,
        Windows_XP = WinXP
    }

    /// <summary>
    /// Its names are appended to WindowsVersionInfo.VersionString.
    /// </summary>
    public enum WindowsVersionBitness
    {
        x32bit,
        x64bit
    }
}
