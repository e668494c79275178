/*
 * Builds a processor identifier from /proc/cpuinfo: the listed keys' values in the first processor
 * block, joined with hyphens; empty when the file can't be read.
 */
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// 处理器标识：系统报告的第一个处理器的厂商、型号与版本(x86与Arm的/proc/cpuinfo)
/// </summary>
public class CpuInfoObject
{
    private static readonly string[] fields = { "vendor_id", "cpu family", "model", "stepping",
        "CPU implementer", "CPU architecture", "CPU variant", "CPU part", "CPU revision" };

    public static string GetCpuID()
    {
        List<string> values = new List<string>();
        try
        {
            foreach (string line in File.ReadAllLines("/proc/cpuinfo"))
            {
                // A blank line after a match ends the first processor's block; values keep file
                // order, e.g. 6, 158, 10 give "6-158-10".
                if (line.Trim() == "" && values.Count > 0) break;
                int i = line.IndexOf(':');
                if (i > 0 && Array.IndexOf(fields, line.Substring(0, i).Trim()) >= 0)
                    values.Add(line.Substring(i + 1).Trim());
            }
        }
        catch (IOException)
        {
        }
        return string.Join("-", values);
    }
}
