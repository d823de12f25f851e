/*
 * Installs and removes application shortcuts, plus some per-machine data, during a setup
 * transaction. Install puts shortcuts on the desktop and in Quick Launch that point to an
 * executable beside this assembly. Uninstall and Rollback delete those shortcuts. Uninstall also
 * removes a machine-store RSA key container and a registry subtree. Creation and deletion share
 * shortcutName and the two folder properties, so the paths match. Every step swallows its
 * exceptions, so a failure never aborts the setup.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.IO;

using IWshRuntimeLibrary;
using System.Reflection;

namespace QFInit
{
  /// <summary>
  /// RunInstaller(true) lets installer tooling such as InstallUtil or setup custom actions discover
  /// and run this class.
  /// </summary>
  [RunInstaller(true)]
  public class QFInstaller : Installer
  {
    private string shortcutName = "QuizForce Professional";

    public QFInstaller()
    {
    }

    public override void Install (System.Collections.IDictionary mySavedState)
    {
      // The base call runs the standard installer steps and any child installers before the
      // shortcuts are added.
      base.Install (mySavedState);

      CreateShortcuts();
    }

    public override void Uninstall (System.Collections.IDictionary savedState)
    {
      base.Uninstall (savedState);

      DeleteShortcuts();

      string containername = "quizforce.reg";
      string qfsoftwarekey = @"SOFTWARE\GarbeTro";

      try 
      {
        CspParameters csp = new CspParameters();
        // UseExistingKey makes the constructor throw when the container is absent, so a missing
        // key ends in the empty catch instead of creating a new one.
        csp.Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseExistingKey;
        csp.KeyContainerName = containername;

        RSACryptoServiceProvider rsa = new RSACryptoServiceProvider (csp);
        rsa.PersistKeyInCsp = false; // deletes the key
        rsa.Clear();
      }
      catch {}

      // delete the GarbeTro registry settings
      try
      {
        using (RegistryKey root = Registry.LocalMachine.OpenSubKey (qfsoftwarekey, true))
        {
          // If the parent key does not exist, OpenSubKey returns null and this call throws, which
          // the catch absorbs.
          root.DeleteSubKeyTree("QuizForce");
        }
      }
      catch (System.Exception) {}
    }

    private void DeleteShortcuts()
    {
      try
      {
        DeleteShortcut(DesktopFolder, shortcutName);
        DeleteShortcut(QuickLaunchFolder, shortcutName);
      }
      catch {}
    }

    /// <summary>
    /// A missing file is skipped, and a failed delete, such as on a locked file, is ignored.
    /// </summary>
    private void DeleteShortcut(string folder, string name)
    {
      string filename = Path.Combine(folder, name + ".lnk");
      FileInfo fi = new FileInfo(filename);
      if (fi.Exists)
      {
        try
        {
          fi.Delete();
        }
        catch (Exception)
        {
        }
      }
    }

    public override void Rollback (System.Collections.IDictionary savedState)
    {
      base.Rollback (savedState);
      DeleteShortcuts();
    }

    private void CreateShortcuts()
    {
      try
      {
        // The indexer returns null for an absent parameter, and null is not equal to an empty
        // string, so an absent parameter still creates the shortcut; only an explicitly empty
        // value skips it.
        bool createDesktop = Context.Parameters["DESKTOP_SHORTCUT"] != string.Empty;
        bool createQuickLaunch = Context.Parameters["QUICKLAUNCH_SHORTCUT"] != string.Empty;

        // The shortcut target is the executable in the same directory as this installer assembly.
        string quizForceLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\QuizForce.exe";

        if (createDesktop)
        {
          CreateShortcut(DesktopFolder, shortcutName, quizForceLocation, "Launch QuizForce");
        }

        if (createQuickLaunch)
        {
          CreateShortcut(QuickLaunchFolder, shortcutName, quizForceLocation, "Launch QuizForce");
        }
      }
      catch {}
    }
  
    private string DesktopFolder
    {
      get
      {
        try
        {
          // try to get the all users desktop folder
          WshShell wshShell = new WshShellClass();
          // SpecialFolders.Item takes its key by ref as an object, hence the boxed local.
          object AllUsersDesktop = "AllUsersDesktop";
          return wshShell.SpecialFolders.Item(ref AllUsersDesktop).ToString();
        }
        catch
        {
          // fallback to user desktop
          return System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        }
      }
    }

    private string QuickLaunchFolder
    {
      get
      {
        // Quick Launch lives in the current user's roaming profile, unlike the all-users desktop
        // tried first above.
        return System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
          @"\Microsoft\Internet Explorer\Quick Launch"; 
      }
    }

    private void CreateShortcut(string folder, string name, string target, string description)
    {
      // The shortcut can only be created as an .lnk shortcut:
      // http://support.microsoft.com/kb/319792

      string shortcutAsLnk = Path.Combine(folder, name + ".lnk");

      try
      {
        WshShell wshShell = new WshShellClass();
        // The shortcut exists only in memory until Save writes the .lnk file; any failure is
        // silently dropped.
        IWshShortcut shortcut = (IWshShortcut)wshShell.CreateShortcut(shortcutAsLnk);
        shortcut.TargetPath = target;
        shortcut.Description = description;
        shortcut.Save();
      }
      catch (System.Exception)
      {
      }
    }
  }
}
