using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using Xunit;

namespace QFInit.Tests
{
  // One class: these tests share the shortcut folders, the key container and the registry.
  public class QFInstallerTests
  {
    private static readonly string DesktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
    /// <summary>
    /// The constructor creates this Quick Launch folder, since the machine may not have one.
    /// </summary>
    private static readonly string QuickLaunchFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
      @"\Microsoft\Internet Explorer\Quick Launch";
    private static readonly string DesktopShortcut = Path.Combine(DesktopFolder, "QuizForce Professional.lnk");
    private static readonly string QuickLaunchShortcut = Path.Combine(QuickLaunchFolder, "QuizForce Professional.lnk");

    public QFInstallerTests()
    {
      Directory.CreateDirectory(DesktopFolder);
      Directory.CreateDirectory(QuickLaunchFolder);
      File.Delete(DesktopShortcut);
      File.Delete(QuickLaunchShortcut);
    }

    /// <summary>
    /// Options come as bare NAME=value strings, without the leading slash that the host strips; no
    /// arguments means every default.
    /// </summary>
    private static QFInstaller Host(params string[] args)
    {
      return new QFInstaller { Context = new InstallContext(null, args) };
    }

    private static CspParameters Container(CspProviderFlags flags)
    {
      return new CspParameters { Flags = CspProviderFlags.UseMachineKeyStore | flags, KeyContainerName = "quizforce.reg" };
    }

    [Fact]
    public void InstallMakesBothShortcutsToQuizForceBesideTheAssembly()
    {
      Host().Install(new Hashtable());

      // The target is QuizForce.exe in the folder of the assembly that holds QFInstaller, followed
      // by the description, each ended by "\n" as the stub writes them.
      string expected = Path.GetDirectoryName(typeof(QFInstaller).Assembly.Location) + "\\QuizForce.exe\nLaunch QuizForce\n";
      Assert.Equal(expected, File.ReadAllText(DesktopShortcut));
      Assert.Equal(expected, File.ReadAllText(QuickLaunchShortcut));
    }

    [Fact]
    public void InstallSkipsTheShortcutWhoseParameterIsEmpty()
    {
      Host("DESKTOP_SHORTCUT=").Install(new Hashtable());

      Assert.False(File.Exists(DesktopShortcut));
      Assert.True(File.Exists(QuickLaunchShortcut));
    }

    [Fact]
    public void RollbackRemovesBothShortcutsWhenOneIsMissing()
    {
      Host("QUICKLAUNCH_SHORTCUT=").Install(new Hashtable());

      // A fresh installer with no options rolls back, so it must cope with the Quick Launch
      // shortcut never having been made.
      Host().Rollback(new Hashtable());

      Assert.False(File.Exists(DesktopShortcut));
      Assert.False(File.Exists(QuickLaunchShortcut));
    }

    [Fact]
    public void UninstallRemovesShortcutsKeyContainerAndRegistryTreeAndCanRepeat()
    {
      Host().Install(new Hashtable());
      // Exporting the public key creates and persists a key in the named machine container.
      new RSACryptoServiceProvider(Container(CspProviderFlags.NoFlags)).ExportParameters(false);
      Registry.LocalMachine.CreateSubKey(@"SOFTWARE\GarbeTro\QuizForce").SetValue("Setting", 1);

      Host().Uninstall(null);
      // The second call checks that uninstalling when everything is already gone does not throw.
      Host().Uninstall(null);

      Assert.False(File.Exists(DesktopShortcut));
      Assert.False(File.Exists(QuickLaunchShortcut));
      // UseExistingKey makes opening fail once the container is deleted.
      Assert.ThrowsAny<CryptographicException>(() => new RSACryptoServiceProvider(Container(CspProviderFlags.UseExistingKey)));
      Assert.Null(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GarbeTro\QuizForce"));
      // Only the QuizForce subkey goes; its parent key stays.
      Assert.NotNull(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GarbeTro"));
    }
  }
}
