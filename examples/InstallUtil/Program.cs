// Stands in for the install host that Mono can't be (the .NET Framework's InstallUtil, or a setup's
// custom action): InstallUtil.exe [/u] [/NAME=value ...] assembly...
// It gives each [RunInstaller(true)] Installer of each assembly a Context with the options and calls
// Install, or Uninstall with /u; when an install fails, it rolls back every installer it has called.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Reflection;
using System.Text.RegularExpressions;

namespace InstallUtil
{
  public static class Program
  {
    public static int Main(string[] args)
    {
      bool uninstall = false;
      List<string> options = new List<string>();
      List<string> assemblies = new List<string>();
      foreach (string arg in args)
      {
        if (arg == "/u")
        {
          uninstall = true;
        }
        else if (Regex.IsMatch(arg, @"^/\w+="))
        {
          options.Add(arg.Substring(1));
        }
        else
        {
          assemblies.Add(arg);
        }
      }

      List<Installer> installed = new List<Installer>();
      try
      {
        foreach (string path in assemblies)
        {
          foreach (Type type in Assembly.LoadFrom(path).GetExportedTypes())
          {
            RunInstallerAttribute run = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
            if (run == null || !run.RunInstaller || !typeof(Installer).IsAssignableFrom(type))
            {
              continue;
            }
            Installer installer = (Installer)Activator.CreateInstance(type);
            installer.Context = new InstallContext(null, options.ToArray());
            if (uninstall)
            {
              installer.Uninstall(null);
            }
            else
            {
              installed.Add(installer);
              installer.Install(new Hashtable());
            }
          }
        }
      }
      catch (Exception e)
      {
        foreach (Installer installer in installed)
        {
          installer.Rollback(new Hashtable());
        }
        Console.Error.WriteLine(e.Message);
        return 1;
      }
      return 0;
    }
  }
}
