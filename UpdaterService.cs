/*
 * Drives an external updater.exe in the application directory. A check run with /justcheck and the
 * update file URL returns exit code 0 when an update is available. A /checknow run is started
 * after the user agrees in a prompt. UpdateAvailableLastChecked caches the latest check, and
 * Initailize and CheckForUpdate refresh it in the same way. AutoUpdateWithPrompt does not read
 * that cached flag.
 */
using System;
using System.Diagnostics;
using System.IO;
using Torrador.DeviceManager;
using Torrador.DeviceManager.Configuration;
using Torrador.DeviceManager.Shared;
using Torrador.DeviceManager.UI;

namespace Torrador.DeviceManager
{
  public static class UpdaterService
    {
    public static bool UpdateAvailableLastChecked { get; set; }

    public static bool Initailize()
    {
      UpdateAvailableLastChecked = UpdateAvailable();
      return UpdateAvailableLastChecked;
    }

    public static bool AutoUpdateWithPrompt()
    {
      if (PromptUserForUpdate())
      {
        InvokeUpdate();
        // True means the updater was started, not that the update finished; nothing waits for it.
        return true;
      }
      return false;
    }

    public static bool CheckForUpdate()
    {
      UpdateAvailableLastChecked = UpdateAvailable();
      return UpdateAvailableLastChecked;
    }

    private static bool UpdateAvailable()
    {
      try
      {
        var exePath = GetUpdaterExecutablePath();
        var url = GetUpdateFileUrl();
        // A missing updater counts as no update available rather than as an error.
        if (!File.Exists(exePath))
        {
          // Updater not in place, skip.
          return false;
        }
        using var proc = Process.Start(exePath, "/justcheck -url " + url);
        proc.WaitForExit(5000); // 5 second max.
        // If the updater is still running after the 5-second wait, reading ExitCode throws. The
        // catch below then reports no update.
        var exitCode = proc.ExitCode;
        proc.Close();
        return exitCode == 0;
      }
      catch (Exception e)
      {
        SharedUtilities.AddToLogFile("Failure checking for updates:" + e.Message + ", " + e.StackTrace);
        return false;
      }
    }

    private static bool PromptUserForUpdate()
    {
      using var frmPrompt = new frmUpdatePrompt();
      frmPrompt.ShowDialog();
      return frmPrompt.InstallNow;
    }

    private static void InvokeUpdate()
    {
      var exePath = GetUpdaterExecutablePath();
      var url = GetUpdateFileUrl();
      // Started without waiting, and the process object is not kept.
      Process.Start(exePath, "/checknow -url " + url);
    }

    private static string GetUpdaterExecutablePath()
    {
      return Path.Combine(SharedUtilities.GetApplicationDirectory(), "updater.exe");
    }

    private static string GetUpdateFileUrl()
    {
      // Combined as a relative URI. If the configured base lacks a trailing slash, its last path
      // segment is replaced instead of extended.
      return new Uri(new Uri(AppConfiguration.TorradorAutoUpdateUrl),
        "download/devicemanager/updates.txt").ToString();
    }
  }
}
