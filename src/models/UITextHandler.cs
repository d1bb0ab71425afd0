using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Uninstaller.AgentUtil;

namespace Uninstaller.models
{
    /// <summary>
    /// Localised screen texts, read from conf\uemsagentuninstaller.properties beside the
    /// executable. The English defaults of I18Keys stand for any key the file lacks.
    /// </summary>
    public static class UITextHandler
    {
        private static Dictionary<string, string> loadedTexts = new Dictionary<string, string>();

        public static void LoadRequiredTexts()
        {
            try
            {
                string propertiesPath = GlobalVariables.gv_app_dir + "conf\\uemsagentuninstaller.properties";
                Dictionary<string, string> texts = new Dictionary<string, string>();
                foreach (string line in File.ReadAllLines(propertiesPath, Encoding.UTF8))
                {
                    string[] keyValue = line.Split(new[] { '=' }, 2);
                    string key = keyValue[0].Trim();
                    if (keyValue.Length == 2 && I18Keys.defaultValuesForI18Keys.ContainsKey(key))
                        texts[key] = keyValue[1].Trim();
                }
                loadedTexts = texts;
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("LoadRequiredTexts : Exception caught : {0}", ex.Message);
            }
        }

        /// <summary>
        /// The loaded text, else the English default, else the key itself.
        /// </summary>
        public static string GetI18ValueForKey(string key)
        {
            string value;
            if (loadedTexts.TryGetValue(key, out value) || I18Keys.defaultValuesForI18Keys.TryGetValue(key, out value))
                return value;
            return key;
        }
    }
}
