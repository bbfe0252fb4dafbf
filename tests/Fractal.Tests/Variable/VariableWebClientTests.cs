/*
 * Runs the web client against an in-process event server that accepts a single API key, using an
 * IHttpClientFactory built from a service collection. The helpers build a status, statistics and a
 * measurement with known values. One test posts a calibration event and then reads the JSON the
 * server stored, checking names and derived fields. Other tests cover a bare-array id reply, a
 * wrong key, a serial rejected before any request is sent, and a 2xx reply with no id.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using AN.Drivers.Variable.Internal.Commands.CommandData;
using AN.Drivers.Variable.Internal.Info;
using AN.Drivers.Variable.WebClient;
using AN.Serialization.Instruments.Variable;
using AN.Serialization.Measurement;
using Microsoft.Extensions.DependencyInjection;
using Stubs.WebEvents;
using Xunit;

namespace Fractal.Tests.Variable
{
    public sealed class VariableWebClientTests : IDisposable
    {
        private readonly EventServer _server = new EventServer("key-123");
        /// <summary>
        /// AddHttpClient registers the default factory, and a service provider built from the
        /// collection supplies it.
        /// </summary>
        private readonly IHttpClientFactory _factory = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();

        public void Dispose() => _server.Dispose();

        /// <summary>
        /// The default key matches the server's key. Passing another key makes the server answer
        /// 401.
        /// </summary>
        private VariableWebClient Client(string apiKey = "key-123") => new VariableWebClient(_factory, _server.BaseAddress, apiKey);

        /// <summary>
        /// A 12-character serial passes the client's length check. The firmware parts reappear as
        /// firmwareVersionMain and firmwareVersionSecondary.
        /// </summary>
        private static CallabexInstrumentStatus Status(string serial) => new CallabexInstrumentStatus(new SetupInformation(), new GetDeviceInfoCommandData
        {
            SerialNumber = serial, FirmwareMain = "2.4.1", FirmwareSub = "1.7", BatteryVolts = 3.9f, BatteryPercentage = 87, ModelNumber = 101,
            CalibrationStatus = new CALLABEXCalibrationStatus(new GetCalibrationInfoCommandData { IsValid = true, UserCalibrationDue = 600, UserVerifyDue = 60 })
        });

        /// <summary>
        /// A battery level of 3850 is expected as 3.85 in batteryLevelAtScanTime.
        /// </summary>
        private static CALLABEXDeviceStatistics Statistics() =>
            new CALLABEXDeviceStatistics(new GetDeviceStatisticsCommandData { LastCalibrationBatteryLevel = 3850 });

        private static CallabexMeasurement Measurement()
        {
            var measurement = new CallabexMeasurement { Source = "CALLABEX, HW1 2.4.1:1.7", MotionFault = false, PanelContactOkay = true, Fluorescence = 2 };
            measurement.FenbelixTexture.Coarseness = 7.5;
            // The key SparklingArea45 lands at index 1 of the posted sparklingArea array.
            measurement.TextureValues["SparklingArea45"] = 2;
            measurement.Gloss.Add(new GlossInfo { Angle = 60, Value = 88 });
            measurement.GetMeasurementData().ReflectionData.Add(new ReflectionData { Angle = 45, Values = new[] { 0.5, 0.6 } });
            return measurement;
        }

        [Fact]
        public async Task ChecksTheConnection()
        {
            var response = await Client().GetIsConnectionOkayAsync();
            Assert.True(response.IsSuccessful);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        }

        [Fact]
        public async Task PostsACalibrationEvent()
        {
            var response = await Client().PostCalibrationDataAsync(Measurement(), Status("CBX000000042"), Statistics());
            Assert.True(response.IsSuccessful);

            // Exactly one event must be stored, and its value is the posted JSON body.
            var stored = JsonDocument.Parse(_server.Events.Single().Value).RootElement;
            Assert.Equal("calibration", stored.GetProperty("event_type").GetString());
            // The event type appears only as snake-case event_type, with no camel-case copy.
            Assert.False(stored.TryGetProperty("eventType", out _));
            Assert.Equal("CBX000000042", stored.GetProperty("serial").GetString());
            Assert.Equal(("2.4.1", "1.7"), (stored.GetProperty("firmwareVersionMain").GetString(), stored.GetProperty("firmwareVersionSecondary").GetString()));
            Assert.Equal(7.5, stored.GetProperty("coarseness").GetDouble());
            Assert.Equal(2, stored.GetProperty("sparklingArea")[1].GetDouble());
            Assert.Equal(0.6, stored.GetProperty("reflectionData")[0].GetProperty("values")[1].GetDouble());
            Assert.Equal(88, stored.GetProperty("gloss")[0].GetProperty("value").GetDouble());
            // contactFault is the inverse of PanelContactOkay, which is true here.
            Assert.False(stored.GetProperty("contactFault").GetBoolean());
            Assert.Equal(3.85, stored.GetProperty("batteryLevelAtScanTime").GetDouble(), 3);
        }

        [Fact]
        public async Task ReadsABareArrayId()
        {
            // The server replies with a bare JSON array of ids instead of an object, and the
            // client must still read "evt-1".
            _server.BareArrayIds = true;
            var request = EventDataFactory.CreateCalibrationEventDataRequest(Measurement(), Status("CBX000000042"), Statistics());
            var response = await Client().SendEventDataRequestAsync(request, true);
            Assert.Equal(new[] { "evt-1" }, response.EventData.Ids);
        }

        [Fact]
        public async Task ReportsTheErrorTextOfA4xx()
        {
            var response = await Client("wrong").PostCalibrationDataAsync(Measurement(), Status("CBX000000042"), Statistics());
            Assert.False(response.IsSuccessful);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
            // On a 4xx reply the error message is the server's response text.
            Assert.Equal("missing or unknown API key", response.ErrorMessage);
        }

        [Fact]
        public async Task RefusesASerialThatIsNot12CharactersBeforeSending()
        {
            // "CBX42" has 5 characters. The client answers PreconditionFailed itself, and the
            // server records no event.
            var response = await Client().PostCalibrationDataAsync(Measurement(), Status("CBX42"), Statistics());
            Assert.Equal(HttpStatusCode.PreconditionFailed, response.StatusCode);
            Assert.Empty(_server.Events);
        }

        [Fact]
        public async Task FailsOnA2xxWithoutId()
        {
            // In read-only mode the server answers 200 without an id. The client keeps the OK
            // status but reports failure, with an error message mentioning read-only.
            _server.ReadOnly = true;
            var response = await Client().PostCalibrationDataAsync(Measurement(), Status("CBX000000042"), Statistics());
            Assert.False(response.IsSuccessful);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("read-only", response.ErrorMessage);
        }
    }
}
