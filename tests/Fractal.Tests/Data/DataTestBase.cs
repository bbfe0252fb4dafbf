/*
 * Base class for the data tests. Each instance names its own SQLite file in the temp folder and
 * hands out connections and initialised contexts on it. Connection and Open record what they
 * create in _open. Dispose disposes those in reverse order, clears the SQLite pools and deletes
 * the file. Scalar reads single values through a separate short-lived connection, and the static
 * builders make spectra, AM6i measurements, layers and panels for tests to store.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Data.Initializers;
using SELROTEC.GALMEREX.Fractal.Instruments;

namespace Fractal.Tests.Data
{
    /// <summary>
    /// Plays the host: sets the project's initializer and opens contexts on a fresh SQLite file in a
    /// temp folder, which is deleted afterwards.
    /// </summary>
    public abstract class DataTestBase : IDisposable
    {
        /// <summary>
        /// The static constructor registers the initializer once, before any instance exists, so
        /// the contexts opened by the tests are initialised through it.
        /// </summary>
        static DataTestBase()
        {
            Database.SetInitializer(new FractalDatabaseInitializer<FractalDbContext>());
        }

        /// <summary>
        /// A new GUID per test instance keeps each test on its own file.
        /// </summary>
        protected readonly string File = Path.Combine(Path.GetTempPath(), "fractal-" + Guid.NewGuid().ToString("N") + ".db");
        readonly List<IDisposable> _open = new List<IDisposable>();

        protected SQLiteConnection Connection()
        {
            // SQLite leaves foreign keys off per connection unless asked, so this setting is what
            // makes constraints and cascades apply in the contexts.
            var connection = new SQLiteConnection("Data Source=" + File + ";Foreign Keys=True");
            _open.Add(connection);
            return connection;
        }

        /// <summary>A new context on the file, initialised as a caller does.</summary>
        protected FractalDbContext Open()
        {
            var context = new FractalDbContext(Connection());
            _open.Add(context);
            // Initialize returns the context itself, which is what callers receive.
            return context.Initialize();
        }

        protected long Scalar(string sql)
        {
            // Scalar uses its own connection, disposed at once and not kept in _open, so counts
            // read what is committed to the file, outside any context.
            using (var connection = new SQLiteConnection("Data Source=" + File))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                    return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        public void Dispose()
        {
            // Reverse order disposes each context before the connection it was given.
            foreach (var item in Enumerable.Reverse(_open)) item.Dispose();
            // Pooled handles could keep the file open, so the pools are cleared before the delete.
            SQLiteConnection.ClearAllPools();
            System.IO.File.Delete(File);
        }

        protected static R Spectrum(SELROTEC.GALMEREX.Fractal.Range range, double level, double tilt)
        {
            // Point i is level + tilt·i/Count, rising from level to just under level + tilt. For
            // example, level 0.3, tilt 0.2 and 10 points give 0.30, 0.32 and so on up to 0.48.
            return new R(0.0, range, Enumerable.Range(0, range.Count).Select(i => level + tilt * i / range.Count).ToArray());
        }

        /// <summary>
        /// An AM6i measurement whose six geometries share one spectrum, lighter towards red as tilt
        /// grows.
        /// </summary>
        protected static AM6iMeasurement Am6i(string name, double level, double tilt, params string[] tags)
        {
            var r = Spectrum(AM6iFactory.Range, level, tilt);
            // Fixed instrument info lets store tests check its fields after a reload.
            var m = new AM6iMeasurement(name, "AM6i-7", true, AM6iFactory.Create(r, r, r, r, r, r),
                info: new InstrumentInfo("driver 2.1", new DateTime(2024, 5, 6, 7, 8, 9), null, null, 23.5f, null, true));
            foreach (var tag in tags) m.Tags.Add(new Tag(tag));
            return m;
        }

        protected static Layer Coat(string product, params string[] toners)
        {
            // Toner i gets concentration 10·(i+1): the first 10, the second 20, and so on.
            return new Layer(new LayerData { ProductName = product, LayerThickness = 12.5f, Toners = toners.Select((t, i) => (IToner)new SELROTEC.GALMEREX.Fractal.Data.Toner(t, 10.0 * (i + 1))).ToList() });
        }

        protected static Panel Sprayout(string name, params string[] barcodes)
        {
            var panel = new Panel(name, remarks: "sprayed");
            foreach (var code in barcodes) panel.Barcodes.Add(new Barcode(code));
            return panel;
        }

        /// <summary>
        /// Plain property holder for ILayer, passed to the Layer constructor.
        /// </summary>
        class LayerData : ILayer
        {
            public float? LayerThickness { get; set; }
            public string ProductName { get; set; }
            public int? ProductFamilyNr { get; set; }
            public int? ProductNr { get; set; }
            public IEnumerable<IToner> Toners { get; set; }
        }
    }
}
