// The host's part: discovers the instrument managers, measures two samples with the SelveRa stand-in
// device, stores both in a SQLite file and reads them back, then weighs with the Mettler stand-in scale.
// Usage: dotnet run --project example -- [database file]
using System;
using System.Data.Entity;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using AN.Drivers.SelveRa;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Info;
using Mettler.Driver;
using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Data.Initializers;
using SELROTEC.GALMEREX.Fractal.Data.Repositories;
using SELROTEC.GALMEREX.Fractal.Helper;
using SELROTEC.GALMEREX.Fractal.Instruments;
using Stubs.Scales;
using Stubs.SelveRa;

internal sealed class Host : MEFhelper<IInstrumentManager>
{
    public Host(string path) : base(path) { }
}

internal static class Program
{
    private static void Main(string[] args)
    {
        var databaseFile = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "fractal-example.db");

        // The managers are found in the assembly file that holds SF600InManager, and the ordinal
        // sort by InstrumentName keeps the printed order the same from run to run.
        using (var host = new Host(typeof(SF600InManager).Assembly.Location))
            foreach (var manager in host.Discovered.OrderBy(m => m.InstrumentName, StringComparer.Ordinal))
            {
                var devices = manager.DetectDevices(true).ToList();
                Console.WriteLine($"{manager.InstrumentName}: {devices.Count} device(s) detected");
                // The detected devices are only counted here, so each one is disposed at once.
                devices.ForEach(d => d.Dispose());
            }

        // A pseudo-terminal is not in the OS port list, so the SelveRa instrument is built from its connection.
        Measurement first, second;
        using (var device = SelveRaDevice.Start("SF600"))
        {
            // The connection is built by hand from the simulated device's serial number and port
            // path, because discovery cannot see the pseudo-terminal.
            var connection = new SelveRaConnection(new SelveRaSetupInformation
            {
                DeviceModel = "SF600", SerialNumber = device.SerialNumber,
                PortSettings = new SelveRaPortSettingsSerial { PortName = device.PortPath }
            });
            // The driver session takes the white reference and saves it, and it is disposed before
            // the instrument opens the same connection, so the connection is never held by both at
            // once.
            using (var driver = new DriverSF600())
            {
                driver.Connect(connection);
                driver.SaveWhiteReference(driver.ExtractWhiteReference(SpecularComponent.SCI));
            }
            using (var instrument = new SF600InInstrument(connection))
            {
                // These settings are changed before Calibrate and the two Measure calls, so they
                // apply to every reading taken below.
                instrument.Configuration.Interval = TimeSpan.Zero;
                instrument.Configuration.Rotation = false;
                Console.WriteLine($"Calibrated {instrument.Model} {instrument.InstrumentId}: {instrument.Calibrate()}");
                first = instrument.Measure("Sample 1").Average;
                // Every simulated reflectance value is scaled by 0.97 (0.5 becomes 0.485, for
                // example), so the second sample reads darker than the first and the colour
                // difference printed below is not zero.
                device.Sample = device.Sample.Select(v => v * 0.97).ToArray();
                second = instrument.Measure("Sample 2").Average;
            }
        }
        // Single() throws unless the first measurement has exactly one geometry; the same key is
        // then used to read the second measurement.
        var geometry = first.Geometries.Single().Key;
        var lab1 = first.Geometries.Single().Value.XYZ(geometry, CMF.D65_10).Lab;
        var lab2 = second.Geometries.Single().Value.XYZ(geometry, CMF.D65_10).Lab;
        Console.WriteLine($"Sample 1 Lab (D65/10°): {lab1.L:F2} {lab1.a:F2} {lab1.b:F2}");
        Console.WriteLine($"dE2000 Sample 2 - Sample 1: {(lab2 - lab1).dE2000(LCHweights.Empty):F3}");

        // The initializer has to be registered before the first FractalDbContext is created.
        Database.SetInitializer(new FractalDatabaseInitializer<FractalDbContext>());
        // Foreign Keys=True turns on SQLite foreign-key enforcement for every connection opened
        // with this string.
        var connectionString = $"Data Source={databaseFile};Foreign Keys=True";
        using (var context = new FractalDbContext(new SQLiteConnection(connectionString)).Initialize())
        {
            var repository = new MeasurementRepository(context);
            repository.Add(first);
            repository.Add(second);
            // Nothing reaches the file until SaveChanges, which writes both measurements together.
            repository.SaveChanges();
        }
        // A second, fresh context reads the rows back from the database file rather than from the
        // first context's tracked objects.
        using (var context = new FractalDbContext(new SQLiteConnection(connectionString)).Initialize())
            foreach (var name in new[] { "Sample 1", "Sample 2" })
            {
                // The file is kept between runs when the default temporary path is used, so one
                // name can match rows from earlier runs; sorting by ID in descending order picks
                // the newest. First() throws if no row matches.
                var stored = new MeasurementRepository(context).GetByParameters(name).OrderByDescending(m => m.ID).First();
                Console.WriteLine($"Read back from {databaseFile}: {stored.Name} ({stored.InstrumentType}, id {stored.ID})");
            }

        using (var balance = MettlerBalance.Start())
        {
            var scale = new MettlerScale(balance.PortPath);
            // The handler is attached before Connect, so no weight report sent after connecting is
            // missed.
            scale.WeightReceived += (s, e) => Console.WriteLine($"Weight: {e.Weight:F1} g");
            balance.Load = 12.4;
            Console.WriteLine($"Scale connected: {scale.Connect()}");
            scale.Tare();
            balance.Load = 37.4;
            // The one-second pause leaves time for weight reports after the load change to arrive
            // before Disconnect.
            Thread.Sleep(1000);
            scale.Disconnect();
        }
    }
}
