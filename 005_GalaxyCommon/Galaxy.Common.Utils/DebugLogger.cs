/*
 * Buffers log lines in memory and writes them in one pass to a timestamped text file in a Logs
 * folder under AssemblyPath. The constructor creates the folder and fixes the file name at minute
 * resolution. Two loggers with the same FileName created in the same minute therefore share a
 * path. WriteToFile overwrites the file with the buffer and then clears it, so a second call
 * replaces the earlier contents.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Galaxy.Common.Utils;

public class DebugLogger
{
    private readonly List<string> arr_lines;
    private readonly string strFilePath;

    public DebugLogger(string AssemblyPath, string FileName)
    {
        arr_lines = new List<string>();

        var DateString = DateTime.Now.ToString(CommonUtils.DateFormat_LogFileName);

        strFilePath = AssemblyPath;
        strFilePath = strFilePath + "Logs" + Path.DirectorySeparatorChar;
        if (!Directory.Exists(strFilePath))
            Directory.CreateDirectory(strFilePath);
        strFilePath = strFilePath + FileName + "_" + DateString + ".txt";
    }

    public void AddLine(string strMessage)
    {
        arr_lines.Add(strMessage);
    }

    public void AddLine(string Name, string Value)
    {
        AddLine(Name + ":\t\t" + Value);
    }

    public void AddException(Exception Ex, int ExLevel)
    {
        AddSectionHeader("Exception");
        AddLine("Exception Level", ExLevel.ToString());
        AddLine("Message", Ex.Message + Environment.NewLine);
        AddLine("Stack Trace", string.IsNullOrEmpty(Ex.StackTrace) ? "NULL" : Environment.NewLine + Ex.StackTrace);

        // Inner exceptions are logged recursively, each with the level raised by one.
        if (Ex.InnerException != null) AddException(Ex.InnerException, ExLevel + 1);
    }

    public void AddByteArray(string strName, byte[] ByteArray)
    {
        AddLine(strName + ": Byte Array...");

        var strPData = string.Empty;

        var i = 0;
        var z = 0;

        foreach (var b in ByteArray)
        {
            // Each byte is written as four hex digits, e.g. 255 becomes 00FF, with 30 bytes per
            // line; z counts all bytes so the last partial line is flushed.
            strPData += " " + b.ToString("X4");
            i++;
            z++;

            if (i == 30 || z == ByteArray.Length)
            {
                AddLine(strPData.Trim());
                strPData = string.Empty;
                i = 0;
            }
        }

        AddLine("End Byte Array");
    }

    public void AddSectionHeader(string Heading)
    {
        AddLine(Environment.NewLine + "---------------------------");
        AddLine(Heading);
        AddLine("---------------------------" + Environment.NewLine);
    }

    public void WriteToFile()
    {
        using (var file = new StreamWriter(strFilePath))
        {
            foreach (var line in arr_lines)
                file.WriteLine(line);

            file.Close();
        }

        arr_lines.Clear();
    }
}
