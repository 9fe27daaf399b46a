/*
 * Loads INI-style settings into a map from section to key to value, and serves typed lookups with
 * caller defaults. The constructor reads <configName>Default.ini and then <configName>.ini from
 * the application base directory, so keys in the second file overwrite the first. Problems are
 * reported through the optional Event_ConfigMessage callback. The only missing file that throws is
 * the defaults file when RequireDefaults is set. Every getter goes through GetRawString and
 * returns its default when the section or key is absent or the text does not parse.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Galaxy.Common.Utils;

public class ConfigReader
{
    public Delegate_ConfigMessage Event_ConfigMessage;
    private readonly char[] chars_split = new char[1] { '=' };

    private readonly char[] chars_trim = new[] { ' ', '"', '\t' };
    private readonly string ConfigFile_Defaults;

    private readonly string ConfigFile_Override;
    private readonly bool _RequireDefaults;

    /// <summary>
    /// Sections and keys are matched case-sensitively with the dictionary's default string
    /// comparer.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> config_root;

    public string ConsoleHeader => "Config";

    public ConfigReader(bool RequireDefaults, Delegate_ConfigMessage MsgEvent, string configName)
    {
        if (MsgEvent != null) Event_ConfigMessage = MsgEvent;

        config_root = new Dictionary<string, Dictionary<string, string>>();
        // Paths are built by plain concatenation of this directory and the file name; the same
        // directory replaces {EXE} in values.
        var strBasePath = AppDomain.CurrentDomain.BaseDirectory;

        _RequireDefaults = RequireDefaults;

        ConfigFile_Defaults = configName + "Default.ini";
        ConfigFile_Override = configName + ".ini";

        Config_Read(strBasePath, ConfigFile_Defaults);
        Config_Read(strBasePath, ConfigFile_Override);
    }

    private void TriggerMessage(bool blError, string strMessage)
    {
        Event_ConfigMessage?.Invoke(blError, ConsoleHeader, strMessage);
    }

    private void Config_Read(string strPath, string strFile)
    {
        if (!File.Exists(strPath + strFile))
        {
            // A missing file is reported and skipped, unless it is the defaults file and defaults
            // are required.
            TriggerMessage(true, "Unable to find config override file " + strFile);
            if (strFile == ConfigFile_Defaults)
                if (_RequireDefaults)
                    throw new Exception("Unable to find default config file. " + ConfigFile_Defaults);

            return;
        }

        using var sr = new StreamReader(strPath + strFile);

        string strLine;
        var strCurrentSection = string.Empty;

        while ((strLine = sr.ReadLine()) != null)
        {
            strLine = strLine.Trim();
            // After trimming, blank lines and ';' lines are ignored; lines that are neither a
            // [section] nor contain '=' are dropped without a message.
            if (strLine == string.Empty || strLine.StartsWith(";"))
                continue;
            
            if (strLine.StartsWith("[") && strLine.EndsWith("]"))
            {
                // A repeated section heading reuses the existing map, so keys merge across
                // headings and files.
                strCurrentSection = strLine.Substring(1, strLine.Length - 2);
                if (!config_root.ContainsKey(strCurrentSection))
                    config_root.Add(strCurrentSection, new Dictionary<string, string>());
            }
            else if (strLine.Contains(chars_split[0]))
            {
                if (strCurrentSection == string.Empty)
                {
                    TriggerMessage(true, "Read config data before any section heading was found: " + strLine);
                    continue;
                }

                // Splitting at the first '=' only lets values contain '='. For example, path =
                // "{EXE}data=x" gives key path and value <base>data=x once spaces, quotes and tabs
                // are trimmed from both ends.
                var line_data = strLine.Split(chars_split, 2);
                line_data[0] = line_data[0].Trim(chars_trim);
                line_data[1] = line_data[1].Trim(chars_trim).Replace("{EXE}", strPath);
                // Pairs with an empty key or value are skipped, so an empty value leaves any
                // earlier value in place.
                if (line_data[0] == string.Empty || line_data[1] == string.Empty)
                    continue;

                if (config_root[strCurrentSection].ContainsKey(line_data[0]))
                    config_root[strCurrentSection][line_data[0]] = line_data[1];
                else
                    config_root[strCurrentSection].Add(line_data[0], line_data[1]);
            }
        }

        sr.Close();
    }

    private void Config_AddSection(string strSection)
    {
        if (!config_root.ContainsKey(strSection))
            config_root.Add(strSection, new Dictionary<string, string>());
    }

    /// <summary>
    /// Returns false and an empty string when the section or key is absent.
    /// </summary>
    private bool GetRawString(string strSection, string strKey, out string strValue)
    {
        strValue = string.Empty;

        if (!config_root.ContainsKey(strSection) || !config_root[strSection].ContainsKey(strKey))
            return false;

        if (config_root[strSection].TryGetValue(strKey, out strValue))
            return true;

        return false;
    }

    public string GetString(string strSection, string strKey, string strDefault)
    {
        if (!GetRawString(strSection, strKey, out var strValue))
            return strDefault;

        return strValue;
    }

    /// <summary>
    /// The numeric getters parse with the current culture, so "1.5" may fall back to the default
    /// where a comma is the decimal mark.
    /// </summary>
    public int GetInteger(string strSection, string strKey, int intDefault)
    {
        if (!GetRawString(strSection, strKey, out var strValue))
            return intDefault;

        if (int.TryParse(strValue, out var res)) return res;

        return intDefault;
    }

    public float GetFloat(string strSection, string strKey, float fltDefault)
    {
        if (!GetRawString(strSection, strKey, out var strValue))
            return fltDefault;

        if (float.TryParse(strValue, out var res)) return res;

        return fltDefault;
    }

    public double GetDouble(string strSection, string strKey, double dblDefault)
    {
        if (!GetRawString(strSection, strKey, out var strValue))
            return dblDefault;

        if (double.TryParse(strValue, out var res)) return res;

        return dblDefault;
    }

    public Guid GetGUID(string strSection, string strKey, Guid defaultID)
    {
        if (!GetRawString(strSection, strKey, out var strValue))
            return defaultID;

        if (Guid.TryParse(strValue, out var guid)) return guid;

        return defaultID;
    }

    public bool GetBool(string strSection, string strKey, bool blnDefault)
    {
        if (!GetRawString(strSection, strKey, out var strValue))
            return blnDefault;

        // bool.TryParse accepts only "true" or "false" in any letter case; "1" or "yes" yield the
        // default.
        if (bool.TryParse(strValue, out var res)) return res;

        return blnDefault;
    }
}
