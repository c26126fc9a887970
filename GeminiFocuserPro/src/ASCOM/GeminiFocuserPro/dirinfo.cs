/*
 * Exposes a project path that is always the relative current directory.
 */
namespace ASCOM.GeminiFocuserPro
{
    public static class dirinfo
    {
        /// <summary>
        /// Being relative, the path resolves against the process working directory.
        /// </summary>
        public static string PROJECT_PATH => ".";
    }
}
