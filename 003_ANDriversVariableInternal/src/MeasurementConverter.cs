/*
 * Decodes the instrument's binary payloads into measurement and worklist objects. Each public
 * method wraps the bytes in a BinaryReader and hands it to ReadCompact, which reads the fields
 * strictly in payload order, so the histogram reader can carry on from where the compact part
 * ended. The worklist path first lets WorklistItemConverter read the item header, then uses the
 * offset it returns to pass the remaining bytes to the compact reader. The instrument status is
 * used only to build the measurement's Source text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AN.Drivers.Variable.Interfaces;
using AN.Serialization.Instruments.Variable;
using AN.Serialization.Measurement;

namespace AN.Drivers.Variable.Internal
{
    /// <summary>
    /// Turns downloaded payloads into measurements. Compact payload (little-endian): uint32 unix time,
    /// byte flags (bit 0 motion fault, bit 1 panel contact okay), float body temperature, body humidity,
    /// panel temperature, SPECTRAL_ANGLE_COUNT x SPECTRAL_PTS_CNT float reflectances, float coarseness,
    /// diffuse coarseness, CAMERA_ANGLE_COUNT float glints (25, 45, 75), float graininess,
    /// CAMERA_ANGLE_COUNT float sparkling area, grade and intensity (15, 45, 75), float gloss at 60 and
    /// int16 fluorescence. The histogram payload adds, per camera angle, uint32 num_binds and that many
    /// uint32 values. A worklist item payload is the compact worklist item followed, when it has one,
    /// by the compact measurement.
    /// </summary>
    internal static class MeasurementConverter
    {
        /// <summary>
        /// ReadCompact indexes this by the spectral angle loop, so it needs at least
        /// SPECTRAL_ANGLE_COUNT entries, in the order the payload carries the blocks: the first
        /// block of reflectances is tagged -15, the second 15, and so on.
        /// </summary>
        private static readonly int[] SpectralAngles = { -15, 15, 25, 45, 75, 110 };
        /// <summary>
        /// Suffixes for the sparkling texture keys, giving keys such as SparklingArea15,
        /// SparklingArea45 and SparklingArea75.
        /// </summary>
        private static readonly int[] SparklingAngles = { 15, 45, 75 };

        /// <summary>
        /// Disposing the reader also disposes the memory stream. A payload shorter than the compact
        /// layout ends in an EndOfStreamException from the reader, while extra trailing bytes are
        /// ignored.
        /// </summary>
        public static CallabexMeasurement SerializedMeasurementFromCompactPayload(byte[] payload, IVariableInstrumentStatus status)
        {
            using (var reader = new BinaryReader(new MemoryStream(payload)))
            {
                return ReadCompact(reader, status);
            }
        }

        /// <summary>
        /// The compact part is read first and the histograms come from the same reader, so the
        /// histogram bytes must follow the compact ones directly.
        /// </summary>
        public static CallabexMeasurement SerializedMeasurementFromHistogramPayload(byte[] payload, IVariableInstrumentStatus status)
        {
            using (var reader = new BinaryReader(new MemoryStream(payload)))
            {
                var measurement = ReadCompact(reader, status);
                measurement.Histograms = new List<uint[]>();
                for (var i = 0; i < VMInfo.CAMERA_ANGLE_COUNT; i++)
                {
                    var histogram = new Histogram { num_binds = reader.ReadUInt32() };
                    // ToArray forces the lazy Select at once, so every value of one histogram is
                    // read before the next num_binds. For example, num_binds 3 takes 4 + 3 × 4 =
                    // 16 bytes. Histogram only stages the read; only its vals array is kept.
                    histogram.vals = Enumerable.Range(0, (int)histogram.num_binds).Select(_ => reader.ReadUInt32()).ToArray();
                    measurement.Histograms.Add(histogram.vals);
                }
                return measurement;
            }
        }

        /// <summary>
        /// The item converter returns the offset just past the item. For example, an item with a
        /// four-letter name and empty labels ends at 4 + 4 + 1 + (1 + 4) + 1 + 1 = 16, so any
        /// measurement starts at byte 16.
        /// </summary>
        public static WorklistRecord WorklistItemFromCompactPayload(byte[] payload, IVariableInstrumentStatus status)
        {
            var (next, item) = WorklistItemConverter.WorklistItemFromCompactPayload(payload, 0);
            // Only a has_msmt byte of exactly 1 counts as having a measurement; any other value
            // means none, and the trailing bytes are then left unread.
            var record = new WorklistRecord
            {
                Id = item.Id, Order = item.Order, Name = item.Name, Label1 = item.Label1, Label2 = item.Label2,
                HasMeasurement = item.HasMeasurement == 1
            };
            if (record.HasMeasurement)
            {
                // Skip copies the tail into a new array, so the compact reader starts at position
                // zero.
                record.Measurement = SerializedMeasurementFromCompactPayload(payload.Skip(next).ToArray(), status);
            }
            return record;
        }

        /// <summary>
        /// The reads follow the wire order, so moving any one of them shifts every field after it.
        /// </summary>
        private static CallabexMeasurement ReadCompact(BinaryReader reader, IVariableInstrumentStatus status)
        {
            // The timestamp is taken as UTC seconds and converted to the local time zone of the
            // machine running the driver. Source stays null when no status is given.
            var measurement = new CallabexMeasurement
            {
                Date = Utils.UnixTimeStampToUtcDateTime(reader.ReadUInt32()).ToLocalTime(),
                Source = status == null ? null : $"{status.CallabexFullModelName} {status.FirmwareVersion}"
            };
            // Only the two low bits are read and the rest are ignored. For example, 0x03 sets both
            // MotionFault and PanelContactOkay, while 0x02 sets only PanelContactOkay.
            var flags = reader.ReadByte();
            measurement.MotionFault = (flags & 1) != 0;
            measurement.PanelContactOkay = (flags & 2) != 0;
            measurement.BodyTemperature = reader.ReadSingle();
            measurement.BodyHumidity = reader.ReadSingle();
            measurement.PanelTemperature = reader.ReadSingle();
            // Each angle adds one ReflectionData to the data returned by GetMeasurementData, with
            // SPECTRAL_PTS_CNT reflectances widened from float to double.
            for (var angle = 0; angle < VMInfo.SPECTRAL_ANGLE_COUNT; angle++)
            {
                measurement.GetMeasurementData().ReflectionData.Add(new ReflectionData
                {
                    Angle = SpectralAngles[angle],
                    Values = Enumerable.Range(0, VMInfo.SPECTRAL_PTS_CNT).Select(_ => (double)reader.ReadSingle()).ToArray()
                });
            }
            measurement.FenbelixTexture.Coarseness = reader.ReadSingle();
            measurement.FenbelixTexture.DiffuseCoarseness = reader.ReadSingle();
            // The three glint values are read in 25, 45, 75 order into fixed properties.
            measurement.FenbelixTexture.Glints25 = reader.ReadSingle();
            measurement.FenbelixTexture.Glints45 = reader.ReadSingle();
            measurement.FenbelixTexture.Glints75 = reader.ReadSingle();
            measurement.TextureValues["Graininess"] = reader.ReadSingle();
            // The keys go name by name: all three angles of SparklingArea, then of SparklingGrade,
            // then of SparklingIntensity, nine floats in all.
            foreach (var name in new[] { "SparklingArea", "SparklingGrade", "SparklingIntensity" })
            {
                foreach (var angle in SparklingAngles)
                {
                    measurement.TextureValues[name + angle] = reader.ReadSingle();
                }
            }
            // Gloss is one float, stored with a fixed angle of 60.
            measurement.Gloss.Add(new GlossInfo { Angle = 60, Value = reader.ReadSingle() });
            // Fluorescence is a signed 16-bit value and the last field read.
            measurement.Fluorescence = reader.ReadInt16();
            return measurement;
        }
    }
}
