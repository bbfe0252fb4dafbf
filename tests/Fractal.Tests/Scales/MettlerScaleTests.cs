/*
 * Drives MettlerScale against a MettlerBalance on a pseudo-terminal: each test starts its own
 * balance, sets its Load and checks what the plug-in streams through WeightReceived into a
 * WeightLog. Connected is the shared setup: it subscribes, connects and waits for the first 12.4
 * reading, so later steps run with streaming already live.
 */
using System.Threading;
using Mettler.Driver;
using Stubs.Devices;
using Stubs.Scales;
using Xunit;

namespace Fractal.Tests.Scales
{
    /// <summary>The Mettler plug-in as a host calls it, against the MT-SICS stand-in balance on a pseudo-terminal.</summary>
    public class MettlerScaleTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty log.
        /// </summary>
        private readonly WeightLog _weights = new WeightLog();

        private MettlerScale Connected(MettlerBalance balance)
        {
            // Load is set before Connect so the first streamed value is known and WaitFor(12.4)
            // can prove streaming has started.
            balance.Load = 12.4;
            var scale = new MettlerScale(balance.PortPath);
            // Subscribing before Connect keeps the first readings from being missed.
            scale.WeightReceived += _weights.Add;
            Assert.True(scale.Connect());
            Assert.True(_weights.WaitFor(12.4));
            return scale;
        }

        [Fact]
        public void Connect_RaisesConnectionChanged_AndReadsInfo()
        {
            using var balance = MettlerBalance.Start();
            using var scale = new MettlerScale(balance.PortPath);
            var changes = 0;
            scale.ConnectionChanged += (sender, e) => changes++;
            Assert.True(scale.Connect());
            Assert.True(scale.Connected);
            Assert.Equal(1, changes);
            Assert.Equal(("mettler-scale", MettlerBalance.SoftwareVersion), (scale.Info.Id, scale.Info.FirmwareVersion));
        }

        [Fact]
        public void WeightReceived_StreamsTheLoad()
        {
            using var balance = MettlerBalance.Start();
            using var scale = Connected(balance);
            balance.Load = 20.55;
            Assert.True(_weights.WaitFor(20.55));
        }

        [Fact]
        public void Tare_ThenWeightsAreNet()
        {
            using var balance = MettlerBalance.Start();
            using var scale = Connected(balance);
            // Taring at 12.4 zeroes the reading; raising Load to 15 then reads 15 − 12.4 = 2.6,
            // the net weight.
            scale.Tare();
            Assert.True(_weights.WaitFor(0));
            balance.Load = 15;
            Assert.True(_weights.WaitFor(2.6));
        }

        [Fact]
        public void SetWeight_PresetsTareAtLoadPlusTarget()
        {
            using var balance = MettlerBalance.Start();
            using var scale = Connected(balance);
            // SetWeight(5) at a load of 12.4 reads −5, so the tare sits at 12.4 + 5 = 17.4;
            // loading 17.4 then reads 0.
            scale.SetWeight(5);
            Assert.True(_weights.WaitFor(-5));
            balance.Load = 17.4;
            Assert.True(_weights.WaitFor(0));
        }

        [Fact]
        public void Disconnect_WhileStreaming_ResetsTheBalanceAndStopsWeights()
        {
            using var balance = MettlerBalance.Start();
            var scale = Connected(balance);
            Assert.True(balance.Streaming);
            scale.Disconnect();
            Assert.False(scale.Connected);
            // The log is cleared only once the balance has stopped streaming, and the 300 ms sleep
            // leaves room for any reading that would still follow the change of Load.
            Assert.True(SpinWait.SpinUntil(() => !balance.Streaming, 1000));
            _weights.Clear();
            balance.Load = 30;
            Thread.Sleep(300);
            Assert.Empty(_weights.ToArray());
        }

        [Fact]
        public void Connect_LateReplies_StillConnects()
        {
            using var balance = MettlerBalance.Start();
            // Every reply is held back by ReplyDelay = 150, and Connect must still succeed.
            balance.ReplyDelay = 150;
            using var scale = new MettlerScale(balance.PortPath);
            Assert.True(scale.Connect());
        }

        [Fact]
        public void Connect_NoReplyOnThePort_ReturnsFalse()
        {
            // Nothing answers on a bare pseudo-terminal, so Connect must give up and return false.
            using var line = new PseudoTerminal();
            using var scale = new MettlerScale(line.SlavePath);
            Assert.False(scale.Connect());
        }
    }
}
