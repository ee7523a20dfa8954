namespace ZenviRio.Managers
{
    /// <summary>
    /// The numeric values may be stored or passed around as integers, so keep them fixed.
    /// </summary>
    public enum ManagerType : int
    {
        MANAGER_TYPE_XML = 0,
        MANAGER_TYPE_REGISTRY = 1,
        MANAGER_TYPE_MSACCESS = 2,
        MANAGER_TYPE_INI = 3,
        FileManager = MANAGER_TYPE_XML,
    }
}
