/*
 * Converts measurements from several colour instruments into Muse, Capsure and Nix Lab values by
 * fitted formulas, and converts Muse and Nix Lab back to XYZ. The Muse D50-2 and Capsure paths
 * start from a Geo45 reflectance spectrum. They reduce it against three weight spectra with
 * AddMul, mix the three results with a 3x3 linear map, let XYZ.Lab convert them to Lab, and then
 * correct each channel with its own offset and scale. The D65-10 Muse and Nix paths instead apply
 * cube-root polynomials to XYZ. Their inverses solve those polynomials by Cardano's formula,
 * solving Y first because the a and b equations need it.
 */
using System;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Extensions;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
	/// <summary>
	/// Stateless extension methods; the only fields are readonly weight spectra, built once when
	/// the type initialises and read by the conversions.
	/// </summary>
	public static class InstrumentConversionsLab
	{
		/// <summary>
		/// Cube-root exponent for Math.Pow, which returns NaN for a negative base with this
		/// exponent, so the cube-root formulas need non-negative X, Y and Z.
		/// </summary>
		private const double OneThird = 1.0/3.0;

		/// <summary>
		/// First of three weight spectra on MuseFactory.Range; ToMuseLabD50_2(Spectrum) reduces
		/// each one against the same reflectance to get the three values it mixes.
		/// </summary>
		private static readonly Spectrum XbykmaciToMuse = new Spectrum(MuseFactory.Range,
			new[]
			{
				0.00498564516233318, 0.0408442706618127, 0.0840681005261071, 0.141731654122661, 0.076973831792292,
				0.000022127641843784, 0.347487965481711, 0.397851266564427, 0.160308377273323, 0.0385045951021486,
				0.00502451224925452, 0.00972713422590949, 0.063373022488781, 0.138944508338872, 0.385732104042952,
				0.582085203736734, 0.555098769676545, 0.355973039831295, 0.284952644065263, 0.876949369749621,
				1.29579283343544, 0.565545474243972, 0.114524976419666, 0.631815417162809, 0.646156176386306,
				0.386492988749658, 0.172959836646331, 0.0633002022708075, 0.024397938495903, 0.00960966596817982,
				0.00367995788271008
			});

		/// <summary>
		/// Second weight spectrum of the Muse D50-2 path, used exactly like XbykmaciToMuse.
		/// </summary>
		private static readonly Spectrum YbykmaciToMuse = new Spectrum(MuseFactory.Range,
			new[]
			{
				0.000133156168895683, 0.00102962138548164, 0.00254328815364261, 0.00770342863592089, 0.0238863657253072,
				0.0530291527049526, 0.0876604180167036, 0.118049068213297, 0.160917414057442, 0.220522775586138,
				0.232900726387333, 0.0471178213130408, 0.000023177496196613, 0.660816403832913, 0.785676943799928,
				0.167915932608225, 0.387408072344673, 0.362744206666991, 0.305812631436789, 0.289867912954679,
				0.449438261032666, 0.346318497871385, 0d, 0.0515890288220271, 0.198149463191839, 0.221970721207397,
				0.100139406319007, 0.0339958019365275, 0.011422391645836, 0.00392108247844418, 0.00137268735433199
			});

		/// <summary>
		/// Third weight spectrum of the Muse D50-2 path, used exactly like XbykmaciToMuse.
		/// </summary>
		private static readonly Spectrum ZbykmaciToMuse = new Spectrum(MuseFactory.Range,
			new[]
			{
				0.0281948614333447, 0.305333967935987, 0.559100138177653, 0.610622817710105, 0.124253823862294,
				2.18852767974446, 2.50779836779501, 0.92923048688724, 0.290801195910093, 0.329475739304923,
				0.277964424374509, 0.190949298877683, 0.107614774298437, 0.0598103766448947, 0.0268794979059337,
				0.00996787496622847, 0.00384070599660664, 0.00190879522314797, 0.00151223129592648, 0.00108562638112567,
				0.000853744778536673, 0.00038082469206199, 0.000212818772149747, 0.000054011945326078, 0.00001968423206199,
				0d, 0d, 0d, 0.0000168966672028610, 0.0882799027955808, 0.200425304398457
			});

		/// <summary>
		/// Weight spectra on ColorCheckerFactory.Range; only ColorcheckerToMuseLabD50_2 reads this
		/// one and the next two, so they matter only when twoStep is false.
		/// </summary>
		private static readonly Spectrum XcolorcheckerToMuse = new Spectrum(ColorCheckerFactory.Range,
			new[]
			{
				0.150996565672064, 0d, 1.04040078879926, 0.381106755937039, 0.77308150118363, 0d, 0.108664592793406,
				0.737736061219774, 0.31552277665549, 0.87996877589882, 1.33581217063403, 0.490954887391826, 0.297149729206824,
				0.00015268353055241, 0.00271960943030039, 0.180597934171495
			});

		private static readonly Spectrum YcolorcheckerToMuse = new Spectrum(ColorCheckerFactory.Range,
			new[]
			{
				0.157991106210203, 0.0161161460570898, 0.829449775955134, 1.04187704100322, 0.746068179377382, 0d,
				1.08735391309814, 0.419186786286162, 1.14265609814609, 0.664100482156731, 0.968051142795871, 0.325084322847639,
				0d, 0.061031185561615, 0.00300918556229849, 0.192729322439559
			});

		private static readonly Spectrum ZcolorcheckerToMuse = new Spectrum(ColorCheckerFactory.Range,
			new[]
			{
				0.0706521702641398, 0.000110598736041543, 1.75995963874597, 2.95546116355376, 0.000112100777205025,
				0.896105301944342, 0.020825521119411, 0.648255864723352, 0.486043496459822, 0.547701699345281,
				1.14098326923077, 0.415481928186781, 0.000047698345142627, 0.00740983848477704, 0.264735735743932,
				0.071632920123871900
			});

		/// <summary>
		/// Channel response spectra on CapsureFactory.Range, shared by the BYKmaci and
		/// AutomatchicVision Capsure methods; each of those methods multiplies them by its own
		/// average spectrum to form its three weights.
		/// </summary>
		private static readonly Spectrum SpdRedCapsure = new Spectrum(CapsureFactory.Range,
			new[]
			{
				0.000189636721748, 0.000390750532234, 0.000779872512198, 0.00150762921290700, 0.002823009701967,
				0.00512008408394500, 0.00899474201388200, 0.01530548956487, 0.025226246522468, 0.040272161637922,
				0.06227362439732300, 0.09327177471501600, 0.135314156159545, 0.190144217523983, 0.258803358272304,
				0.341195730628543, 0.43569659384063200, 0.538904285354586, 0.64563342380412400, 0.74921638962504,
				0.84212280647058100, 0.916833523787968, 0.96683516145121500, 0.987554980407389, 0.977050534577783,
				0.936310008333489, 0.869098900328391, 0.781386009449209, 0.68046995970758300, 0.573983198043731,
				0.46896053629111600
			});

		private static readonly Spectrum SpdGreenCapsure = new Spectrum(CapsureFactory.Range,
			new[]
			{
				0.000795803163519, 0.00231049601067500, 0.006147295423965, 0.014987950375916, 0.0334872672617160,
				0.0685640511142620, 0.12864488757330300, 0.221191224834243, 0.34851586708457800, 0.503218405170394,
				0.66583984229362300, 0.807350912575903, 0.897086254413441, 0.91345122806389, 0.852345800545534, 0.728828903800852,
				0.571103273167301, 0.410093618257841, 0.269855126416355, 0.162726256809412, 0.08992157316817400,
				0.045535431668240, 0.021130721188468, 0.00898583586367900, 0.003501724245624, 0.0012505029049360, 0.000409229343261,
				0.000122723611853, 0.00003372630709500, 0.0000084935403030, 0.00000196014416300
			});

		private static readonly Spectrum SpdBlueCapsure = new Spectrum(CapsureFactory.Range,
			new[]
			{
				0.260410871915438, 0.39045768376672600, 0.253610992575607, 0.41518708944663800, 0.68707611578370600,
				0.9020017986757100, 0.936340900433312, 0.76856718385599800, 0.49882812402335200,
				0.256000772772963, 0.10388500682869300, 0.033333868684128, 0.00845745740053700, 0.001696739494445, 0.000269160774934,
				0.0000337621132480, 0.0000033486420440, 0.00000026262077600, 0.0000000162858600, 0.000000000798571,
				0.0000000000309630,
				0.000000000000949, 0.00000000000002300, 0d, 0d, 0d, 0d, 0d, 0d, 0d, 0d
			});

		/// <summary>
		/// Keeps older callers compiling; forwards unchanged to the D50-2 conversion.
		/// </summary>
		[Obsolete("Fractal now supports conversion to D50-2 and D65-10. Use an explicit version")]
		public static Muse<Lab> ToMuseLab(this AM6i<R> measurement)
		{
			return measurement.ToMuseLabD50_2();
		}

		[Obsolete("Fractal now supports conversion to D50-2 and D65-10. Use an explicit version")]
		public static Muse<Lab> ToMuseLab(this BYKmaci<R> measurement)
		{
			return measurement.ToMuseLabD50_2();
		}

		/// <summary>
		/// Passes twoStep through, so the default still takes the two-step route via AM6i.
		/// </summary>
		[Obsolete("Fractal now supports conversion to D50-2 and D65-10. Use an explicit version")]
		public static Muse<Lab> ToMuseLab(this ColorChecker<R> measurement, bool twoStep = true)
		{
			return measurement.ToMuseLabD50_2(twoStep);
		}

		/// <summary>
		/// Casts the Geo45 value to Spectrum and shares the BYK-mac i weight path, so AM6i and
		/// BYK-mac i input get the same weights and corrections.
		/// </summary>
		public static Muse<Lab> ToMuseLabD50_2(this AM6i<R> measurement)
		{
			var reflection = (Spectrum)measurement[AM6iFactory.Geo45];
			return ToMuseLabD50_2(reflection);
		}

		public static Muse<Lab> ToMuseLabD50_2(this BYKmaci<R> measurement)
		{
			var reflection = (Spectrum)measurement[BYKmaciFactory.Geo45];
			return ToMuseLabD50_2(reflection);
		}

		/// <summary>
		/// With twoStep true the ColorChecker data is first converted to AM6i with
		/// R.DefaultGlossCorrection and its Geo45 spectrum goes through the BYK-mac i weights; with
		/// false its own Geo45 spectrum goes through the ColorChecker weights and a differently
		/// ranged CMF.
		/// </summary>
		public static Muse<Lab> ToMuseLabD50_2(this ColorChecker<R> measurement, bool twoStep = true)
		{
			return twoStep ? ToMuseLabD50_2((Spectrum)Conversions.ToAM6i(measurement, R.DefaultGlossCorrection)[AM6iFactory.Geo45]) : ColorcheckerToMuseLabD50_2((Spectrum)measurement[ColorCheckerFactory.Geo45]);
		}

		/// <summary>
		/// Core of the Muse D50-2 path: weights, then the linear mix, then Lab under
		/// MuseFactory.DefaultCmf, then an affine correction per channel.
		/// </summary>
		private static Muse<Lab> ToMuseLabD50_2(Spectrum reflection)
		{
			// Each AddMul reduces the reflection against one weight spectrum to the scalar used in
			// the mix below.
			var x = XbykmaciToMuse.AddMul(reflection);
			var y = YbykmaciToMuse.AddMul(reflection);
			var z = ZbykmaciToMuse.AddMul(reflection);
			// Fitted 3x3 map; each output mixes all three inputs, so none of the three AddMul
			// results can be dropped.
			var muX = 11.72864417*x + 0.09267687*y + 0.213473061*z;
			var muY = -2.639542298*x + 24.5909049*y - 0.386790599*z;
			var muZ = -0.206932179*x - 0.000269589*y + 10.27010339*z;
			// The Lab conversion of XYZ depends on the CMF given here, so the correction
			// coefficients below hold only for MuseFactory.DefaultCmf.
			var xyz = new XYZ(muX, muY, muZ, MuseFactory.DefaultCmf);
			var muLabObs = xyz.Lab;
			// Offset plus scale per channel; for example an observed L of 50 becomes 4.194631662 +
			// 0.938939321*50 = 51.14159771.
			var muLab = new Lab(4.194631662 + 0.938939321*muLabObs.L,
				0.008920955 + 0.994640391*muLabObs.a,
				0.035998935 + 0.995136233*muLabObs.b,
				MuseFactory.DefaultCmf);
			// The result holds a single geometry, MuseFactory.Geo, whatever geometries the input
			// had.
			return new Muse<Lab>(new Geometries<Lab> {{MuseFactory.Geo, muLab}});
		}

		/// <summary>
		/// Single-step ColorChecker route, the same pattern as the BYK-mac i path but with its own
		/// weights, mix and correction.
		/// </summary>
		private static Muse<Lab> ColorcheckerToMuseLabD50_2(Spectrum reflection)
		{
			// Narrows the Muse CMF to the ColorChecker range; both the XYZ and the final Lab carry
			// this ranged CMF, not MuseFactory.DefaultCmf.
			CMF ranged = MuseFactory.DefaultCmf.GetRanged(ColorCheckerFactory.Range);
			var x = XcolorcheckerToMuse.AddMul(reflection);
			var y = YcolorcheckerToMuse.AddMul(reflection);
			var z = ZcolorcheckerToMuse.AddMul(reflection);
			var muX = 6.861914146*x - 1.080467973*y - 1.759569777*z;
			var muY = 0.674534228*x + 6.323819251*y - 3.310178734*z;
			var muZ = -3.336059447*x - 0.877814116*y + 5.037554262*z;
			var xyz = new XYZ(muX, muY, muZ, ranged);
			var muLabObs = xyz.Lab;
			// For example an observed L of 50 becomes 15.78351697 + 1.559416603*50 = 93.75434712.
			var muLab = new Lab(15.78351697 + 1.559416603*muLabObs.L,
				-0.25853877 + 1.516121268*muLabObs.a,
				-0.894865994 + 1.570758832*muLabObs.b,
				ranged);
			return new Muse<Lab>(new Geometries<Lab> {{MuseFactory.Geo, muLab}});
		}

		/// <summary>
		/// Computes XYZ for every geometry with the same ranged CMF expression the AM6i&lt;XYZ&gt;
		/// overload checks against, then delegates to that overload.
		/// </summary>
		public static Muse<Lab> ToMuseLabD65_10(this AM6i<R> measurement)
		{
			CMF ranged = CMF.D65_10.GetRanged(AM6iFactory.Range);
			var xyz = ((GeometriesBase<R>)measurement).XYZ(ranged);
			return ToMuseLabD65_10(new AM6i<XYZ>(xyz));
		}

		public static Muse<Lab> ToMuseLabD65_10(this AM6i<XYZ> measurement)
		{
			// Rebuilt the same way as in the other D65-10 methods; the check below compares
			// against it.
			CMF ranged = CMF.D65_10.GetRanged(AM6iFactory.Range);
			// Only the Geo45 geometry is used; other geometries in the measurement are ignored.
			XYZ xyz = measurement[AM6iFactory.Geo45];
			// Compares CMFs by GetHashCodeUniversal and throws ArgumentException on mismatch,
			// because the polynomial coefficients hold only for this CMF.
			if (xyz.CMF.GetHashCodeUniversal() != ranged.GetHashCodeUniversal())
			{
				throw new ArgumentException(string.Format("XYZ values are not for {0}", ranged), "measurement");
			}
			// For example Y = 8 gives 19.2085031*2 - 1.298032593 + 0.14050713*8 = 38.24303065;
			// ToAM6iXYZD65_10 solves this equation back for Y.
			double L = 19.2085031*Math.Pow(xyz.Y, OneThird) - 1.298032593 + 0.14050713*xyz.Y;
			// a depends on X and Y only and b on Y and Z only, which lets the inverse solve Y
			// alone first.
			double a = 89.27742767*Math.Pow(xyz.X, OneThird) - 87.56488967*Math.Pow(xyz.Y, OneThird) - 0.306905672 + 0.703015318*xyz.X -
			           0.663464656*xyz.Y;
			double b = 32.87134639*Math.Pow(xyz.Y, OneThird) - 31.55813804*Math.Pow(xyz.Z, OneThird) - 1.652369833 + 0.283334282*xyz.Y -
			           0.306145847*xyz.Z;
			Lab lab = new Lab(L, a, b, ranged);
			return new Muse<Lab>(new Geometries<Lab> {{MuseFactory.Geo, lab}});
		}

		/// <summary>
		/// Inverts the polynomials of ToMuseLabD65_10(AM6i&lt;XYZ&gt;) and requires the Lab to
		/// carry that same ranged CMF.
		/// </summary>
		public static XYZ ToAM6iXYZD65_10(this Muse<Lab> measurement)
		{
			CMF ranged = CMF.D65_10.GetRanged(AM6iFactory.Range);
			Lab lab = measurement[MuseFactory.Geo];
			if (lab.CMF.GetHashCodeUniversal() != ranged.GetHashCodeUniversal())
			{
				throw new ArgumentException(string.Format("Lab values are not for {0}", ranged), "measurement");
			}
			const double coeff1 = 19.2085031;
			const double coeff2 = 0.14050713;
			const double coeff3 = -1.298032593;
			// With t = Y^(1/3) the L equation becomes t^3 + p1*t + x1 = 0, a depressed cubic
			// solved below by Cardano's formula.
			const double p1 = coeff1/coeff2;
			// For L = 38.24303065, x1 = -39.54106324/0.14050713, about -281.417, and p1 is about
			// 136.709, so t = 2 solves 8 + 273.417 - 281.417 = 0 and Y = 8, undoing the forward
			// example.
			var x1 = (coeff3 - lab.L)/coeff2;
			// p1 is positive, so the square root is at least sqrt(4*p1^3/27) and z1 is always
			// positive; the cube root on the next line therefore never gets a negative base.
			var z1 = Math.Sqrt(x1*x1 + 4*p1*p1*p1/27) - x1;
			var y1 = Math.Pow(z1/2, OneThird);
			// t = u - p/(3u) is the single real root of the cubic; y2 may be negative, and
			// Math.Pow with exponent 3 still returns its cube.
			var x2 = p1/(3*y1);
			var y2 = y1 - x2;
			var Y = Math.Pow(y2, 3);

			const double coeff4 = 89.27742767;
			const double coeff5 = 87.56488967;
			const double coeff6 = -0.306905672;
			const double coeff7 = 0.703015318;
			const double coeff8 = 0.663464656;
			// Same method for X: with r = X^(1/3), r^3 + p2*r + x3 = 0, where x3 moves the Y terms
			// and the a value into the constant.
			const double p2 = coeff4/coeff7;
			// Math.Pow(Y, OneThird) is NaN when the Y solved above is negative, and the NaN then
			// carries through to X and Z.
			var x3 = (coeff6 - coeff5*Math.Pow(Y, OneThird) - coeff8*Y - lab.a)/coeff7;
			var z3 = Math.Sqrt(x3*x3 + 4*p2*p2*p2/27) - x3;
			var y3 = Math.Pow(z3/2, OneThird);
			var x4 = p2/(3*y3);
			var y4 = y3 - x4;
			var X = Math.Pow(y4, 3);

			const double coeff9 = 32.87134639;
			const double coeff10 = 31.55813804;
			const double coeff11 = -0.306145847;
			const double coeff12 = -1.652369833;
			const double coeff13 = 0.283334282;
			// The Z^(1/3) term enters b with a minus sign and coeff11 is negative, so p3 =
			// -coeff10/coeff11 is positive and the square root stays real, as in the other two
			// solves.
			const double p3 = -coeff10/coeff11;
			var x5 = (coeff12 + coeff9*Math.Pow(Y, OneThird) + coeff13*Y - lab.b)/coeff11;
			var z5 = Math.Sqrt(x5*x5 + 4*p3*p3*p3/27) - x5;
			var y5 = Math.Pow(z5/2, OneThird);
			var x6 = p3/(3*y5);
			var y6 = y5 - x6;
			var Z = Math.Pow(y6, 3);

			// All three components carry the ranged D65-10 CMF, so the result satisfies the
			// forward overload's CMF check.
			return new XYZ(X, Y, Z, ranged);
		}

		/// <summary>
		/// Direct route: Lab is taken from the Geo45 reflectance's XYZ under Capsure's D65 CMF and
		/// then corrected per channel; for example L = 50 becomes 0.1153 + 0.99325*50 = 49.7778.
		/// </summary>
		public static Capsure<Lab> ToCapsureLabD65(this AM6i<R> measurement)
		{
			Lab lab = measurement[AM6iFactory.Geo45].XYZ(AM6iFactory.Geo45, CapsureFactory.DefaultCmfD65).Lab;
			double L = 0.1153 + 0.99325*lab.L;
			double a = 0.0738 + 1.00012*lab.a;
			double b = 0.4747 + 1.00862*lab.b;
			return new Capsure<Lab>(new Geometries<Lab>
			{
				{
					CapsureFactory.Geo,
					new Lab(L, a, b, CapsureFactory.DefaultCmfD65)
				}
			});
		}

		/// <summary>
		/// Same as the D65 variant, but uses Capsure's A CMF and coefficients fitted for it.
		/// </summary>
		public static Capsure<Lab> ToCapsureLabA(this AM6i<R> measurement)
		{
			Lab lab = measurement[AM6iFactory.Geo45].XYZ(AM6iFactory.Geo45, CapsureFactory.DefaultCmfA).Lab;
			double L = 0.2740 + 0.99113*lab.L;
			double a = 0.1628 + 0.99152*lab.a;
			double b = 0.7230 + 1.01675*lab.b;
			return new Capsure<Lab>(new Geometries<Lab>
			{
				{
					CapsureFactory.Geo,
					new Lab(L, a, b, CapsureFactory.DefaultCmfA)
				}
			});
		}

		/// <summary>
		/// Builds the three weights from the shared channel spectra times this method's average
		/// spectrum, then follows the Muse pattern: linear mix, Lab, affine correction.
		/// </summary>
		public static Capsure<Lab> ToCapsureLabD65(this BYKmaci<R> measurement)
		{
			var spectrum = (Spectrum)measurement[BYKmaciFactory.Geo45];
			var averageSpdCapsure = new Spectrum(CapsureFactory.Range,
				new[]
				{
					0, 0.015496403745388, 1.00468414626286, 1.41381780567502, 0.974119544547391, 0,
					0, 0.406726361680883, 0.579494672817237, 0.40997259810718, 0.440179672635401,
					0.748866733243117, 0.890540561777202, 0.659773502787493, 0.203949791413581, 0.133288411310352,
					0.734726013734002, 1.54016672064632, 1.83826549758014, 1.351876655503, 0.550608374665693, 0.099244459418283,
					0.255134981079636, 0.500919435586899, 0.714108851870051, 0.561023283244536, 0.084776899647722, 0, 0,
					0.000256316838211, 0.025913521034234
				});
			// Spectrum products on CapsureFactory.Range; rebuilt on every call, as is the average
			// spectrum above.
			var estimateTSpd = SpdRedCapsure*averageSpdCapsure;
			var estimateASpd = SpdGreenCapsure*averageSpdCapsure;
			var estimateBSpd = SpdBlueCapsure*averageSpdCapsure;
			// Each AddMul reduces the BYK-mac i reflection against one combined weight to a
			// scalar.
			var estimateT = estimateTSpd.AddMul(spectrum);
			var estimateA = estimateASpd.AddMul(spectrum);
			var estimateB = estimateBSpd.AddMul(spectrum);

			// Fitted 3x3 map from the three scalars to the XYZ passed below; every coefficient set
			// is specific to one instrument and illuminant pair.
			var estimateTPrime = 11.0212924234946*estimateT + 0.968226738183929*estimateA + 7.69937887997679*estimateB;
			var estimateAPrime = 4.7696674784951*estimateT + 13.1837033811328*estimateA + 1.16360821054151*estimateB;
			var estimateBPrime = -0.162334087227444*estimateT + 0.373729396366268*estimateA + 46.1576021941609*estimateB;

			// Lab is computed under Capsure's D65 CMF, which the final Lab also carries.
			var prime = new XYZ(estimateTPrime, estimateAPrime, estimateBPrime, CapsureFactory.DefaultCmfD65);
			var estLabD65 = prime.Lab;
			// Small affine correction close to identity; for example L = 50 gives
			// -0.194876189268618 + 1.00303828553873*50, about 50.1970.
			var estTFinal = -0.194876189268618 + 1.00303828553873*estLabD65.L;
			var estAFinal = 0.0221374996601840 + 1.00050444296504*estLabD65.a;
			var estBFinal = -0.0132954105009160 + 1.00052770225697*estLabD65.b;

			return new Capsure<Lab>(new Geometries<Lab> {{CapsureFactory.Geo, new Lab(estTFinal, estAFinal, estBFinal, CapsureFactory.DefaultCmfD65)}});
		}

		/// <summary>
		/// Same structure as the D65 variant with A-specific average spectrum, mix and correction;
		/// the result carries Capsure's A CMF.
		/// </summary>
		public static Capsure<Lab> ToCapsureLabA(this BYKmaci<R> measurement)
		{
			var spectrum = (Spectrum)measurement[AM6iFactory.Geo45];
			var averageSpdCapsure = new Spectrum(CapsureFactory.Range,
				new[]
				{
					0, 0, 0.63565850271601, 0.887358142884828, 0.481647327153762, 0,
					0, 0.428439210526077, 0.507749707746471, 0.319013844943194, 0.286299300209176,
					0.514263635023278, 0.713551399299972, 0.514505726148225, 0.000006488568364, 0.107554940691327,
					0.925514669821189, 1.80829629583811, 2.10945773800216, 1.62383520034265, 0.87656772730676,
					0.472265390878219, 0.613542909426678, 0.864649652115963, 1.0827909566899, 0.874972817431662, 0.282664062111796, 0, 0, 0, 0.04046679978958
				});
			var estimateTSpd = SpdRedCapsure*averageSpdCapsure;
			var estimateASpd = SpdGreenCapsure*averageSpdCapsure;
			var estimateBSpd = SpdBlueCapsure*averageSpdCapsure;
			var estimateT = estimateTSpd.AddMul(spectrum);
			var estimateA = estimateASpd.AddMul(spectrum);
			var estimateB = estimateBSpd.AddMul(spectrum);

			var estimateTPrime = 10.9630740667206*estimateT + 0.911254011408804*estimateA + 3.95671887298624*estimateB;
			var estimateAPrime = 4.78043639617826*estimateT + 12.5919963405833*estimateA - 0.722059342588560*estimateB;
			var estimateBPrime = -0.0639931827660650*estimateT + 0.283084311173223*estimateA + 21.8383394662367*estimateB;

			// The A CMF is used here even though the following variable name mentions D65.
			var prime = new XYZ(estimateTPrime, estimateAPrime, estimateBPrime, CapsureFactory.DefaultCmfA);
			var estLabD65 = prime.Lab;
			var estTFinal = -0.186907665419018 + 1.00292906547752*estLabD65.L;
			var estAFinal = 0.0209901577708870 + 1.00037921898218*estLabD65.a;
			var estBFinal = -0.0048357819895260 + 0.999759450561776*estLabD65.b;

			return new Capsure<Lab>(new Geometries<Lab>
			{{CapsureFactory.Geo, new Lab(estTFinal, estAFinal, estBFinal, CapsureFactory.DefaultCmfA)}});
		}

		/// <summary>
		/// AutomatchicVision counterpart of the BYK-mac i D65 method, differing only in the input
		/// geometry key, the average spectrum and the coefficients.
		/// </summary>
		public static Capsure<Lab> ToCapsureLabD65(this AutomatchicVision<R> measurement)
		{
			var spectrum = (Spectrum)measurement[AutomatchicVisionFactory.Geo45];
			var averageSpdCapsure = new Spectrum(CapsureFactory.Range,
				new[]
				{
					0, 1.58112033497243E-01, 9.80637191818909E-01, 1.50247780944537, 1.13303927657315,
					2.42213858213780E-02, 1.56718847525000E-02, 5.33986050163688E-01, 7.65212886612585E-01,
					2.79821139162253E-01, 3.34101828770956E-01, 6.65556024094639E-01, 1.04209443865072,
					5.35318420851955E-01, 9.86009193889560E-02, 1.87029254647285E-01, 7.54898562116334E-01,
					1.49172315854119, 1.62046247775056, 1.04644231606585, 4.21189394865750E-01, 7.27876147469570E-02,
					2.99852236513017E-01,
					5.53408276546973E-01, 0.825866681935820, 0.241244239140731, 0, 0, 0, 0, 0.0690693659003800
				});
			var estimateTSpd = SpdRedCapsure*averageSpdCapsure;
			var estimateASpd = SpdGreenCapsure*averageSpdCapsure;
			var estimateBSpd = SpdBlueCapsure*averageSpdCapsure;
			var estimateT = estimateTSpd.AddMul(spectrum);
			var estimateA = estimateASpd.AddMul(spectrum);
			var estimateB = estimateBSpd.AddMul(spectrum);

			var estimateTPrime = 12.4875004756780*estimateT + 0.846453894030456*estimateA + 6.5642723752361*estimateB;
			var estimateAPrime = 5.42304002283123*estimateT + 13.9521232000817*estimateA + 0.659057574151191*estimateB;
			var estimateBPrime = -0.347348206955957*estimateT + 0.742594959061476*estimateA + 39.2245377114893*estimateB;

			var prime = new XYZ(estimateTPrime, estimateAPrime, estimateBPrime, CapsureFactory.DefaultCmfD65);
			var estLabD65 = prime.Lab;
			var estTFinal = -0.2221925908614180 + 1.00348137316426*estLabD65.L;
			var estAFinal = 0.00641153283706600 + 1.00030802088671*estLabD65.a;
			var estBFinal = -0.0201584305960680 + 1.00026307451413*estLabD65.b;

			return new Capsure<Lab>(new Geometries<Lab>
			{{CapsureFactory.Geo, new Lab(estTFinal, estAFinal, estBFinal, CapsureFactory.DefaultCmfD65)}});
		}

		/// <summary>
		/// AutomatchicVision counterpart for the A CMF; the result carries
		/// CapsureFactory.DefaultCmfA.
		/// </summary>
		public static Capsure<Lab> ToCapsureLabA(this AutomatchicVision<R> measurement)
		{
			var spectrum = (Spectrum)measurement[AutomatchicVisionFactory.Geo45];
			var averageSpdCapsure = new Spectrum(CapsureFactory.Range,
				new[]
				{
					0, 0, 4.82523985281447E-01, 7.13749233660254E-01, 4.66884182952703E-01, 0,
					9.17963265926000E-03, 2.94569153651430E-01, 4.78653113823262E-01, 2.92358459977944E-01,
					2.79451928438434E-01, 5.19051731652771E-01, 8.24050837194743E-01, 4.56419413246506E-01,
					2.76240064669900E-03, 1.22385997863849E-01, 9.05999712065074E-01, 1.80340111657692, 2.12031166939534,
					1.56238952590456,
					7.07209717925044E-01, 3.38706022984319E-01, 6.59341620074771E-01, 1.00239746467295, 1.28707229757270,
					0.769021905824769, 0, 0, 0, 0, 1.34226531485009E-01
				});
			var estimateTSpd = SpdRedCapsure*averageSpdCapsure;
			var estimateASpd = SpdGreenCapsure*averageSpdCapsure;
			var estimateBSpd = SpdBlueCapsure*averageSpdCapsure;
			var estimateT = estimateTSpd.AddMul(spectrum);
			var estimateA = estimateASpd.AddMul(spectrum);
			var estimateB = estimateBSpd.AddMul(spectrum);

			var estimateTPrime = 11.2834968410633*estimateT + 0.872413162684236*estimateA + 4.44218192410866*estimateB;
			var estimateAPrime = 4.92781485826564*estimateT + 12.5736402179147*estimateA - 0.748807381540551*estimateB;
			var estimateBPrime = -0.0846740626224530*estimateT + 0.290473510816524*estimateA + 25.6227784600745*estimateB;

			var prime = new XYZ(estimateTPrime, estimateAPrime, estimateBPrime, CapsureFactory.DefaultCmfA);
			var estLabD65 = prime.Lab;
			var estTFinal = -0.227170149999375 + 1.00365107797838*estLabD65.L;
			var estAFinal = 0.00778703261434500 + 1.00013806109522*estLabD65.a;
			var estBFinal = -0.0199247781605130 + 0.999774176483799*estLabD65.b;

			var references = new Geometries<Lab> {{CapsureFactory.Geo, new Lab(estTFinal, estAFinal, estBFinal, CapsureFactory.DefaultCmfA)}};
			return new Capsure<Lab>(references);
		}

		/// <summary>
		/// Maps Capsure D65 Lab back to the AM6i Geo45 scale; the result is a plain Geometries
		/// keyed by AM6iFactory.Geo45 and still carries the Capsure D65 CMF.
		/// </summary>
		public static GeometriesBase<Lab> CapsureToAM6iLabD65(this Capsure<Lab> capsureD65)
		{
			Lab capsureLab = capsureD65[CapsureFactory.Geo];
			// Rejects Lab whose CMF does not match Capsure's D65 CMF under the != operator; Lab
			// under the A CMF throws here.
			if (capsureLab.CMF != CapsureFactory.DefaultCmfD65)
			{
				throw new ArgumentException("The provided Lab values are not calculated with the Capsure D65-10 CMF definition", "capsureD65");
			}
			// Close to the inverse of ToCapsureLabD65(AM6i): 49.7778 from that example gives
			// -0.0851 + 1.00617*49.7778, about 49.9998, near the original 50.
			double L = -0.0851 + 1.00617*capsureLab.L;
			double a = -0.0638 + 0.99788*capsureLab.a;
			double b = -0.4455 + 0.98876*capsureLab.b;
			return new Geometries<Lab> {{AM6iFactory.Geo45, new Lab(L, a, b, CapsureFactory.DefaultCmfD65)}};
		}

		/// <summary>
		/// Uses the Gloss2014 configuration CMF, not FactoryDefault as the AM6i Nix methods do.
		/// </summary>
		public static NixMini<Lab> ToNixLab(this NonGlossyMeasurement nonGlossyMeasurement)
		{
			// Single throws unless the measurement yields exactly one Lab entry.
			Lab lab = nonGlossyMeasurement.Geometries.XYZ(NixMiniFactory.DefaultCMF(NixConfiguration.Gloss2014)).Lab().Single().Value;
			return new NixMini<Lab>(new Geometries<Lab> {{NixMiniFactory.Geo, lab}});
		}

		/// <summary>
		/// Same pattern as ToMuseLabD65_10: XYZ for every geometry under the FactoryDefault Nix
		/// CMF, then the XYZ overload.
		/// </summary>
		public static NixMini<Lab> ToNixLab(this AM6i<R> measurement)
		{
			CMF cmf = NixMiniFactory.DefaultCMF(NixConfiguration.FactoryDefault);
			var xyz = ((GeometriesBase<R>)measurement).XYZ(cmf);
			return ToNixLab(new AM6i<XYZ>(xyz));
		}

		public static NixMini<Lab> ToNixLab(this AM6i<XYZ> measurement)
		{
			CMF cmf = NixMiniFactory.DefaultCMF(NixConfiguration.FactoryDefault);
			XYZ xyz = measurement[AM6iFactory.Geo45];
			// Throws ArgumentException unless the XYZ was computed with the FactoryDefault Nix
			// CMF, because the coefficients are fitted to it.
			if (xyz.CMF.GetHashCodeUniversal() != cmf.GetHashCodeUniversal())
			{
				throw new ArgumentException(string.Format("XYZ values are not for {0}", cmf), "measurement");
			}
			// For example Y = 8 gives 23.46165729*2 - 12.73336565 + 0.034813235*8 = 34.46845481.
			double L = 23.46165729*Math.Pow(xyz.Y, OneThird) - 12.73336565 + 0.034813235*xyz.Y;
			double a = 103.6866825*Math.Pow(xyz.X, OneThird) - 102.620095*Math.Pow(xyz.Y, OneThird) + 0.806627078 + 0.180587022*xyz.X -
			           0.174585281*xyz.Y;
			double b = 40.14069345*Math.Pow(xyz.Y, OneThird) - 42.04671344*Math.Pow(xyz.Z, OneThird) - 1.519018219 + 0.092214034*xyz.Y -
			           0.136703194*xyz.Z;
			Lab lab = new Lab(L, a, b, cmf);
			return new NixMini<Lab>(new Geometries<Lab> {{NixMiniFactory.Geo, lab}});
		}

		/// <summary>
		/// Inverts ToNixLab(AM6i&lt;XYZ&gt;) by the same Cardano steps as ToAM6iXYZD65_10, solving
		/// Y first and then X and Z from it.
		/// </summary>
		public static XYZ ToAM6iXYZ(this NixMini<Lab> measurement)
		{
			CMF cmf = NixMiniFactory.DefaultCMF(NixConfiguration.FactoryDefault);
			Lab lab = measurement[NixMiniFactory.Geo];
			if (lab.CMF.GetHashCodeUniversal() != cmf.GetHashCodeUniversal())
			{
				throw new ArgumentException(string.Format("Lab values are not for {0}", cmf), "measurement");
			}
			const double coeff1 = 23.46165729;
			const double coeff2 = 0.034813235;
			const double coeff3 = -12.73336565;
			// p1 is positive, so z1 stays positive and the cube root below has a positive base.
			const double p1 = coeff1/coeff2;
			var x1 = (coeff3 - lab.L)/coeff2;
			var z1 = Math.Sqrt(x1*x1 + 4*p1*p1*p1/27) - x1;
			var y1 = Math.Pow(z1/2, OneThird);
			var x2 = p1/(3*y1);
			var y2 = y1 - x2;
			var Y = Math.Pow(y2, 3);

			const double coeff4 = 103.6866825;
			const double coeff5 = 102.620095;
			const double coeff6 = 0.806627078;
			const double coeff7 = 0.180587022;
			const double coeff8 = 0.174585281;
			const double p2 = coeff4/coeff7;
			var x3 = (coeff6 - coeff5*Math.Pow(Y, OneThird) - coeff8*Y - lab.a)/coeff7;
			var z3 = Math.Sqrt(x3*x3 + 4*p2*p2*p2/27) - x3;
			var y3 = Math.Pow(z3/2, OneThird);
			var x4 = p2/(3*y3);
			var y4 = y3 - x4;
			var X = Math.Pow(y4, 3);

			const double coeff9 = 40.14069345;
			const double coeff10 = 42.04671344;
			const double coeff11 = -0.136703194;
			const double coeff12 = -1.519018219;
			const double coeff13 = 0.092214034;
			// Both coefficient signs are negated together, so p3 stays positive for the square
			// root, as in the D65-10 inverse.
			const double p3 = -coeff10/coeff11;
			var x5 = (coeff12 + coeff9*Math.Pow(Y, OneThird) + coeff13*Y - lab.b)/coeff11;
			var z5 = Math.Sqrt(x5*x5 + 4*p3*p3*p3/27) - x5;
			var y5 = Math.Pow(z5/2, OneThird);
			var x6 = p3/(3*y5);
			var y6 = y5 - x6;
			var Z = Math.Pow(y6, 3);

			return new XYZ(X, Y, Z, cmf);
		}
	}
}
