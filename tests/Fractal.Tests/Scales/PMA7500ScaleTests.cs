/*
 * Drives PMA7500Scale and its PMAConnector against the process-wide PmaScale, whose static fields
 * the tests both set and read back. The constructor resets it to COM5 with a load of 12.4 before
 * every test, and the Collection attribute keeps these tests from running in parallel over that
 * shared state. Connected subscribes the WeightLog, connects and waits for the first 12.4 reading.
 * Within bounds calls that could block.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using AN.InstrumentManager.Common.Enums;
using PMA.V7500.Driver;
using Stubs.Scales;
using Xunit;

namespace Fractal.Tests.Scales
{
    /// <summary>The PMA7500 plug-in as a host calls it, against the scal_cli stand-in (one simulated scale per process).</summary>
    [Collection("PMA scale")]
    public class PMA7500ScaleTests
    {
        private readonly WeightLog _weights = new WeightLog();

        /// <summary>
        /// xUnit constructs the class once per test, so this reset gives each test a fresh scale
        /// state.
        /// </summary>
        public PMA7500ScaleTests()
        {
            PmaScale.Reset("COM5");
            PmaScale.Load = 12.4;
        }

        /// <summary>
        /// Runs the action on the thread pool and returns false if it has not finished in time; an
        /// action that times out keeps running in the background.
        /// </summary>
        private static bool Within(int milliseconds, Action action) => Task.Run(action).Wait(milliseconds);

        private PMA7500Scale Connected()
        {
            var scale = new PMA7500Scale("COM5");
            scale.WeightReceived += _weights.Add;
            Assert.True(scale.Connect());
            Assert.True(_weights.WaitFor(12.4));
            return scale;
        }

        [Fact]
        public void Connect_OnDefaultPortCOM3_ReadsInfo()
        {
            PmaScale.Reset("COM3");
            using var scale = new PMA7500Scale();
            Assert.True(scale.Connect());
            Assert.True(scale.Connected);
            Assert.Equal(("pma-7500-scale", "70345612", "01-31-04", InstrumentType.Scale),
                (scale.Info.Id, scale.Info.SerialNumber, scale.Info.FirmwareVersion, scale.Info.InstrumentType));
        }

        [Fact]
        public void WeightReceived_ReportsGrams_FromGAndKgReplies()
        {
            using var scale = Connected();
            // The log must still see 1234.5 after the reply unit switches to kg, so kg replies
            // come back as the same gram value that Load holds.
            PmaScale.Unit = "kg";
            PmaScale.Load = 1234.5;
            Assert.True(_weights.WaitFor(1234.5));
        }

        [Fact]
        public void Tare_TaresTheLoad()
        {
            using var scale = Connected();
            _weights.Clear();
            Assert.True(Within(2000, scale.Tare));
            Assert.Equal(12.4, PmaScale.Tare, 9);
            Assert.True(_weights.WaitFor(0));
        }

        [Fact]
        public void SetWeight_WithUnitInReply_SetsTargetAboveCurrentLoad()
        {
            using var scale = Connected();
            Assert.True(Within(2000, () => scale.SetWeight(5)));
            // The target of 17.4 is the current load of 12.4 plus the requested 5.
            Assert.Equal(17.4, PmaScale.Target, 9);
        }

        [Fact]
        public void Disconnect_WhileStreaming_ClosesTheScaleAndStopsWeights()
        {
            var scale = Connected();
            scale.Disconnect();
            Assert.False(scale.Connected);
            // Open being false shows that Disconnect closed the scale session itself, not only the
            // plug-in's flag.
            Assert.False(PmaScale.Open);
            _weights.Clear();
            PmaScale.Load = 20;
            Thread.Sleep(100);
            Assert.Empty(_weights.ToArray());
        }

        [Fact]
        public void Connect_Twice_KeepsOneSession()
        {
            using var scale = Connected();
            // A second Connect on a live session returns true, and the 15 reading shows that
            // streaming carries on.
            Assert.True(scale.Connect());
            PmaScale.Load = 15;
            Assert.True(_weights.WaitFor(15));
            Assert.True(scale.Connected);
        }

        [Fact]
        public void Disconnect_WithoutConnect_Returns()
        {
            using var scale = new PMA7500Scale("COM5");
            Assert.True(Within(3000, scale.Disconnect));
        }

        [Fact]
        public void ScaleNotAnswering_ConnectFails_AndASilencedSessionEnds()
        {
            using var scale = new PMA7500Scale("COM5");
            // Connect fails while the scale is powered off. Once a connected scale goes silent,
            // the plug-in drops Connected within two seconds and closes the session itself, and a
            // later Disconnect still returns.
            PmaScale.PoweredOn = false;
            Assert.False(scale.Connect());
            PmaScale.PoweredOn = true;
            Assert.True(scale.Connect());
            PmaScale.PoweredOn = false;
            Assert.True(SpinWait.SpinUntil(() => !scale.Connected, 2000));
            Assert.False(PmaScale.Open);
            Assert.True(Within(3000, scale.Disconnect));
        }

        [Fact]
        public void ErrorReplies_TareReturns_AndWeighingResumes()
        {
            using var scale = Connected();
            PmaScale.Load = -3; // pan lifted: W answers ED;I;54, T;S answers ED;F;54
            // Tare must return despite the error reply and leave the tare at 0, and no error
            // reading may reach the log: every logged weight is still 12.4.
            Assert.True(Within(3000, scale.Tare));
            Assert.Equal(0, PmaScale.Tare);
            Assert.All(_weights.ToArray(), w => Assert.Equal(12.4, w));
            PmaScale.Load = 20;
            Assert.True(_weights.WaitFor(20));
        }

        /// <summary>
        /// NoInlining keeps the connector local to this frame, so no live reference remains once it
        /// returns and GC.Collect can finalize it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OpenAndDrop()
        {
            // PMAConnector's constructor is not public, so it is called through reflection with
            // the port name.
            var connector = (PMAConnector)Activator.CreateInstance(typeof(PMAConnector),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { "COM5" }, null);
            Assert.True(connector.Connect()); // the stand-in's handle is an address above 2^32
        }

        [Fact]
        public void Connector_With64BitHandle_IsClosedByItsFinalizer()
        {
            OpenAndDrop();
            // WaitForPendingFinalizers blocks until the connector's finalizer has run, so Open can
            // be checked right after.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.False(PmaScale.Open);
        }
    }
}
