/*
 * Kills all running processes that match each given name and returns one status per name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace TaskCleanerNS
{
    public enum PStatus
    {
        Dead,
        Survivor,
        Missed
    }

    public struct ProcessStatus
    {
        public string ProcessName { get; set; }

        public PStatus Status { get; set; }

    }
    public static class TaskCleaner
    {
        public static List<ProcessStatus> KillProcesses(List<string> processesNames)
        {
            List<ProcessStatus> report = new List<ProcessStatus>();
            foreach (var proc in processesNames)
            {
                // Trim removes spaces and a leftover '\r'; names match without the ".exe"
                // extension.
                Process[] procList = Process.GetProcessesByName(proc.Trim());
                // A name with no matching process stays Missed.
                PStatus pStatus = PStatus.Missed;
                if (procList.Length >= 0)
                {
                    foreach (var item in procList)
                    {
                        try
                        {
                            item.Kill();
                            // Each kill attempt overwrites the status, so with several same-named
                            // processes the entry reflects the last one tried.
                            pStatus = PStatus.Dead;
                        }
                        catch (Exception)
                        {
                            pStatus = PStatus.Survivor;
                        }
                        finally
                        {
                            item.Dispose();
                        }
                    }
                }
                // The untrimmed name is stored and may still end in '\r'.
                report.Add(new ProcessStatus() { ProcessName = proc, Status = pStatus});
            }
            return report;
        }
    }
}
