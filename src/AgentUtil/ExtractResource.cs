using System.IO;
using System.Reflection;

namespace Uninstaller.AgentUtil
{
    public static class ExtractResource
    {
        /// <summary>
        /// Writes the manifest resource of this assembly to filePath, overwriting it. False when
        /// there is no such resource.
        /// </summary>
        public static bool ExtractResourceToFile(string resourceName, string filePath)
        {
            using (Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (resource == null)
                    return false;
                using (FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    resource.CopyTo(file);
                }
            }
            return true;
        }
    }
}
