/*
 * Parse turns the text into an IniSettings field by field, and iniSettings keeps that result in a
 * static field for later reads. Section headers are skipped, so keys from any section fill the
 * same fields. Unknown keys are ignored, and a repeated key keeps its last value.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Settings read from the ini file Resources/settings.txt: lines "key = value", with [sections],
/// and ';' or '#' comments. Read once, on first use.
/// </summary>
public class SettingsIni
{
    public class IniSettings
    {
        /// <summary>
        /// A key missing from the file leaves these defaults: empty strings, and 0 for the two
        /// ints.
        /// </summary>
        public string puzzle_package_name = string.Empty;
        public int min_memory_for_review;
        public int min_screenheight_for_review;
        public string buttons_on_index = string.Empty;
    }

    private static IniSettings settings;

    public static IniSettings iniSettings
    {
        get
        {
            if (settings == null)
            {
                settings = Parse(Resources.Load<TextAsset>("settings").text);
            }
            return settings;
        }
    }

    public static IniSettings Parse(string ini)
    {
        IniSettings result = new IniSettings();
        foreach (string rawLine in ini.Split('\n'))
        {
            // Trim also removes the '\r' that Windows line endings leave at the end of each line.
            string line = rawLine.Trim();
            // Only the first '=' splits the line, so "a = b=c" yields key "a" and value "b=c".
            int equals = line.IndexOf('=');
            if (line.Length == 0 || line[0] == ';' || line[0] == '#' || line[0] == '[' || equals < 0)
            {
                continue;
            }
            string key = line.Substring(0, equals).Trim();
            string value = line.Substring(equals + 1).Trim();
            switch (key)
            {
                case "puzzle_package_name":
                    result.puzzle_package_name = value;
                    break;
                case "min_memory_for_review":
                    // A value that is not an integer makes int.Parse throw, and Parse then returns
                    // no settings at all.
                    result.min_memory_for_review = int.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case "min_screenheight_for_review":
                    result.min_screenheight_for_review = int.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case "buttons_on_index":
                    result.buttons_on_index = value;
                    break;
            }
        }
        return result;
    }
}
