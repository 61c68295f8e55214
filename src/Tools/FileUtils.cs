/*
 * Resolves a path against the folder that holds the running assembly. Path.Combine returns an
 * absolute path unchanged.
 */
using System.IO;
using System.Reflection;

namespace Akytos.Tools;

internal static class FileUtils {
   public static string GetExecutingPath(string path) {
      return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
         path);
   }
}
