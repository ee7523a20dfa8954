using AbAdminService.AdminCommands;

namespace AbAdminService
{
    public static class AdminHelper
    {
        /// <summary>
        /// Runs an admin command and returns its result. The command runs in this process, with
        /// this process's rights.
        /// </summary>
        public static object ExecuteCommand(AdminCommand command)
        {
            return command.Execute();
        }
    }
}
