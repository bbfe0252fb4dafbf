/*
 * Tests the data exchange contracts. A Measurement must survive a DataContractSerializer round
 * trip with its identity, date, instrument, geometry and tags, and the InstrumentType helpers must
 * classify instrument strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using SELROTEC.GALMEREX.DataExchange.Contracts;
using Xunit;

namespace Fractal.Tests.DataExchange
{
    public class ContractTests
    {
        [Fact]
        public void MeasurementContractRoundTripKeepsGeometryAndTags()
        {
            // One geometry of two reflections with angles 45 and 15; the check below expects a
            // ResultingAngle of 60 after the round trip.
            var m = new Measurement
            {
                Name = "panel 1",
                MeasurementID = Guid.NewGuid(),
                MeasurementDate = new DateTime(2026, 12, 1, 8, 30, 0, DateTimeKind.Utc),
                InstrumentInfo = new InstrumentInfo { SerialNo = "4711", InstrumentType = InstrumentType.BykMacI },
                Geometry = new List<ReflectionValues> { new ReflectionValues(new List<Reflection> { new Reflection(400, 0.25), new Reflection(410, 0.5) }, 45, 15, 0) },
                Tags = new List<ContractsKeyValuePair<string, object>> { new ContractsKeyValuePair<string, object>("batch", "B-12") },
            };

            var serializer = new DataContractSerializer(typeof(Measurement));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, m);
            // The stream is rewound before reading; otherwise ReadObject would start at the end of
            // what was written.
            stream.Position = 0;
            var back = (Measurement)serializer.ReadObject(stream);

            Assert.Equal(m.Name, back.Name);
            Assert.Equal(m.MeasurementID, back.MeasurementID);
            Assert.Equal(m.MeasurementDate, back.MeasurementDate);
            Assert.Equal("4711", back.InstrumentInfo.SerialNo);
            Assert.Equal(60, back.Geometry[0].ResultingAngle);
            // Reflections keep their order: index 1 is the 410 point.
            Assert.Equal(0.5, back.Geometry[0].Values[1].Value);
            Assert.Equal(410, back.Geometry[0].Values[1].WaveLength);
            Assert.NotNull(back.Tags);
            Assert.Equal("batch", back.Tags[0].Key);
            // A tag value typed as object comes back as the same string.
            Assert.Equal("B-12", back.Tags[0].Value);
        }

        [Fact]
        public void InstrumentTypeChecks()
        {
            // Matching ignores case, and null is rejected rather than throwing.
            Assert.True(InstrumentType.IsMacbethInstrument("MACBETH"));
            Assert.False(InstrumentType.IsMacbethInstrument(null));
            // Case and inner spaces are ignored, yet the plain variant without the final i does
            // not count as the i instrument.
            Assert.True(InstrumentType.IsBykMacInstrument("bykmac"));
            Assert.True(InstrumentType.IsBykMaciInstrument("byk mac i"));
            Assert.True(InstrumentType.IsBykMaciInstrument("BYKmaci"));
            Assert.False(InstrumentType.IsBykMaciInstrument("BykMac"));
            // Surrounding spaces are tolerated, a blank string matches nothing, and unrelated
            // names are rejected.
            Assert.True(InstrumentType.IsSelveRaInstrument(" DC 800 "));
            Assert.True(InstrumentType.IsSelveRaInstrument("SelveRa DF110"));
            Assert.False(InstrumentType.IsSelveRaInstrument("   "));
            Assert.False(InstrumentType.IsSelveRaInstrument("TeleFlash"));
        }
    }
}
