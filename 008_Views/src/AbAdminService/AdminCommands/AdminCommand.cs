using System;

namespace AbAdminService.AdminCommands
{
    /// <summary>
    /// A task that may need administrator rights, run through AdminHelper.ExecuteCommand.
    /// </summary>
    [Serializable]
    public abstract class AdminCommand
    {
        public abstract object Execute();
    }
}
