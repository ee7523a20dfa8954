namespace MalwareTerminator.Entities
{
    /// <summary>
    /// One thing a scan found for a definition. Remove undoes it.
    /// </summary>
    public abstract class UnwantedStuff
    {
        public abstract void Remove();
    }
}
