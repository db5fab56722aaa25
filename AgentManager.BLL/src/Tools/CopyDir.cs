/*
 * Copies an agent folder onto another. CopyAll makes a full recursive copy for a new folder but
 * skips registration data and client logs. UpdateAll refreshes only the top-level files, leaves
 * per-agent config files alone, then runs UpdaterAgent on the target's Agent.exe.config. Both
 * overwrite existing files and report each copy to Serilog and to the EventAggregator singleton.
 */
using AgentManager.BLL.EventAggregator;
using AgentsDashboard.EventAggregator;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace AgentManager.BLL.Tools
{
  public class CopyDir
  {
    public static void CopyAll(DirectoryInfo source, DirectoryInfo target)
    {
      // Paths are compared ignoring case, and identical folders return at once instead of copying
      // files onto themselves.
      if (source.FullName.ToLower() == target.FullName.ToLower())
      {
        return;
      }

      // Check if the target directory exists, if not, create it.
      if (Directory.Exists(target.FullName) == false)
      {
        Directory.CreateDirectory(target.FullName);
      }

      // The pattern isn't anchored and its dots match any character. So "Dicom.Client.1.log" is
      // skipped, and so is any name that merely contains such a run, like
      // "x_DicomAClient_b.log.old".
      var regex = new Regex("Dicom.Client.*.log");

      // Copy each file into it's new directory.
      foreach (FileInfo fi in source.GetFiles())
      {
        if (fi.Name != "NodeInfoRegistration.json" && !regex.IsMatch(fi.Name))
        {
          String message = string.Format("Copying {0}\\{1}", target.FullName, fi.Name);
                    Log.Information(message);
          
          EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage() { Type = TypeMessage.Information, Message = message, Date = DateTime.Now });

          fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
        }
      }

      // Copy each subdirectory using recursion.
      foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
      {
        // CreateSubdirectory returns the existing folder if it is already there, so repeated
        // copies merge into it.
        DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
        CopyAll(diSourceSubDir, nextTargetSubDir);
      }
    }

    public static void UpdateAll(DirectoryInfo sourceDir, DirectoryInfo targetDir)
    {
      if (sourceDir.FullName.ToLower() == targetDir.FullName.ToLower())
      {
        return;
      }

      // Check if the target directory exists, if not, create it.
      if (Directory.Exists(targetDir.FullName) == false)
      {
        Directory.CreateDirectory(targetDir.FullName);
      }

      // These per-agent files are never overwritten, so the target keeps its own ports, identity
      // and tasks. Subfolders are not visited at all.
      List<string> dontCopyFiles = new List<string>() { "Agent.exe.config", "remoting.config", "service.config", "NodeInfoRegistration.json", "local.nodes.xml", "WSTasks.xml" };

      // Copy each file into it's new directory.
      foreach (FileInfo fi in sourceDir.GetFiles())
      {
        var dontCopy = dontCopyFiles.Contains(fi.Name);
        if (!dontCopy)
        {
          String message = string.Format("Copying {0}\\{1}", targetDir.FullName, fi.Name);
                    Serilog.Log.Information(message);
          
          EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage() { Type = TypeMessage.Information, Message = message, Date = DateTime.Now });

          try
          {
            fi.CopyTo(Path.Combine(targetDir.ToString(), fi.Name), true);
          }
          catch (Exception ex)
          {
            Serilog.Log.Information(ex.Message);
            
            EventAggregator.EventAggregator.GetInstance().SendMessage(new AddLogMessage() { Type = TypeMessage.Error, Message = ex.Message, Date = DateTime.Now });

            // Rethrowing stops the remaining copies and skips the Agent.exe.config update below.
            throw;
          }
        }
      }

      // update Agent.exe.config
      Velderen.LORVENIA.AgentConfigUpdater.UpdaterAgent.UpdateAgentConfig(Path.Combine(targetDir.FullName, "Agent.exe.config"));
    }
  }
}
