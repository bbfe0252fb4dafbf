/*
 * Keeps per-geometry absorption (K) and scattering (S) spectra as a checked pair and streams them
 * through a shared encode/decode context. The public constructor requires both inputs to cover
 * matching geometries, with equal wavelength ranges for each geometry. Encode and Decode mirror
 * each other: each starts with a context index, and only a negative index is followed by version
 * 0, K and S.
 */
using System;
using SELROTEC.GALMEREX.Fractal.Interfaces;

namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// Kubelka-Munk absorption (K) and scattering (S) coefficients per geometry.
	/// </summary>
	public class Coefficients : IStreamable {
		public GeometriesBase<Spectrum> K { get; private set; }
		public GeometriesBase<Spectrum> S { get; private set; }

		public Coefficients(GeometriesBase<Spectrum> k, GeometriesBase<Spectrum> s) {
			// Checked before the loop, which walks only k's keys and looks each one up in s.
			if(!k.Is(s)) {
				throw new ArgumentException("K&S values must have matching geometries.");
			}
			// K and S get new collections sized from the inputs and filled only with keys that
			// pass the range check.
			var complete_k = new Geometries<Spectrum>(k.Count);
			K = complete_k;
			var complete_s = new Geometries<Spectrum>(s.Count);
			S = complete_s;
			
			foreach(var kv in k) {
				if(kv.Value.Range != s[kv.Key].Range) {
					throw new ArgumentException("K&S values for each geometry must have matching wavelength range.");
				}
				// Store the result.
				complete_k.Add(kv.Key, kv.Value);
				complete_s.Add(kv.Key, s[kv.Key]);
			}
		}

		protected Coefficients(DecodeContext context) {
			// Registered before K and S are read, in the same order Encode adds the object before
			// writing them.
			context.Add(this);
			int version = context.ReadInt32();
			if(version == 0) {
				K = context.Decode<GeometriesBase<Spectrum>>();
				S = context.Decode<GeometriesBase<Spectrum>>();
			} else {
				throw new StreamableException("Version " + version + " of " + GetType().Name + " cannot be un-streamed.") {
					Data = {
						{ "cursor", typeof(BufferReader).GetField("pos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context)}, 
						{ "stream", typeof(BufferReader).GetField("b", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context)}
					}
				};
			}
		}

		/// <summary>
		/// Serializer for the StreamableAttribute.
		/// </summary>
		public static Coefficients Decode(DecodeContext context) {
			try {
				int index = context.ReadInt32();
				// A negative index means the object's data follows inline; otherwise it returns
				// the instance decoded earlier at that index.
				return index < 0 ? new Coefficients(context) : (Coefficients)context[index];
			}
			catch(Exception x) {
				// A null context fails on the first read; that failure is rethrown as
				// ArgumentNullException wrapping the original.
				if(context == null) throw new ArgumentNullException("context", x); else throw;
			}
		}

		/// <summary>
		/// Serializer for the StreamableAttribute.
		/// </summary>
		public bool Encode(EncodeContext context) {
			try
			{
				int index = context[this];
				context.Write(index);
				if(index < 0) {
					context.Add(this);
					context.Write(0); // version
					context.Encode(K);
					context.Encode(S);
				}
				// True means the object was already in the context and only its index was written.
				return index >= 0;
			}
			catch(Exception x)
			{
				if(context == null) throw new ArgumentNullException("context", x); else throw;
			}
		}
	}
}
