/*
 * Checks SelveRa data types without a device: a measurement round-trips through Save and LoadXml,
 * Lab converts a reflectance curve after taking off gloss, and fixed reply strings parse into
 * status and calibration settings.
 */
using System;
using System.IO;
using System.Linq;
using AN.Drivers.SelveRa.Enums;
using AN.Drivers.SelveRa.Info;
using Xunit;

namespace Fractal.Tests.SelveRa
{
    public class SelveRaDataTests
    {
        [Fact]
        public void Measurement_SaveAndLoadXml()
        {
            var range = new SelveRaRange(SelveRaRange.RangeStep.w10nm, SelveRaRange.RangeWidth.w400to700);
            // 31 values from 0.1 to 0.85 in steps of 0.025, one for each 10 nm point from 400 to
            // 700.
            var data = Enumerable.Range(0, 31).Select(i => 0.1 + 0.025 * i).ToArray();
            var created = new DateTime(2024, 5, 6, 7, 8, 9);
            using var stream = new MemoryStream();
            Assert.True(SelveRaMeasurement.Save(new SelveRaMeasurement(range, SpecularComponent.SCE, data, created), stream));

            // Writing left the MemoryStream positioned at its end, so it is rewound before LoadXml
            // reads it.
            stream.Position = 0;
            var loaded = SelveRaMeasurement.LoadXml(stream);
            Assert.Equal(data, loaded.Data);
            Assert.Equal(SpecularComponent.SCE, loaded.SpecularComponent);
            Assert.Equal(created, loaded.Created);
            // The loaded range must come back as 400 to 700 with 31 points, which matches the
            // saved step and width.
            Assert.Equal((400, 700, 31), (loaded.Range.Start, loaded.Range.End, loaded.Range.Count));
        }

        [Fact]
        public void Lab_TakesTheGlossOffEachReflectance()
        {
            var range = new SelveRaRange(SelveRaRange.RangeStep.w10nm, SelveRaRange.RangeWidth.w400to700);
            // A flat 50 % grey at 8 degrees less the default gloss 0.032 is a flat 0.468: neutral.
            var lab = new AN.Drivers.SelveRa.ColorCalculations.Lab(new AN.Drivers.SelveRa.ColorCalculations.ReflectionInfo(8, Enumerable.Repeat(0.5, 31).ToList(), range));
            // Rounding to two places lets a and b compare as exactly 0 for the neutral grey.
            Assert.Equal((74.06, 0, 0), (Math.Round(lab.L, 2), Math.Round(lab.A, 2), Math.Round(lab.B, 2)));
        }

        [Fact]
        public void StatusReply_Parsing()
        {
            // One status reply fills every field checked below, down to the firmware version
            // "2.80" at its end.
            var status = SelveRaStatusFactory.GetStatus("EXT002F3ExxTxxEs2.80");
            Assert.Equal(SpecPortSetting.Excluded, status.SpecPort);
            Assert.Equal(ApertureSetting.XLAV, status.Aperture);
            Assert.Equal(CalibrationSetting.Transmission, status.Calibration);
            Assert.Equal(FilterSetting.Cutoff420nm, status.Filter);
            Assert.Equal(MeasureRemoteTriggerSetting.MeasureButtonPressed, status.MeasureRemoteTrigger);
            Assert.Equal(GeometrySetting.Light0observer45, status.Geometry);
            Assert.True(status.CalibrationError);
            Assert.Equal(MeasurementErrorCode.OutOfRangeReadings, status.MeasurementError);
            Assert.Equal(FilterErrorCode.FilterNotSupported, status.FilterError);
            Assert.Equal(ModelType.DC800OrSF600, status.ModelType);
            Assert.Equal("2.80", status.FirmwareVersion);

            // The calibration status reply: the block, a line break, 'x' padding, then mode and specular.
            var calibration = new CalibrationStatus("INR001xxxxxxxxxs2.70\r\nxxTEN001R");
            // CalibrationStatus parses the reply on its own, without SelveRaStatusFactory, and
            // yields these three settings.
            Assert.Equal(MeasurementModes.Transmission, calibration.MeasurementMode);
            Assert.Equal(SpecPortSetting.Excluded, calibration.SpecularSettings);
            Assert.Equal(FilterSetting.Cutoff400nm, calibration.UVFilterType);
        }
    }
}
