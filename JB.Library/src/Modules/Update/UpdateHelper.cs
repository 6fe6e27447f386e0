using System.Diagnostics;

namespace JB.Modules.Update
{
    public static class UpdateHelper
    {
        /// <summary>
        /// Starts a program with administrator rights (the user is asked by Windows).
        /// </summary>
        public static Process ElevateProcess(string fileName, string workingDirectory, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments ?? string.Empty)
            {
                UseShellExecute = true,
                Verb = "runas"
            };
            if (workingDirectory != null)
                startInfo.WorkingDirectory = workingDirectory;
            return Process.Start(startInfo);
        }
    }
}
