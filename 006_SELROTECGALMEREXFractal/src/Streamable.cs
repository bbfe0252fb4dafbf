/*
 * Keeps a static registry that maps short numeric ids to CLR types, plus a dictionary of
 * surrogates that encode and decode some of those types themselves. The static constructor fills
 * both tables once, before any member is first used. Lookups go through TryGetStreamableType,
 * which asks the StreamableTypeResolve event when an id is missing and caches whatever a handler
 * supplies. RegisterAllInstruments scans the same table to build one instance of each type whose
 * direct base is SpectrophotometerType. Strings use a surrogate that writes each distinct string
 * once and refers to repeats by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SELROTEC.GALMEREX.Fractal.Instruments;

namespace SELROTEC.GALMEREX.Fractal
{
	public static class Streamable
	{
		#region Public Methods
		/// <summary>
		/// Internal, so only code in this assembly can reach it; nothing in this class reads it.
		/// </summary>
		internal const byte MagicEof = 0x1A;

		/// <summary>
		/// Builds fresh instances on every call, so callers get their own objects rather than
		/// shared ones.
		/// </summary>
		public static List<SpectrophotometerType> RegisterAllInstruments()
		{
			// BaseType must equal SpectrophotometerType exactly, so a type two levels below it is
			// skipped. Activator.CreateInstance needs a public parameterless constructor and
			// throws otherwise. OfType then keeps only SpectrophotometerType results. The list is
			// sorted by each instance's ToString text. Types cached later by TryGetStreamableType
			// are scanned too.
			return Types.Where(i => i.Value.BaseType == typeof(SpectrophotometerType)).Select(pair => Activator.CreateInstance(pair.Value)).OfType<SpectrophotometerType>().OrderBy(i => i.ToString()).ToList();
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Sorted by id no matter what order the constructor assigns them in. The setter is
		/// private, but the list itself can still be changed; TryGetStreamableType adds to it.
		/// </summary>
		public static SortedList<short, Type> Types { get; private set; }
		/// <summary>
		/// Keyed by the same ids as Types. Only id 1 (string) gets a surrogate here.
		/// </summary>
		public static Dictionary<short, IStreamableSurrogate> Surrogates { get; private set; }
		#endregion

		#region Public Constructors
		/// <summary>
		/// Every assignment below uses the indexer, which silently replaces an existing entry.
		/// Before adding an id, check that it is unused, or the earlier type is lost without any
		/// error.
		/// </summary>
		static Streamable()
		{
			Types = new SortedList<short, Type>();
			Surrogates = new Dictionary<short, IStreamableSurrogate>();

			// Id 1 pairs with the string surrogate registered at the end of this constructor.
			Types[1] = typeof(string);
			// Each generic instantiation gets its own id. Some numbers inside a run, such as 8,
			// are left unassigned here. A lookup of such an id falls through to the
			// StreamableTypeResolve event.
			Types[2] = typeof(Geometries<string>);
			Types[3] = typeof(Geometries<float>);
			Types[4] = typeof(Geometries<double>);
			Types[5] = typeof(Geometries<Spectrum>);
			Types[6] = typeof(Geometries<R>);
			Types[7] = typeof(Geometries<Saunderson>);
			Types[9] = typeof(Geometries<HSI>);
			Types[10] = typeof(Geometries<HSL>);
			Types[11] = typeof(Geometries<HSV>);
			Types[12] = typeof(Geometries<Lab>);
			Types[13] = typeof(Geometries<Lab9>);
			Types[14] = typeof(Geometries<LCh>);
			Types[15] = typeof(Geometries<Luv>);
			Types[16] = typeof(Geometries<Lxy>);
			Types[17] = typeof(Geometries<RGB>);
			Types[18] = typeof(Geometries<XYZ>);
			Types[19] = typeof(Geometries<Yuv>);
			Types[20] = typeof(Geometries<UVW>);
			Types[21] = typeof(Geometries<Yxy>);
			// Ids are not assigned in ascending order: 251 comes before 111, and 187 sits among
			// the rule types. Sorting happens inside SortedList, so only the uniqueness of each
			// number matters.
			Types[102] = typeof(KM);
			Types[103] = typeof(KMA);
			Types[104] = typeof(SSM);
			Types[251] = typeof(SST);
			Types[111] = typeof(NormalizationRule);
			Types[112] = typeof(SpecificRule);
			Types[187] = typeof(LimitingRule);
			Types[113] = typeof(FactorRule);
			Types[114] = typeof(AdditiveRule);
			Types[115] = typeof(MultiplicativeRule);
			Types[116] = typeof(SimplificationRule);
			Types[121] = typeof(ColorCheckerDiffuse8In<string>);
			Types[122] = typeof(ColorCheckerDiffuse8In<float>);
			Types[123] = typeof(ColorCheckerDiffuse8In<double>);
			Types[124] = typeof(ColorCheckerDiffuse8In<Spectrum>);
			Types[125] = typeof(ColorCheckerDiffuse8In<R>);
			Types[126] = typeof(ColorCheckerDiffuse8In<Saunderson>);
			Types[128] = typeof(ColorCheckerDiffuse8In<HSI>);
			Types[129] = typeof(ColorCheckerDiffuse8In<HSL>);
			Types[130] = typeof(ColorCheckerDiffuse8In<HSV>);
			Types[131] = typeof(ColorCheckerDiffuse8In<Lab>);
			Types[132] = typeof(ColorCheckerDiffuse8In<Lab9>);
			Types[133] = typeof(ColorCheckerDiffuse8In<LCh>);
			Types[134] = typeof(ColorCheckerDiffuse8In<Luv>);
			Types[135] = typeof(ColorCheckerDiffuse8In<Lxy>);
			Types[136] = typeof(ColorCheckerDiffuse8In<RGB>);
			Types[137] = typeof(ColorCheckerDiffuse8In<XYZ>);
			Types[138] = typeof(ColorCheckerDiffuse8In<Yuv>);
			Types[139] = typeof(ColorCheckerDiffuse8In<UVW>);
			Types[140] = typeof(ColorCheckerDiffuse8In<Yxy>);
			// Unlike the Geometries ids, the ColorChecker run starts at 82 and its factory sits
			// apart at 108, so the offsets between families are not uniform.
			Types[120] = typeof(ColorCheckerDiffuse8InFactory);
			Types[82] = typeof(ColorChecker<string>);
			Types[83] = typeof(ColorChecker<float>);
			Types[84] = typeof(ColorChecker<double>);
			Types[85] = typeof(ColorChecker<Spectrum>);
			Types[86] = typeof(ColorChecker<R>);
			Types[87] = typeof(ColorChecker<Saunderson>);
			Types[89] = typeof(ColorChecker<HSI>);
			Types[90] = typeof(ColorChecker<HSL>);
			Types[91] = typeof(ColorChecker<HSV>);
			Types[92] = typeof(ColorChecker<Lab>);
			Types[93] = typeof(ColorChecker<Lab9>);
			Types[94] = typeof(ColorChecker<LCh>);
			Types[95] = typeof(ColorChecker<Luv>);
			Types[96] = typeof(ColorChecker<Lxy>);
			Types[97] = typeof(ColorChecker<RGB>);
			Types[98] = typeof(ColorChecker<XYZ>);
			Types[99] = typeof(ColorChecker<Yuv>);
			Types[100] = typeof(ColorChecker<UVW>);
			Types[101] = typeof(ColorChecker<Yxy>);
			Types[108] = typeof(ColorCheckerFactory);
			Types[107] = typeof(AM6iFactory);
			Types[142] = typeof(AM6iDiffuse8In<string>);
			Types[143] = typeof(AM6iDiffuse8In<float>);
			Types[144] = typeof(AM6iDiffuse8In<double>);
			Types[145] = typeof(AM6iDiffuse8In<Spectrum>);
			Types[146] = typeof(AM6iDiffuse8In<R>);
			Types[147] = typeof(AM6iDiffuse8In<Saunderson>);
			Types[149] = typeof(AM6iDiffuse8In<HSI>);
			Types[150] = typeof(AM6iDiffuse8In<HSL>);
			Types[151] = typeof(AM6iDiffuse8In<HSV>);
			Types[152] = typeof(AM6iDiffuse8In<Lab>);
			Types[153] = typeof(AM6iDiffuse8In<Lab9>);
			Types[154] = typeof(AM6iDiffuse8In<LCh>);
			Types[155] = typeof(AM6iDiffuse8In<Luv>);
			Types[156] = typeof(AM6iDiffuse8In<Lxy>);
			Types[157] = typeof(AM6iDiffuse8In<RGB>);
			Types[158] = typeof(AM6iDiffuse8In<XYZ>);
			Types[159] = typeof(AM6iDiffuse8In<Yuv>);
			Types[160] = typeof(AM6iDiffuse8In<UVW>);
			Types[161] = typeof(AM6iDiffuse8In<Yxy>);
			Types[141] = typeof(AM6iDiffuse8InFactory);
			Types[62] = typeof(AM6i<string>);
			Types[63] = typeof(AM6i<float>);
			Types[64] = typeof(AM6i<double>);
			Types[65] = typeof(AM6i<Spectrum>);
			Types[66] = typeof(AM6i<R>);
			Types[67] = typeof(AM6i<Saunderson>);
			Types[69] = typeof(AM6i<HSI>);
			Types[70] = typeof(AM6i<HSL>);
			Types[71] = typeof(AM6i<HSV>);
			Types[72] = typeof(AM6i<Lab>);
			Types[73] = typeof(AM6i<Lab9>);
			Types[74] = typeof(AM6i<LCh>);
			Types[75] = typeof(AM6i<Luv>);
			Types[76] = typeof(AM6i<Lxy>);
			Types[77] = typeof(AM6i<RGB>);
			Types[78] = typeof(AM6i<XYZ>);
			Types[79] = typeof(AM6i<Yuv>);
			Types[80] = typeof(AM6i<UVW>);
			Types[81] = typeof(AM6i<Yxy>);
			Types[106] = typeof(AM3Factory);
			Types[163] = typeof(AM3Diffuse8In<string>);
			Types[164] = typeof(AM3Diffuse8In<float>);
			Types[165] = typeof(AM3Diffuse8In<double>);
			Types[166] = typeof(AM3Diffuse8In<Spectrum>);
			Types[167] = typeof(AM3Diffuse8In<R>);
			Types[168] = typeof(AM3Diffuse8In<Saunderson>);
			Types[170] = typeof(AM3Diffuse8In<HSI>);
			Types[171] = typeof(AM3Diffuse8In<HSL>);
			Types[172] = typeof(AM3Diffuse8In<HSV>);
			Types[173] = typeof(AM3Diffuse8In<Lab>);
			Types[174] = typeof(AM3Diffuse8In<Lab9>);
			Types[175] = typeof(AM3Diffuse8In<LCh>);
			Types[176] = typeof(AM3Diffuse8In<Luv>);
			Types[177] = typeof(AM3Diffuse8In<Lxy>);
			Types[178] = typeof(AM3Diffuse8In<RGB>);
			Types[179] = typeof(AM3Diffuse8In<XYZ>);
			Types[180] = typeof(AM3Diffuse8In<Yuv>);
			Types[181] = typeof(AM3Diffuse8In<UVW>);
			Types[182] = typeof(AM3Diffuse8In<Yxy>);
			Types[162] = typeof(AM3Diffuse8InFactory);
			Types[42] = typeof(AM3<string>);
			Types[43] = typeof(AM3<float>);
			Types[44] = typeof(AM3<double>);
			Types[45] = typeof(AM3<Spectrum>);
			Types[46] = typeof(AM3<R>);
			Types[47] = typeof(AM3<Saunderson>);
			Types[49] = typeof(AM3<HSI>);
			Types[50] = typeof(AM3<HSL>);
			Types[51] = typeof(AM3<HSV>);
			Types[52] = typeof(AM3<Lab>);
			Types[53] = typeof(AM3<Lab9>);
			Types[54] = typeof(AM3<LCh>);
			Types[55] = typeof(AM3<Luv>);
			Types[56] = typeof(AM3<Lxy>);
			Types[57] = typeof(AM3<RGB>);
			Types[58] = typeof(AM3<XYZ>);
			Types[59] = typeof(AM3<Yuv>);
			Types[60] = typeof(AM3<UVW>);
			Types[61] = typeof(AM3<Yxy>);
			// Instrument families from here on register only the double, R and Saunderson
			// instantiations, each with a separate factory id.
			Types[295] = typeof(CM3600DIn<double>);
			Types[296] = typeof(CM3600DIn<R>);
			Types[297] = typeof(CM3600DIn<Saunderson>);
			Types[332] = typeof(CM3600DInFactory);
			Types[308] = typeof(CM3600DEx<double>);
			Types[309] = typeof(CM3600DEx<R>);
			Types[310] = typeof(CM3600DEx<Saunderson>);
			Types[331] = typeof(CM3600DExFactory);
			Types[289] = typeof(DF100In<double>);
			Types[290] = typeof(DF100In<R>);
			Types[291] = typeof(DF100In<Saunderson>);
			Types[333] = typeof(DF100InFactory);
			Types[350] = typeof(DF100Ex<double>);
			Types[351] = typeof(DF100Ex<R>);
			Types[352] = typeof(DF100Ex<Saunderson>);
			Types[353] = typeof(DF100ExFactory);
			Types[366] = typeof(Selvera200In<double>);
			Types[367] = typeof(Selvera200In<R>);
			Types[368] = typeof(Selvera200In<Saunderson>);
			Types[369] = typeof(Selvera200InFactory);
			Types[370] = typeof(Selvera200Ex<double>);
			Types[371] = typeof(Selvera200Ex<R>);
			Types[372] = typeof(Selvera200Ex<Saunderson>);
			Types[373] = typeof(Selvera200ExFactory);
			Types[354] = typeof(Selvera800In<double>);
			Types[355] = typeof(Selvera800In<R>);
			Types[356] = typeof(Selvera800In<Saunderson>);
			Types[357] = typeof(Selvera800InFactory);
			Types[358] = typeof(Selvera800Ex<double>);
			Types[359] = typeof(Selvera800Ex<R>);
			Types[360] = typeof(Selvera800Ex<Saunderson>);
			Types[361] = typeof(Selvera800ExFactory);
			Types[298] = typeof(ExactAdvanced<double>);
			Types[299] = typeof(ExactAdvanced<R>);
			Types[300] = typeof(ExactAdvanced<Saunderson>);
			Types[334] = typeof(ExactAdvancedFactory);
			Types[394] = typeof(I1Pro<double>);
			Types[395] = typeof(I1Pro<R>);
			Types[396] = typeof(I1Pro<Saunderson>);
			Types[397] = typeof(I1ProFactory);
			Types[378] = typeof(MA60<double>);
			Types[379] = typeof(MA60<R>);
			Types[380] = typeof(MA60<Saunderson>);
			Types[381] = typeof(MA60Factory);
			Types[413] = typeof(MA60Geo45<double>);
			Types[414] = typeof(MA60Geo45<R>);
			Types[415] = typeof(MA60Geo45<Saunderson>);
			Types[416] = typeof(MA60Geo45Factory);
			Types[374] = typeof(MA91<double>);
			Types[375] = typeof(MA91<R>);
			Types[376] = typeof(MA91<Saunderson>);
			Types[377] = typeof(MA91Factory);
			Types[292] = typeof(SF600In<double>);
			Types[293] = typeof(SF600In<R>);
			Types[294] = typeof(SF600In<Saunderson>);
			Types[335] = typeof(SF600InFactory);
			Types[346] = typeof(SF600Ex<double>);
			Types[347] = typeof(SF600Ex<R>);
			Types[348] = typeof(SF600Ex<Saunderson>);
			Types[349] = typeof(SF600ExFactory);
			Types[458] = typeof(SF600In20NmFactory);
			Types[301] = typeof(SP64<double>);
			Types[302] = typeof(SP64<R>);
			Types[303] = typeof(SP64<Saunderson>);
			Types[336] = typeof(SP64Factory);
			Types[304] = typeof(SpectroEye<double>);
			Types[305] = typeof(SpectroEye<R>);
			Types[306] = typeof(SpectroEye<Saunderson>);
			Types[337] = typeof(SpectroEyeFactory);
			Types[311] = typeof(AutomatchicVision<double>);
			Types[312] = typeof(AutomatchicVision<R>);
			Types[313] = typeof(AutomatchicVision<Saunderson>);
			Types[314] = typeof(AutomatchicVisionDiffuse8In<double>);
			Types[315] = typeof(AutomatchicVisionDiffuse8In<R>);
			Types[316] = typeof(AutomatchicVisionDiffuse8In<Saunderson>);
			Types[327] = typeof(AutomatchicVisionFactory);
			Types[328] = typeof(AutomatchicVisionDiffuse8InFactory);
			Types[320] = typeof(BYKmaci<double>);
			Types[321] = typeof(BYKmaci<R>);
			Types[322] = typeof(BYKmaci<Saunderson>);
			Types[323] = typeof(BYKmaciDiffuse8In<double>);
			Types[324] = typeof(BYKmaciDiffuse8In<R>);
			Types[325] = typeof(BYKmaciDiffuse8In<Saunderson>);
			Types[329] = typeof(BYKmaciFactory);
			Types[330] = typeof(BYKmaciDiffuse8InFactory);
			Types[342] = typeof(BYKmacTextureData);
			Types[343] = typeof(BYKCameraData);
			Types[389] = typeof(LabScanXe<double>);
			Types[390] = typeof(LabScanXe<R>);
			Types[391] = typeof(LabScanXe<Saunderson>);
			Types[392] = typeof(LabScanXeFactory);
			Types[400] = typeof(TeleFlash<double>);
			Types[401] = typeof(TeleFlash<R>);
			Types[402] = typeof(TeleFlash<Saunderson>);
			Types[403] = typeof(TeleFlashFactory);
			Types[426] = typeof(Spectro1<double>);
			Types[427] = typeof(Spectro1<R>);
			Types[428] = typeof(Spectro1<Saunderson>);
			Types[429] = typeof(Spectro1Factory);
			Types[430] = typeof(Selvera550In<double>);
			Types[431] = typeof(Selvera550In<R>);
			Types[432] = typeof(Selvera550In<Saunderson>);
			Types[433] = typeof(Selvera550InFactory);
			Types[434] = typeof(Selvera550Ex<double>);
			Types[435] = typeof(Selvera550Ex<R>);
			Types[436] = typeof(Selvera550Ex<Saunderson>);
			Types[437] = typeof(Selvera550ExFactory);
			Types[438] = typeof(BYKSolid45<double>);
			Types[439] = typeof(BYKSolid45<R>);
			Types[440] = typeof(BYKSolid45<Saunderson>);
			Types[441] = typeof(BYKSolid45Factory);
			Types[442] = typeof(TAM<double>);
			Types[443] = typeof(TAM<R>);
			Types[444] = typeof(TAM<Saunderson>);
			Types[445] = typeof(TAMFactory);
			Types[446] = typeof(Spectro2Guide45<double>);
			Types[447] = typeof(Spectro2Guide45<R>);
			Types[448] = typeof(Spectro2Guide45<Saunderson>);
			Types[449] = typeof(Spectro2Guide45Factory);
			Types[450] = typeof(Spectro2GuideIn<double>);
			Types[451] = typeof(Spectro2GuideIn<R>);
			Types[452] = typeof(Spectro2GuideIn<Saunderson>);
			Types[453] = typeof(Spectro2GuideInFactory);
			Types[454] = typeof(Spectro2GuideEx<double>);
			Types[455] = typeof(Spectro2GuideEx<R>);
			Types[456] = typeof(Spectro2GuideEx<Saunderson>);
			Types[457] = typeof(Spectro2GuideExFactory);
			Types[459] = typeof(CALLABEX<double>);
			Types[460] = typeof(CALLABEX<R>);
			Types[461] = typeof(CALLABEX<Saunderson>);
			Types[462] = typeof(CALLABEXDiffuse8In<double>);
			Types[463] = typeof(CALLABEXDiffuse8In<R>);
			Types[464] = typeof(CALLABEXDiffuse8In<Saunderson>);
			Types[465] = typeof(CALLABEXFactory);
			Types[466] = typeof(CALLABEXDiffuse8InFactory);
			// Many ids map to the same Product type, so an id cannot be recovered uniquely from
			// the Type for these entries.
			foreach (short id in new short[] { 118, 183, 201, 202, 205, 206, 209, 212, 214, 215, 218, 221, 222, 223, 225, 229, 230, 232, 242, 243, 247,	// anything that can be contained in container classes but is meaningless in and of itself (i.e. is a product or component of something else)
													252, 253, 254, 256, 257, 258, 259, 260, 261, 262, 263, 264, 265, 266, 267, 268, 269, 270, 271, 272, 273, 274, 275, 276, 277, 278, 283, 284, 285, 287, 288,
													307, 317, 338, 339, 340, 341, 345, 364, 365, 387, 388, 393, 398, 399, 404, 405, 406, 407, 408, 409, 410, 411, 412, 417, 418, 419, 420, 421, 422, 423, 424, 425
													})
			{
				Types[id] = typeof(Product);
			}

			// The key must match the string's entry in Types so that both tables agree on id 1.
			Surrogates[1] = new StreamableStringSurrogate();
		}
		#endregion

		#region Public Events / Classes / Exceptions
		/// <summary>
		/// Static, so handlers stay attached for the life of the process unless removed.
		/// TryGetStreamableType raises it with a null sender.
		/// </summary>
		public static event EventHandler<ResolveAlternateStreamableTypeEventArgs> StreamableTypeResolve;
		#endregion

		/// <summary>
		/// Returns true with the type when the id is known or can be resolved. Otherwise it returns
		/// false, and streamableType is left null by the failed TryGetValue.
		/// </summary>
		public static bool TryGetStreamableType(short streamableId, out Type streamableType)
		{
			// The table is always checked first, so a handler is never asked about an id that is
			// already registered.
			if (Types.TryGetValue(streamableId, out streamableType))
				return true;

			// With no handlers attached, an unknown id fails at once.
			if (StreamableTypeResolve != null)
			{
				// Every attached handler gets the same event args, so a later handler sees, and
				// can overwrite, what an earlier one set.
				ResolveAlternateStreamableTypeEventArgs e = new ResolveAlternateStreamableTypeEventArgs(streamableId);		// let's see if anybody has resolved our problem
				StreamableTypeResolve(null, e);

				// Only Succeeded decides the outcome; FoundStreamableType is taken as given.
				if (e.Succeeded)
				{
					streamableType = e.FoundStreamableType;
					// Add is used rather than the indexer because the key was just found absent.
					// Example: id 8 is not registered. The first call raises the event, and if a
					// handler resolves it, the type is stored under 8. The next call for 8 is
					// answered straight from Types without raising the event.
					Types.Add(streamableId, streamableType);		// auto-cache
					return true;
				}
			}

			return false;
		}

		#region Internal Classes / Exceptions
		/// <summary>
		/// Encodes strings as a back-reference table. The first time a string appears, a negative
		/// marker is written followed by its text. Each later appearance writes only the index the
		/// context assigned to it. The scheme relies on the encoder and decoder adding new strings
		/// to their contexts in the same order, so that the nth new string gets the same position
		/// on both sides.
		/// </summary>
		class StreamableStringSurrogate : IStreamableSurrogate
		{
			#region IStreamableSurrogate Members

			/// <summary>
			/// Mirrors Encoder step for step; reading a different number of fields would shift
			/// every value that follows in the stream.
			/// </summary>
			public object Decoder(DecodeContext context)
			{
				int index = context.ReadInt32();
				// A negative index means the string text follows inline.
				if (index < 0)
				{
					string s = context.ReadString();
					// The string is added to the context before being returned, so later
					// back-references can point at it.
					context.Add(s);
					return s;
				}
				// A non-negative index points at a string decoded earlier in this same context.
				return context[index];
			}

			/// <summary>
			/// Returns true when the string had already been written, meaning only its index went
			/// out, and false when its full text was written.
			/// </summary>
			public bool Encoder(EncodeContext context, object item)
			{
				// A negative result here means the context has not seen this string yet.
				int index = context[item];
				context.Write(index);
				if (index < 0)			// only write extra data for new strings
				{
					context.Write((string)item);
					// The string is added after it is written, matching Decoder, which adds it
					// after reading it. Example: encoding "a", "b", "a" writes two negative
					// markers with their texts, then only the index the context gave "a". That
					// third call returns true.
					context.Add(item);
				}

				return index >= 0;
			}

			#endregion
		}
		#endregion


	}
}
