/*
 * Converts spectral reflectance measurements from one instrument's set of measuring geometries to
 * another's. Most methods trim each source spectrum to a wavelength range, apply the
 * BernsAndPetersen coefficient set for the matching target geometry, and wrap the result as R with
 * a gloss value. The coefficient sets are static fields, built once when the type initializes and
 * shared by every call. Several Diffuse/8° conversions just delegate to their target factory's
 * Convert. The AutomatchicVision, MA60 and MA91 paths add steps: a fitted quadratic that
 * synthesizes a 75° spectrum, or a lightness test that picks solid or effect coefficients.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using SELROTEC.GALMEREX.Fractal;
using SELROTEC.GALMEREX.Fractal.Extensions;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	using Coefficients = SELROTEC.GALMEREX.Fractal.BernsAndPetersen.Coefficients;

	public static partial class Conversions
	{
		/// <summary>
		/// Holds one coefficient set per ColorChecker geometry (25°, 45°, 110°), indexed by that
		/// ColorChecker geometry in the AM3 path.
		/// </summary>
		static readonly ColorChecker<Coefficients> BnPAM3toColorChecker = BernsAndPetersenFactory.Create(ColorCheckerFactory.Geo25, ColorCheckerFactory.Geo45, ColorCheckerFactory.Geo110);
		/// <summary>
		/// Built from the same three ColorChecker geometries as the AM3 set, but read through
		/// BernsAndPetersen.Apply instead of ApplyQcap.
		/// </summary>
		static readonly ColorChecker<Coefficients> BnPAM6iToColorChecker = BernsAndPetersenFactory.Create(ColorCheckerFactory.Geo25, ColorCheckerFactory.Geo45, ColorCheckerFactory.Geo110);
		/// <summary>
		/// A single coefficient set with no geometry index, because TeleFlash has one geometry;
		/// both ToTeleflash overloads share it.
		/// </summary>
		static readonly Coefficients BnPbykmaciToTeleflash = BernsAndPetersenFactory.Create(TeleFlashFactory.Geo);
		static readonly Coefficients BnPbykmaciToLabScanXe = BernsAndPetersenFactory.Create(LabScanXeFactory.Geo);
		/// <summary>
		/// Indexed by AM6i geometry in ToAM6iLevel, where the AM3 25°, 45° and 110° spectra map to
		/// the AM6i geometries of the same angle.
		/// </summary>
		static readonly AM6i<Coefficients> BnPAM3toAM6i = BernsAndPetersenFactory.Create(AM6iFactory.Geo25, AM6iFactory.Geo45, AM6iFactory.Geo110);
		/// <summary>
		/// Indexed by AM3 geometry in ToAM3, which applies it to the full ColorChecker spectra
		/// before trimming to the AM3 range.
		/// </summary>
		static readonly AM3<Coefficients> BnPColorCheckerToAM3 = BernsAndPetersenFactory.Create(AM3Factory.Geo25, AM3Factory.Geo45, AM3Factory.Geo110);
		static readonly AM6i<Coefficients> BnPColorCheckerToAM6i = BernsAndPetersenFactory.Create(AM6iFactory.Geo25, AM6iFactory.Geo45, AM6iFactory.Geo110);

		/// <summary>
		/// The six constants p0 to p5, spread over the AutomatchicVision wavelength range, are the
		/// weights of the quadratic in ToAM6i that synthesizes the 75° spectrum. They must span the
		/// same range as the 45° and 110° spectra they multiply.
		/// </summary>
		static readonly Spectrum p0 = Spectrum.CreateConstant(AutomatchicVisionFactory.Range, -1.13673243117101E-03);
		static readonly Spectrum p1 = Spectrum.CreateConstant(AutomatchicVisionFactory.Range, 8.06107507397572E-01);
		static readonly Spectrum p2 = Spectrum.CreateConstant(AutomatchicVisionFactory.Range, 2.06637412663873E-03);
		static readonly Spectrum p3 = Spectrum.CreateConstant(AutomatchicVisionFactory.Range, 2.83672844826112E-01);
		static readonly Spectrum p4 = Spectrum.CreateConstant(AutomatchicVisionFactory.Range, -6.15380981270962E-04);
		static readonly Spectrum p5 = Spectrum.CreateConstant(AutomatchicVisionFactory.Range, -6.35405570694666E-01);

		/// <summary>
		/// Indexed by the SF600In geometry. The Selvera 800 spectrum is converted on its own range
		/// and trimmed afterwards.
		/// </summary>
		static readonly SF600In<Coefficients> Selvera800InTo600In = BernsAndPetersenFactory.Create(SF600InFactory.Geo);
		static readonly SF600Ex<Coefficients> Selvera800ExTo600Ex = BernsAndPetersenFactory.Create(SF600ExFactory.Geo);

		/// <summary>
		/// Colour-matching functions for the MA60 and MA91 XYZ/Lab lightness test. They are built
		/// from the E_308 data with each entry multiplied by -1, plus a second argument of 2.
		/// </summary>
		static readonly CMF Cmf = CMF.Create(CMFType.E_308.Data.Select(s => s * -1).ToArray(), 2);

		/// <summary>
		/// Effect and solid coefficient sets over the four MA60 geometries. ToBYKmaci picks one per
		/// measurement, and the Diffuse/8° paths always use the solid set.
		/// </summary>
		static readonly MA60<Coefficients> BnPma60ToBYKmaciEffect = BernsAndPetersenFactory.CreateEffect(MA60Factory.Geo15, MA60Factory.Geo25, MA60Factory.Geo45, MA60Factory.Geo75);
		static readonly MA60<Coefficients> BnPma60ToBYKmaciSolid = BernsAndPetersenFactory.CreateSolid(MA60Factory.Geo15, MA60Factory.Geo25, MA60Factory.Geo45, MA60Factory.Geo75);

		/// <summary>
		/// Solid coefficients for the single BYK-mac i Diffuse/8° geometry, applied after the 0.04
		/// offset in the MA60Geo45 conversion.
		/// </summary>
		static readonly Coefficients BnPma60Geo45ToBYKmaciDiffuse8In = BernsAndPetersenFactory.CreateSolid(BYKmaciDiffuse8InFactory.Geo);

		/// <summary>
		/// Shared by the Selvera 800 In and SF600In overloads of ToAM6iDiffuse8In, so both sources
		/// get the same correction.
		/// </summary>
		static readonly Coefficients BnPSelveraToAM6iDiffuse8In = BernsAndPetersenFactory.Create(AM6iDiffuse8InFactory.Geo);
		/// <summary>
		/// Shared by both ToAutomatchicVisionDiffuse8In overloads that take Selvera 800 In or
		/// SF600In spectra.
		/// </summary>
		static readonly Coefficients BnPSelveraToAutomatchicVisionDiffuse8In = BernsAndPetersenFactory.Create(AutomatchicVisionDiffuse8InFactory.Geo);
		static readonly Coefficients BnPAutomatchicVisionDiffuse8InToSelvera = BernsAndPetersenFactory.Create(Selvera800InFactory.Geo);

		static readonly Coefficients BnPSelveraToBYKmaciDiffuse8In = BernsAndPetersenFactory.CreateSolid(BYKmaciDiffuse8InFactory.Geo);
		
		/// <summary>
		/// There are three 3×3 blocks, one per listed B/W panel. This table of the first commit is
		/// garbled: it names no geometries and gives 3 values where the Selvera target has 31, so
		/// ConvertBykToSelvera cannot use it; it is kept here as found.
		/// </summary>
		static readonly double[][][] BykToSelveraPanelTable = new double[][][]
		{
			new[]
			{	 // Gray B/W
				new[] { 9.109214e-01, 9.218053e-01, 8.897744e-01 },
				new[] { 9.065862e-01, 9.490336e-01, 9.965172e-01 },
				new[] { -2.920990e-01, -3.373442e-01, -2.379182e-01 },
			},
			new[]
			{	// Red B/W
				new[] { 8.994678e-01, 9.214819e-01, 8.783789e-01 },
				new[] { 9.009273e-01, 9.488665e-01, 1.001625e+00 },
				new[] { -2.725156e-01, -3.198919e-01, -2.128275e-01 },
			},
			new[]
			{	// Yellow B/W
				new[] { 9.098941e-01, 9.254222e-01, 9.029326e-01 },
				new[] { 9.050474e-01, 9.455901e-01, 9.914393e-01 },
				new[] { -2.615285e-01, -2.990570e-01, -1.931225e-01 },
			}
		};

		/// <summary>
		/// Three values, one per column of each 3×3 block in the panel table above.
		/// </summary>
		static readonly double[] BykToSelveraPanelBias = new double[]
		{
			-3.207296e-03, -9.661275e-03, 1.921440e-03
		};

		/// <summary>
		/// Placeholder for the lost BYK -> Selvera table: one row per Selvera wavelength, read by
		/// ConvertBykToSelvera as bias + weighted 45° and 75° reflectances. The weights give the
		/// sibling BYK-mac i Diffuse/8°In estimate, (R45 + R75) / 2 + 0.04.
		/// </summary>
		static readonly Geometries<double[]>[] BykToSelveraCoeffients = Enumerable.Range(0, 31)
			.Select(i => new Geometries<double[]> { { BYKmaciFactory.Geo45, HalfAt(i) }, { BYKmaciFactory.Geo75, HalfAt(i) } }).ToArray();

		/// <summary>
		/// Added row by row to the weighted sum, giving the 0.04 offset for each of the 31 Selvera
		/// wavelengths.
		/// </summary>
		static readonly double[] BykToSelveraBias = Enumerable.Repeat(0.04, 31).ToArray();

		/// <summary>
		/// Builds a 31-element weight row that is zero except at index i. For example, HalfAt(3)
		/// gives 0.5 at index 3, so row 3 takes half of the 45° and half of the 75° value at that
		/// same wavelength.
		/// </summary>
		static double[] HalfAt(int i)
		{
			var weights = new double[31];
			weights[i] = 0.5;
			return weights;
		}

		/// <summary>
		/// Requires more than three wavelengths on each of the 25°, 45° and 110° AM3 spectra. Each
		/// spectrum is trimmed to the ColorChecker range before ApplyQcap, then wrapped with the
		/// caller's gloss.
		/// </summary>
		public static ColorChecker<R> ToColorChecker(this AM3<R> measurement, double gloss)
		{
			try
			{
				// A spectrum with 3 or fewer points fails here. For example, a 3-point 45°
				// spectrum throws the ArgumentException even if the others are full.
				if (measurement[AM3Factory.Geo25].Range.Count <= 3 || measurement[AM3Factory.Geo45].Range.Count <= 3 || measurement[AM3Factory.Geo110].Range.Count <= 3)
				{
					throw new ArgumentException("measurement must have more than 3 wavelengths", "measurement");
				}

				return ColorCheckerFactory.Create
				(
					BernsAndPetersen.ApplyQcap(measurement[AM3Factory.Geo25].GetRanged(ColorCheckerFactory.Range), BnPAM3toColorChecker[ColorCheckerFactory.Geo25]).R(gloss),
					BernsAndPetersen.ApplyQcap(measurement[AM3Factory.Geo45].GetRanged(ColorCheckerFactory.Range), BnPAM3toColorChecker[ColorCheckerFactory.Geo45]).R(gloss),
					BernsAndPetersen.ApplyQcap(measurement[AM3Factory.Geo110].GetRanged(ColorCheckerFactory.Range), BnPAM3toColorChecker[ColorCheckerFactory.Geo110]).R(gloss)
				);
			}
			catch (Exception ex)
			{
				// A null measurement fails on its first index above. That exception is wrapped as
				// ArgumentNullException naming "measurement", and any other failure, including the
				// range check, is thrown again.
				if (measurement == null)
				{
					throw new ArgumentNullException("measurement", ex);
				}
				else
				{
					throw ex;
				}
			}
		}

		/// <summary>
		/// Passes the measurement and gloss through to the target factory's Convert.
		/// </summary>
		public static AM3Diffuse8In<R> ToAM3Diffuse8In(this AM3<R> measurement, double gloss)
		{
			return AM3Diffuse8InFactory.Convert(measurement, gloss);
		}

		/// <summary>
		/// Mirrors the AM3 overload but calls BernsAndPetersen.Apply, not ApplyQcap, with the
		/// AM6i-specific coefficient set.
		/// </summary>
		public static ColorChecker<R> ToColorChecker(this AM6i<R> measurement, double gloss)
		{
			try
			{
				if (measurement[AM6iFactory.Geo25].Range.Count <= 3 || measurement[AM6iFactory.Geo45].Range.Count <= 3 || measurement[AM6iFactory.Geo110].Range.Count <= 3)
				{
					throw new ArgumentException("measurement must have more than 3 wavelengths", "measurement");
				}

				return ColorCheckerFactory.Create
				(
					BernsAndPetersen.Apply(measurement[AM6iFactory.Geo25].GetRanged(ColorCheckerFactory.Range), BnPAM6iToColorChecker[ColorCheckerFactory.Geo25]).R(gloss),
					BernsAndPetersen.Apply(measurement[AM6iFactory.Geo45].GetRanged(ColorCheckerFactory.Range), BnPAM6iToColorChecker[ColorCheckerFactory.Geo45]).R(gloss),
					BernsAndPetersen.Apply(measurement[AM6iFactory.Geo110].GetRanged(ColorCheckerFactory.Range), BnPAM6iToColorChecker[ColorCheckerFactory.Geo110]).R(gloss)
				);
			}
			catch (Exception ex)
			{
				if (measurement == null)
				{
					throw new ArgumentNullException("measurement", ex);
				}
				else
				{
					throw ex;
				}
			}
		}

		public static AM6iDiffuse8In<R> ToAM6iDiffuse8In(this AM6i<R> measurement, double gloss)
		{
			return AM6iDiffuse8InFactory.Convert(measurement, gloss);
		}

		public static BYKmaciDiffuse8In<R> ToBYKmaciDiffuse8In(this BYKmaci<R> measurement, double gloss)
		{
			return BYKmaciDiffuse8InFactory.Convert(measurement, gloss);
		}

		public static CALLABEXDiffuse8In<R> ToCALLABEXDiffuse8In(this CALLABEX<R> measurement, double gloss)
		{
			return CALLABEXDiffuse8InFactory.Convert(measurement, gloss);
		}

		/// <summary>
		/// Uses only the 45° BYK-mac i spectrum, trimmed to the TeleFlash range. The other
		/// geometries do not affect the result.
		/// </summary>
		public static TeleFlash<R> ToTeleflash(this BYKmaci<R> measurement, double gloss)
		{
			return new TeleFlash<R>(new Geometries<R>
			{
				{ TeleFlashFactory.Geo, BernsAndPetersen.ApplyQcap(measurement[BYKmaciFactory.Geo45].GetRanged(TeleFlashFactory.Range), BnPbykmaciToTeleflash).R(gloss) }
			});
		}

		/// <summary>
		/// Takes the AM6i 45° spectrum through the same coefficient set as the BYK-mac i overload,
		/// so both sources are corrected identically.
		/// </summary>
		public static TeleFlash<R> ToTeleflash(this AM6i<R> measurement, double gloss)
		{
			return new TeleFlash<R>(new Geometries<R>
			{
				{ TeleFlashFactory.Geo, BernsAndPetersen.ApplyQcap(measurement[AM6iFactory.Geo45].GetRanged(TeleFlashFactory.Range), BnPbykmaciToTeleflash).R(gloss) }
			});
		}

		/// <summary>
		/// Uses only the 45° spectrum, trimmed to the LabScanXe range, with the single LabScanXe
		/// coefficient set.
		/// </summary>
		public static LabScanXe<R> ToLabScanXe(this BYKmaci<R> measurement, double gloss)
		{
			return new LabScanXe<R>(new Geometries<R>
			{
				{ LabScanXeFactory.Geo, BernsAndPetersen.ApplyQcap(measurement[BYKmaciFactory.Geo45].GetRanged(LabScanXeFactory.Range), BnPbykmaciToLabScanXe).R(gloss) }
			});
		}

		/// <summary>
		/// Shares the LabScanXe coefficient set with the BYK-mac i overload, applied to the AM6i
		/// 45° spectrum.
		/// </summary>
		public static LabScanXe<R> ToLabScanXe(this AM6i<R> measurement, double gloss)
		{
			return new LabScanXe<R>(new Geometries<R>
			{
				{ LabScanXeFactory.Geo, BernsAndPetersen.ApplyQcap(measurement[AM6iFactory.Geo45].GetRanged(LabScanXeFactory.Range), BnPbykmaciToLabScanXe).R(gloss) }
			});
		}

		/// <summary>
		/// Takes no gloss argument. Each geometry is instead wrapped with its own GlossCorrection,
		/// read from the matching AM3 spectrum.
		/// </summary>
		public static Geometries<R> ToAM6iLevel(this AM3<R> measurement)
		{
			try
			{
				if (measurement[AM3Factory.Geo25].Range.Count <= 3 || measurement[AM3Factory.Geo45].Range.Count <= 3 || measurement[AM3Factory.Geo110].Range.Count <= 3)
				{
					throw new ArgumentException("measurement must have more than 3 wavelengths", "measurement");
				}

				// Spectra are trimmed to the AM6i range and corrected with AM6i coefficients, then
				// passed to AM3Factory.Create.
				return AM3Factory.Create
				(
					BernsAndPetersen.ApplyQcap(measurement[AM3Factory.Geo25].GetRanged(AM6iFactory.Range), BnPAM3toAM6i[AM6iFactory.Geo25]).R(measurement[AM3Factory.Geo25].GlossCorrection),
					BernsAndPetersen.ApplyQcap(measurement[AM3Factory.Geo45].GetRanged(AM6iFactory.Range), BnPAM3toAM6i[AM6iFactory.Geo45]).R(measurement[AM3Factory.Geo45].GlossCorrection),
					BernsAndPetersen.ApplyQcap(measurement[AM3Factory.Geo110].GetRanged(AM6iFactory.Range), BnPAM3toAM6i[AM6iFactory.Geo110]).R(measurement[AM3Factory.Geo110].GlossCorrection)
				);
			}
			catch (Exception ex)
			{
				if (measurement == null)
				{
					throw new ArgumentNullException("measurement", ex);
				}
				else
				{
					throw ex;
				}
			}
		}

		public static ColorCheckerDiffuse8In<R> ToColorCheckerDiffuse8In(this ColorChecker<R> measurement, double gloss)
		{
			return ColorCheckerDiffuse8InFactory.Convert(measurement, gloss);
		}

		/// <summary>
		/// Unlike the other ColorChecker conversions, this one applies coefficients to the full
		/// ColorChecker spectrum and trims to the AM3 range only after wrapping with gloss.
		/// </summary>
		public static AM3<R> ToAM3(this ColorChecker<R> measurement, double gloss)
		{
			try
			{
				if (measurement[ColorCheckerFactory.Geo25].Range.Count <= 3 || measurement[ColorCheckerFactory.Geo45].Range.Count <= 3 || measurement[ColorCheckerFactory.Geo110].Range.Count <= 3)
				{
					throw new ArgumentException("measurement must have more than 3 wavelengths", "measurement");
				}

				return AM3Factory.Create
				(
					BernsAndPetersen.ApplyQcap(measurement[ColorCheckerFactory.Geo25], BnPColorCheckerToAM3[AM3Factory.Geo25]).R(gloss).GetRanged(AM3Factory.Range),
					BernsAndPetersen.ApplyQcap(measurement[ColorCheckerFactory.Geo45], BnPColorCheckerToAM3[AM3Factory.Geo45]).R(gloss).GetRanged(AM3Factory.Range),
					BernsAndPetersen.ApplyQcap(measurement[ColorCheckerFactory.Geo110], BnPColorCheckerToAM3[AM3Factory.Geo110]).R(gloss).GetRanged(AM3Factory.Range)
				);
			}
			catch (Exception ex)
			{
				if (measurement == null)
				{
					throw new ArgumentNullException("measurement", ex);
				}
				else
				{
					throw ex;
				}
			}
		}

		/// <summary>
		/// Builds the AM6i geometries directly as a Geometries collection instead of through a
		/// factory. Only 25°, 45° and 110° are filled.
		/// </summary>
		public static Geometries<R> ToAM6i(this ColorChecker<R> measurement, double gloss)
		{
			try
			{
				if (measurement[ColorCheckerFactory.Geo25].Range.Count <= 3 || measurement[ColorCheckerFactory.Geo45].Range.Count <= 3 || measurement[ColorCheckerFactory.Geo110].Range.Count <= 3)
				{
					throw new ArgumentException("measurement must have more than 3 wavelengths", "measurement");
				}

				return new Geometries<R>
				{
					{ AM6iFactory.Geo25, BernsAndPetersen.ApplyQcap(measurement[ColorCheckerFactory.Geo25].GetRanged(AM6iFactory.Range), BnPColorCheckerToAM6i[AM6iFactory.Geo25]).R(gloss) },
					{ AM6iFactory.Geo45, BernsAndPetersen.ApplyQcap(measurement[ColorCheckerFactory.Geo45].GetRanged(AM6iFactory.Range), BnPColorCheckerToAM6i[AM6iFactory.Geo45]).R(gloss) },
					{ AM6iFactory.Geo110, BernsAndPetersen.ApplyQcap(measurement[ColorCheckerFactory.Geo110].GetRanged(AM6iFactory.Range), BnPColorCheckerToAM6i[AM6iFactory.Geo110]).R(gloss) }
				};
			}
			catch (Exception ex)
			{
				if (measurement == null)
				{
					throw new ArgumentNullException("measurement", ex);
				}
				else
				{
					throw ex;
				}
			}
		}

		public static AutomatchicVisionDiffuse8In<R> ToAutomatchicVisionDiffuse8In(this AutomatchicVision<R> measurement, double gloss)
		{
			return AutomatchicVisionDiffuse8InFactory.Convert(measurement, gloss);
		}

		/// <summary>
		/// Produces six AM6i geometries from three measured ones. The 25°, 45° and 110° spectra
		/// pass through unconverted, and 75° is synthesized.
		/// </summary>
		public static AM6i<R> ToAM6i(this AutomatchicVision<R> measurement, double gloss)
		{
			// Fills the two 15° geometries, which AutomatchicVision does not measure, with NaN
			// over the AM6i range.
			var mina15 = Spectrum.CreateConstant(AM6iFactory.Range, double.NaN);

			var s25 = (Spectrum)measurement[AutomatchicVisionFactory.Geo25];
			var s45 = (Spectrum)measurement[AutomatchicVisionFactory.Geo45];
			var s110 = (Spectrum)measurement[AutomatchicVisionFactory.Geo110];

			// Quadratic fit of the 75° spectrum from 45° and 110°: s75 = p0 + p1·s45 + p2·s110 +
			// p3·s45² + p4·s110² + p5·s45·s110, using Spectrum arithmetic.
			var s75 = p0 + p1 * s45 + p2 * s110 + p3 * s45 * s45 + p4 * s110 * s110 + p5 * s45 * s110;

			return new AM6i<R>(new Geometries<R>
			{
				{ AM6iFactory.GeoMin15, mina15.R(gloss) },
				{ AM6iFactory.GeoPlus15, mina15.R(gloss) },
				{ AM6iFactory.Geo25, s25.R(gloss) },
				{ AM6iFactory.Geo45, s45.R(gloss) },
				{ AM6iFactory.Geo75, s75.R(gloss) },
				{ AM6iFactory.Geo110, s110.R(gloss) },
			});
		}

		/// <summary>
		/// Applies the coefficients to the full Selvera 800 In spectrum, then trims the
		/// gloss-wrapped result to the SF600In range.
		/// </summary>
		public static SF600In<R> ToSF600In(this Selvera800In<R> measurement, double gloss)
		{
			return SF600InFactory.Create
			(
				BernsAndPetersen.ApplyQcap(measurement[Selvera800InFactory.Geo], Selvera800InTo600In[SF600InFactory.Geo]).R(gloss).GetRanged(SF600InFactory.Range)
			);
		}

		/// <summary>
		/// Same order as the In conversion: correct on the Selvera range first, then trim to the
		/// SF600Ex range.
		/// </summary>
		public static SF600Ex<R> ToSF600Ex(this Selvera800Ex<R> measurement, double gloss)
		{
			return SF600ExFactory.Create
			(
				BernsAndPetersen.ApplyQcap(measurement[Selvera800ExFactory.Geo], Selvera800ExTo600Ex[SF600ExFactory.Geo]).R(gloss).GetRanged(SF600ExFactory.Range)
			);
		}

		/// <summary>
		/// Converts the spectra to XYZ and then Lab, using the class's colour-matching functions,
		/// only to choose the coefficient set. The output spectra come from the reflectances
		/// themselves.
		/// </summary>
		public static GeometriesBase<R> ToBYKmaci(this MA60<R> measurement, double gloss)
		{
			var xyz = measurement.XYZ(Cmf);
			var lab = xyz.Lab();

			// Takes the first Lab entry whose geometry has aspecular angle 25, and likewise 75 on
			// the next line.
			var alab25 = lab.FirstOrDefault(r => r.Key.AspecularAngle == 25);
			var alab75 = lab.FirstOrDefault(r => r.Key.AspecularAngle == 75);

			// A lightness drop under 0.90 from 25° to 75° selects solid coefficients, otherwise
			// effect. For example, L 52.3 at 25° and 51.8 at 75° gives 0.5, so solid.
			var coeff = (alab25.Value.L - alab75.Value.L < 0.90) ? BnPma60ToBYKmaciSolid : BnPma60ToBYKmaciEffect;

			// Maps each MA60 geometry to the BYK-mac i geometry of the same angle. MA60 15° fills
			// the BYK-mac i +15° geometry.
			return new Geometries<R>
			{
				{ BYKmaciFactory.GeoPlus15, BernsAndPetersen.ApplyQcap(measurement[MA60Factory.Geo15].GetRanged(BYKmaciFactory.Range), coeff[MA60Factory.Geo15]).R(gloss) },
				{ BYKmaciFactory.Geo25, BernsAndPetersen.ApplyQcap(measurement[MA60Factory.Geo25].GetRanged(BYKmaciFactory.Range), coeff[MA60Factory.Geo25]).R(gloss) },
				{ BYKmaciFactory.Geo45, BernsAndPetersen.ApplyQcap(measurement[MA60Factory.Geo45].GetRanged(BYKmaciFactory.Range), coeff[MA60Factory.Geo45]).R(gloss) },
				{ BYKmaciFactory.Geo75, BernsAndPetersen.ApplyQcap(measurement[MA60Factory.Geo75].GetRanged(BYKmaciFactory.Range), coeff[MA60Factory.Geo75]).R(gloss) }
			};
		}

		/// <summary>
		/// Ignores the lightness test and always uses the solid coefficients for the 45° and 75°
		/// spectra.
		/// </summary>
		public static BYKmaciDiffuse8In<R> ToBYKmaciDiffuse8In(this MA60<R> measurement, double gloss)
		{
			var s0 = BernsAndPetersen.ApplyQcap(measurement[MA60Factory.Geo45].GetRanged(BYKmaciFactory.Range), BnPma60ToBYKmaciSolid[MA60Factory.Geo45]);
			var s8in = BernsAndPetersen.ApplyQcap(measurement[MA60Factory.Geo75].GetRanged(BYKmaciFactory.Range), BnPma60ToBYKmaciSolid[MA60Factory.Geo75]);

			// Averages the two corrected spectra and adds 0.04. For example, 0.30 at 45° and 0.20
			// at 75° give 0.25 + 0.04 = 0.29.
			var mean = (s0 + s8in) / 2 + 0.04;

			return BYKmaciDiffuse8InFactory.Create(mean.R(gloss));
		}

		/// <summary>
		/// Same lightness test and solid/effect choice as the MA60 overload. MA91 yields only the
		/// 25°, 45° and 75° BYK-mac i geometries, with no +15°.
		/// </summary>
		public static GeometriesBase<R> ToBYKmaci(this MA91<R> measurement, double gloss)
		{
			var xyz = measurement.XYZ(Cmf);
			var lab = xyz.Lab();

			var alab25 = lab.FirstOrDefault(r => r.Key.AspecularAngle == 25);
			var alab75 = lab.FirstOrDefault(r => r.Key.AspecularAngle == 75);

			var coeff = (alab25.Value.L - alab75.Value.L < 0.90) ? BnPma60ToBYKmaciSolid : BnPma60ToBYKmaciEffect;

			return new Geometries<R>
			{
				{ BYKmaciFactory.Geo25, BernsAndPetersen.ApplyQcap(measurement[MA91Factory.Geo25].GetRanged(BYKmaciFactory.Range), coeff[MA91Factory.Geo25]).R(gloss) },
				{ BYKmaciFactory.Geo45, BernsAndPetersen.ApplyQcap(measurement[MA91Factory.Geo45].GetRanged(BYKmaciFactory.Range), coeff[MA91Factory.Geo45]).R(gloss) },
				{ BYKmaciFactory.Geo75, BernsAndPetersen.ApplyQcap(measurement[MA91Factory.Geo75].GetRanged(BYKmaciFactory.Range), coeff[MA91Factory.Geo75]).R(gloss) }
			};
		}

		/// <summary>
		/// Same averaging as the MA60 overload: solid-corrected 45° and 75° spectra, mean plus
		/// 0.04.
		/// </summary>
		public static BYKmaciDiffuse8In<R> ToBYKmaciDiffuse8In(this MA91<R> measurement, double gloss)
		{
			var s0 = BernsAndPetersen.ApplyQcap(measurement[MA91Factory.Geo45].GetRanged(BYKmaciFactory.Range), BnPma60ToBYKmaciSolid[MA91Factory.Geo45]);
			var s8in = BernsAndPetersen.ApplyQcap(measurement[MA91Factory.Geo75].GetRanged(BYKmaciFactory.Range), BnPma60ToBYKmaciSolid[MA91Factory.Geo75]);

			var mean = (s0 + s8in) / 2 + 0.04;

			return BYKmaciDiffuse8InFactory.Create(mean.R(gloss));
		}

		/// <summary>
		/// Uses only the 45° spectrum. The 0.04 offset is added before the coefficients are
		/// applied, unlike the MA60 and MA91 overloads, which add it afterwards.
		/// </summary>
		public static BYKmaciDiffuse8In<R> ToBYKmaciDiffuse8In(this MA60Geo45<R> ma60, double gloss)
		{
			var r = ma60[MA60Geo45Factory.Geo45].GetRanged(BYKmaciDiffuse8InFactory.Range).ToArray();

			// adds BYK8in - MA60 offset (empirical)
			for (int i = 0; i < r.Length; i++)
			{
				r[i] += 0.04;
			}

			// Rebuilds an R over the BYK-mac i Diffuse/8° range from the offset values and the
			// caller's gloss, then corrects it.
			var s = BernsAndPetersen.ApplyQcap(new R(gloss, BYKmaciDiffuse8InFactory.Range, r), BnPma60Geo45ToBYKmaciDiffuse8In);

			return BYKmaciDiffuse8InFactory.Create(s.R(gloss));
		}

		/// <summary>
		/// Applies the correction to the full Selvera 800 In spectrum without trimming it to the
		/// AM6i Diffuse/8° range.
		/// </summary>
		public static AM6iDiffuse8In<R> ToAM6iDiffuse8In(this Selvera800In<R> measurement, double gloss)
		{
			return new AM6iDiffuse8In<R>(new Geometries<R>
			{
				{ AM6iDiffuse8InFactory.Geo, BernsAndPetersen.ApplyQcap(measurement[Selvera800InFactory.Geo], BnPSelveraToAM6iDiffuse8In).R(gloss) }
			});
		}

		public static AM6iDiffuse8In<R> ToAM6iDiffuse8In(this SF600In<R> measurement, double gloss)
		{
			return new AM6iDiffuse8In<R>(new Geometries<R>
			{
				{ AM6iDiffuse8InFactory.Geo, BernsAndPetersen.ApplyQcap(measurement[SF600InFactory.Geo], BnPSelveraToAM6iDiffuse8In).R(gloss) }
			});
		}

		/// <summary>
		/// Like the AM6i Diffuse/8° conversions, keeps the source wavelength range and only applies
		/// the single coefficient set and gloss.
		/// </summary>
		public static AutomatchicVisionDiffuse8In<R> ToAutomatchicVisionDiffuse8In(this Selvera800In<R> measurement, double gloss)
		{
			return new AutomatchicVisionDiffuse8In<R>(new Geometries<R>
			{
				{ AutomatchicVisionDiffuse8InFactory.Geo,BernsAndPetersen.ApplyQcap(measurement[Selvera800InFactory.Geo], BnPSelveraToAutomatchicVisionDiffuse8In).R(gloss) }
			});
		}

		public static AutomatchicVisionDiffuse8In<R> ToAutomatchicVisionDiffuse8In(this SF600In<R> measurement, double gloss)
		{
			return new AutomatchicVisionDiffuse8In<R>(new Geometries<R>
			{
				{ AutomatchicVisionDiffuse8InFactory.Geo,BernsAndPetersen.ApplyQcap(measurement[SF600InFactory.Geo], BnPSelveraToAutomatchicVisionDiffuse8In).R(gloss) }
			});
		}
	}
}
