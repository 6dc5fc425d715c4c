/*
 * Lets the app domain load an assembly it cannot find from the folder that holds this assembly.
 * Calling EnablePluginControlsCompatibility hooks the resolve handler, and the static flag stops a
 * second subscription on later calls.
 */
using System;
using System.IO;
using System.Reflection;

namespace Cognex.Designer.DeepLearning.VisionPro
{
  public static class Compatibility
  {
    public static void EnablePluginControlsCompatibility()
    {
      if (!isCompatibilitySet)
      {
        AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolveHandler;
        isCompatibilitySet = true;
      }
    }

    private static Assembly AssemblyResolveHandler(object sender, ResolveEventArgs e)
    {
      string assemblyName = e.Name.Split(',')[0];

      string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), assemblyName + ".dll");
      if (File.Exists(path))
        return Assembly.LoadFrom(path);

      return null;
    }

    private static bool isCompatibilitySet = false;
  }
}
