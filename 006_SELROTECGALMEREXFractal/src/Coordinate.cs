using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Numerics;
using SELROTEC.GALMEREX.Encode;
using SELROTEC.XMP;

namespace SELROTEC.GALMEREX.Fractal {
	/// <summary>Base class for coordinate spaces.</summary>
	/// <remarks>
	/// <para>If you create a user defined coordinate space, you must create
	/// its public default constructor (taking no parameters) and call
	/// <see cref="Register"/>. Additionally, if the user coordinate space has
	/// user-defined members or types, it must use the <see
	/// cref="XmpSerializable"/> attributes from the <c>Encode</c> library to
	/// ensure correct transmission outside the process.</para>
	/// </remarks>
	[DebuggerTypeProxy(typeof(DebugView))]
	public abstract class Coordinate : CoordinateBase {
		/// <summary>
		/// Debugger proxy that shows the three raw values under names built from Meta, so Meta must
		/// always have at least three entries or the display fails to evaluate.
		/// </summary>
		internal class DebugView {
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private readonly Coordinate c;
			public DebugView(Coordinate c) {
				this.c = c;
			}

			/// <summary>
			/// Display names are shifted by one: c1 shows c0, c2 shows c1 and c3 shows c2, matching
			/// the zero-based Meta index.
			/// </summary>
			[DebuggerDisplay("{c1}", Name = "{c.Meta.Prefix,nq} {c.Meta[0].Key,nq}")]
			public double c1 { get { return c.c0; } }
			[DebuggerDisplay("{c2}", Name = "{c.Meta.Prefix,nq} {c.Meta[1].Key,nq}")]
			public double c2 { get { return c.c1; } }
			[DebuggerDisplay("{c3}", Name = "{c.Meta.Prefix,nq} {c.Meta[2].Key,nq}")]
			public double c3 { get { return c.c2; } }

			[DebuggerDisplay("{CMF,nq}")]
			public CMF CMF { get { return c.CMF; } }

			/// <summary>
			/// A new Conversions object is built on every expansion, so each conversion is computed
			/// only when the debugger opens this node.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Collapsed)]
			public Conversions Others { get { return new Conversions(this.c); } }
			/// <summary>
			/// Each property here runs a full conversion when the debugger evaluates it, so a
			/// conversion that throws shows up as an error in that row only.
			/// </summary>
			internal class Conversions {
				[DebuggerBrowsable(DebuggerBrowsableState.Never)]
				private readonly Coordinate c;
				public Conversions(Coordinate c) {
					this.c = c;
				}

				[DebuggerDisplay("{HSI,nq}", Name = "{HSI.Meta.ToString(),nq}")]
				public HSI HSI { get { return c.HSI; } }

				[DebuggerDisplay("{HSL,nq}", Name = "{HSL.Meta.ToString(),nq}")]
				public HSL HSL { get { return c.HSL; } }

				[DebuggerDisplay("{HSV,nq}", Name = "{HSV.Meta.ToString(),nq}")]
				public HSV HSV { get { return c.HSV; } }

				[DebuggerDisplay("{Lab,nq}", Name = "{Lab.Meta.ToString(),nq}")]
				public Lab Lab { get { return c.Lab; } }

				[DebuggerDisplay("{Lab00,nq}", Name = "{Lab00.Meta.ToString(),nq}")]
				public Lab00 Lab00 { get { return c.Lab00; } }

				[DebuggerDisplay("{Lab9,nq}", Name = "{Lab9.Meta.ToString(),nq}")]
				public Lab9 Lab9 { get { return c.Lab9; } }

				[DebuggerDisplay("{LCh,nq}", Name = "{LCh.Meta.ToString(),nq}")]
				public LCh LCh { get { return c.LCh; } }

				[DebuggerDisplay("{Luv,nq}", Name = "{Luv.Meta.ToString(),nq}")]
				public Luv Luv { get { return c.Luv; } }

				[DebuggerDisplay("{Lxy,nq}", Name = "{Lxy.Meta.ToString(),nq}")]
				public Lxy Lxy { get { return c.Lxy; } }

				[DebuggerDisplay("{RGB,nq}", Name = "{RGB.Meta.ToString(),nq}")]
				public RGB RGB { get { return c.RGB; } }

				[DebuggerDisplay("{UVW,nq}", Name = "{UVW.Meta.ToString(),nq}")]
				public UVW UVW { get { return c.UVW; } }

				[DebuggerDisplay("{XYZ,nq}", Name = "{XYZ.Meta.ToString(),nq}")]
				public XYZ XYZ { get { return c.XYZ; } }

				[DebuggerDisplay("{Yuv,nq}", Name = "{Yuv.Meta.ToString(),nq}")]
				public Yuv Yuv { get { return c.Yuv; } }

				[DebuggerDisplay("{Yxy,nq}", Name = "{Yxy.Meta.ToString(),nq}")]
				public Yxy Yxy { get { return c.Yxy; } }

				[DebuggerDisplay("{HunterLab,nq}", Name = "{HunterLab.Meta.ToString(),nq}")]
				public HunterLab HunterLab { get { return c.HunterLab; } }

				[DebuggerDisplay("{ADCS,nq}", Name = "{ADCS.Meta.ToString(),nq}")]
				public ADCS ADCS { get { return c.ADCS; } }

				/// <summary>
				/// ACC is a string, not a Coordinate, so its row uses a fixed name instead of Meta.
				/// </summary>
				[DebuggerDisplay("{ACC,nq}", Name = "ACC code")]
				public string ACC { get { return c.ACC; } }
			}
		}

		/// <summary>
		/// NonSerialized only applies to instance fields, so on these static fields it has no
		/// effect.
		/// </summary>
		[NonSerialized]
		private static readonly List<Coordinate> registered = new List<Coordinate>();
		/// <summary>
		/// Read-only wrapper over the same list, so callers see every Register and UnRegister
		/// without being able to change the list directly.
		/// </summary>
		[NonSerialized]
		public static readonly ReadOnlyCollection<Coordinate> Registered = new ReadOnlyCollection<Coordinate>(registered);
		/// <summary>Registers the user coordinate so that it may be fondly recalled at a future time.</summary>
		public static bool Register(Coordinate userCoordinate) {
			// Contains uses Equals, so a second coordinate that compares equal to one already
			// registered is rejected and the method returns false.
			if (!registered.Contains(userCoordinate)) {
				registered.Add(userCoordinate);
				return true;
			} else return false;
		}
		/// <summary>
		/// Returns false when the coordinate was never registered, so callers can tell a missed
		/// removal from a real one.
		/// </summary>
		public static bool UnRegister(Coordinate userCoordinate) {
			if (registered.Contains(userCoordinate)) {
				registered.Remove(userCoordinate);
				return true;
			} else return false;
		}


		/// <summary>
		/// Names and scales of the dimensions; the debugger views index entries 0 to 2, so every
		/// space must supply three.
		/// </summary>
		public abstract DimensionNaming Meta { get; }

		/// <summary>Implementing conversion to the "default" coordinate space.</summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected abstract XYZ Default { get; }

		/// <summary>Gets an <see cref="HSI"/> view of this coordinate.</summary>
		public virtual HSI HSI { get { return this as HSI ?? Default.RGB.HSI; } }
		/// <summary>Gets an <see cref="HSL"/> view of this coordinate.</summary>
		public virtual HSL HSL { get { return this as HSL ?? Default.RGB.HSL; } }
		/// <summary>Gets an <see cref="HSV"/> view of this coordinate.</summary>
		public virtual HSV HSV { get { return this as HSV ?? Default.RGB.HSV; } }
		/// <summary>Gets an <see cref="Lab"/> view of this coordinate.</summary>
		public virtual Lab Lab { get { return this as Lab ?? Default.Lab; } }
		/// <summary>Gets an <see cref="Lab00"/> view of this coordinate.</summary>
		public virtual Lab00 Lab00 { get { return this as Lab00 ?? Default.Lab.Lab00; } }
		/// <summary>Gets an <see cref="Lab9"/> view of this coordinate.</summary>
		public virtual Lab9 Lab9 { get { return this as Lab9 ?? Default.Lab.Lab9; } }

		/// <summary>Gets an <see cref="LCh"/> view of this coordinate.</summary>
		public virtual LCh LCh { get { return this as LCh ?? Default.Lab.LCh; } }
		/// <summary>Gets an <see cref="Luv"/> view of this coordinate.</summary>
		public virtual Luv Luv { get { return this as Luv ?? Default.Luv; } }
		/// <summary>Gets an <see cref="Lxy"/> view of this coordinate.</summary>
		public virtual Lxy Lxy { get { return this as Lxy ?? Default.Lxy; } }
		/// <summary>Gets an <see cref="RGB"/> view of this coordinate.</summary>
		public virtual RGB RGB { get { return this as RGB ?? Default.RGB; } }
		/// <summary>Gets an <see cref="XYZ"/> view of this coordinate.</summary>
		public virtual XYZ XYZ { get { return this as XYZ ?? Default; } }
		/// <summary>Gets an <see cref="Yuv"/> view of this coordinate.</summary>
		public virtual Yuv Yuv { get { return this as Yuv ?? Default.Yuv; } }
		/// <summary>Gets an <see cref="UVW"/> view of this coordinate.</summary>
		public virtual UVW UVW { get { return this as UVW ?? Default.Yuv.UVW; } }
		/// <summary>Gets an <see cref="Yxy"/> view of this coordinate.</summary>
		public virtual Yxy Yxy { get { return this as Yxy ?? Default.Yxy; } }
		/// <summary>Gets an <see cref="HunterLab"/> view of this coordinate.</summary>
		public virtual HunterLab HunterLab { get { return this as HunterLab ?? Default.HunterLab; } }
		/// <summary>Gets an <see cref="ADCS"/> view of this coordinate.</summary>
		public virtual ADCS ADCS { get { return this as ADCS ?? Default.ADCS; } }


		/// <summary>Gets an ACES Color Code "A" view of this coordinate.</summary>
		/// <remarks>Use this value only as a proxy label.  It is not based on an exact inverse of the inverse ACES transformation.</remarks>
		public virtual string ACC { get { return Default.Lab.ACC; } }
		/// <summary>
		/// Both strings go through Lab, like ACC, so each subclass only has to convert to XYZ to
		/// support them.
		/// </summary>
		public virtual string ExternalACC { get { return Default.Lab.ExternalACC; } }
		public virtual string MasterPalette { get { return Default.Lab.MasterPalette; } }

		/// <summary>Gets an Trimetal "T" view of this coordinate.</summary>
		/// <remarks>Use this value only as a proxy label.  It is not based on an exact inverse of the Trimetal transformation.</remarks>
		public virtual string Trimetal { get { return Default.LCh.Trimetal; } }

		/// <summary>
		/// The sample is converted into the reference's space before pairing, so the two sides of a
		/// Compair are always in one space.
		/// </summary>
		public static Compair<Coordinate> operator -(Coordinate sample, Coordinate reference) {
			// Nulls are not checked up front; a null reference fails in MakeSame and is turned
			// into ArgumentNullException in the catch.
			try {
				sample = reference.MakeSame(sample);
				return new Compair<Coordinate>(sample, reference);
			} catch (Exception ex) {
				// The sample is checked first, so when both are null the exception names the
				// sample.
				if (sample == null) throw new ArgumentNullException("sample", ex);
				if (reference == null) throw new ArgumentNullException("reference", ex);

				// Rethrowing with throw ex resets the stack trace to this line.
				throw ex;
			}
		}

		/// <summary>
		/// No null check or space conversion here; any conversion is left to Compairs.
		/// </summary>
		public static Compairs<Coordinate> operator -(IEnumerable<Coordinate> samples, Coordinate reference) {
			return new Compairs<Coordinate>(samples, reference);
		}

		/// <summary>
		/// The three values go to c0, c1 and c2 in order, and each subclass's accessors read them
		/// in the same order.
		/// </summary>
		protected Coordinate(double c1, double c2, double c3, CMF cmf) : base(c1, c2, c3, cmf) { }

		/// <summary>Initializes a new instance of the <see cref="Coordinate" /> class from an encoded context.</summary>
		/// <param name="context">The context in which this is being decoded.</param>
		protected Coordinate(DecodeContext context) : base(context) { }

		/// <summary>Makes this coordinate value in a possibly different coordinate
		/// space the same as another coordinate.</summary>
		/// <remarks>For single coordinate spaces, <see cref="MakeSame"/>
		/// should return the value converted to its own space. For example,
		/// <see cref="HSI.MakeSame"/> is implemented as <c>return value.HSI;</c>.</remarks>
		/// <param name="value">The colour space from which to read the values.</param>
		/// <returns>Coordinate in the same colour space as this coordinate.</returns>
		public abstract Coordinate MakeSame(Coordinate value);
	}

	/// <summary>Event data for coordinate change events.</summary>
	public class CoordinateEventArgs : EventArgs {
		/// <summary>
		/// Settable, so a handler can replace the coordinate that the raiser reads back.
		/// </summary>
		public Coordinate Coordinate { get; set; }

		/// <summary>Initializes a new instance of the <see cref="CoordinateEventArgs"/> class.</summary>
		/// <param name="coordinate">The coordinate.</param>
		public CoordinateEventArgs(Coordinate coordinate) {
			Coordinate = coordinate;
		}
	}

	/// <summary>The translation between a human value <br />
	/// and machine value in a coordinate space.</summary>
	[DebuggerTypeProxy(typeof(DebugView))]
	public struct DimensionNaming : IEnumerable<KeyValuePair<string, double>> {
		public readonly string Prefix;
		private readonly KeyValuePair<string, double>[] scales;
		/// <summary>
		/// Both arguments are required; an empty scales array is allowed, and ToString then returns
		/// only the prefix.
		/// </summary>
		public DimensionNaming(string prefix, params KeyValuePair<string, double>[] scales) : this() {
			if (prefix == null) throw new ArgumentNullException("prefix");
			if (scales == null) throw new ArgumentNullException("scales");

			this.Prefix = prefix;
			this.scales = scales;
		}

		/// <summary>Gets the name of the dimension at the specified index in this naming.</summary>
		/// <value>The name of the dimension convenient to humans.</value>
		public KeyValuePair<string, double> this[int index] { get { return scales[index]; } }
		/// <summary>The number of names defined in this dimension naming.</summary>
		/// <value>A non-negative integer.</value>
		public int Length { get { return scales.Length; } }

		public IEnumerator<KeyValuePair<string, double>> GetEnumerator() {
			foreach (var scale in scales) yield return scale;
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

		/// <summary>Returns a <see cref="System.String" /> that represents the current <see cref="DimensionNaming" />.</summary>
		/// <returns>
		///   <see cref="System.String" /> that represents the current <see cref="DimensionNaming" />.
		/// </returns>
		public override string ToString() {
			// No dimensions to list, so the bare prefix is returned, even when it is empty.
			if (scales.Length == 0) return Prefix;
			// A blank prefix is dropped along with its space; a null key is shown as "<?>". For
			// example, prefix "CIE" with keys L*, a*, b* gives "CIE L*, a*, b*".
			var sb = (string.IsNullOrWhiteSpace(Prefix) ? string.Empty : Prefix + " ") + (scales[0].Key ?? "<?>");
			for (int i = 1; i < scales.Length; ++i) {
				sb += ", " + (scales[i].Key ?? "<?>");
			}
			return sb;
		}

		/// <summary>
		/// Debugger view that lists only the dimension keys and hides the scales.
		/// </summary>
		internal class DebugView {
			private readonly DimensionNaming meta;
			public DebugView(DimensionNaming meta) {
				this.meta = meta;
			}

			[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
			public string[] Items {
				get {
					var sa = new string[meta.Length];
					int i = 0;
					// Reads the private array directly; the result has the same length as
					// meta.Length, so the index never overruns.
					foreach (var c in meta.scales) sa[i++] = c.Key;
					return sa;
				}
			}
		}
	}
}
