using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;

namespace SELROTEC.GALMEREX.Fractal.Helper
{
  /// <summary>
  /// Helper class that will acquire exported parts from the plugin directory.
  /// </summary>
  public class MEFhelper<T> : IDisposable
  {
    #region MEF Helpers

    /// <summary>
    /// Contractors that can be discovered.
    /// </summary>
    [ImportMany]
    public T[] Discovered { get; set; }

    #endregion MEF Helpers

    private readonly ComposablePartCatalog catalog;
    private readonly CompositionContainer container;
    private bool disposed;

    /// <summary>
    /// A constructor allowing you to specify a path from which to acquire
    /// the exported parts. Either a DLL or a directory is a valid argument
    /// for path.
    /// </summary>
    /// <param name="path">A path to a DLL or a directory.</param>
    protected MEFhelper(string path)
    {
      disposed = false;
      try
      {
        // An existing directory loads every assembly in it; any other path is treated as a single
        // assembly file, so a missing path throws here.
        catalog = Directory.Exists(path)
                        ? (ComposablePartCatalog) new DirectoryCatalog(path)
                        : new AssemblyCatalog(path);
        container = new CompositionContainer(catalog);

        // Fills Discovered through the ImportMany attribute on this instance.
        container.ComposeParts(this);
      }
      catch
      {
        // Every failure, from a bad path to a composition error, yields an empty array, so callers
        // cannot tell failure apart from finding nothing.
        Discovered = new T[0];
      }
    }

#region IDisposable Members 
    /// <summary>
    /// De-constructor.
    /// </summary>
    ~MEFhelper()
    {
      Dispose(false);
    }

    /// <summary>
    /// Release and dipose of object.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose of the object.
    /// </summary>
    /// <param name="disposing">I am actually disposing of the object.</param>
    protected virtual void Dispose(bool disposing)
    {
      // Null when construction failed before the catalog existed; there is nothing to release.
      if (catalog == null) return;
      // The flag is checked under the lock so concurrent calls release the catalog and container
      // only once.
      lock (catalog)
      {
        if (disposed) return;
        catalog.Dispose();
        if (container != null) container.Dispose();
        disposed = true;
      }
    }
#endregion

    /// <summary>
    /// Get a list of accessable types, eithe enumerated from an assembly or in all assemblies
    /// in a directory.
    /// </summary>
    /// <param name="path">The path containing the assemblies or the assembly containing the types.</param>
    /// <returns>A collection of types.</returns>
    public static T[] Discover(string path)
    {
      // Empty paths are rejected too, with the same exception type.
      if (string.IsNullOrEmpty(path))
      {
        throw new ArgumentNullException();
      }
      using (var discovery = new MEFhelper<T>(path))
      {
        return discovery.Discovered;
      }
    }
  }
}
