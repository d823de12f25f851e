// Stand-in for the COM object model of Windows Script Host (IWshRuntimeLibrary), which this machine
// lacks, with only what QFInstaller calls. A shortcut is saved as a plain text file: its target on
// the first line, its description on the second.
using System;
using System.IO;

namespace IWshRuntimeLibrary
{
  public interface WshShell
  {
    WshCollection SpecialFolders { get; }
    object CreateShortcut(string pathLink);
  }

  public interface IWshShortcut
  {
    string TargetPath { get; set; }
    string Description { get; set; }
    void Save();
  }

  public class WshShellClass : WshShell
  {
    public WshCollection SpecialFolders
    {
      get { return new WshCollection(); }
    }

    public object CreateShortcut(string pathLink)
    {
      return new WshShortcut(pathLink);
    }
  }

  public class WshCollection
  {
    /// <summary>
    /// Answers the all-users desktop; like the COM call, fails where the machine has none.
    /// </summary>
    public object Item(ref object index)
    {
      string folder = "AllUsersDesktop".Equals(index) ? Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory) : "";
      if (folder == "")
      {
        throw new ArgumentException("No special folder " + index);
      }
      return folder;
    }
  }

  public class WshShortcut : IWshShortcut
  {
    private string path;

    public WshShortcut(string path)
    {
      this.path = path;
    }

    public string TargetPath { get; set; }
    public string Description { get; set; }

    public void Save()
    {
      File.WriteAllText(path, TargetPath + "\n" + Description + "\n");
    }
  }
}
