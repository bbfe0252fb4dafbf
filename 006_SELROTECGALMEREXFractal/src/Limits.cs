/*
 * Limits maps ingredient names, kept in sorted order, to Limit intervals, with a Default interval
 * for names that have no entry and a Unit stored alongside. The hiding indexer, IsConforming and
 * the multi-ingredient case of GetExtremes apply Default, while GetConformings and
 * GetNonConformings test only names that have an entry. GetExtremes builds candidate points whose
 * values sum to 1. Streaming shares an object table with the context: the first write of an
 * instance stores version, unit, Default and entries, and later writes store only its index.
 */
namespace SELROTEC.GALMEREX.Fractal {
   using SELROTEC.GALMEREX.Fractal.Helper;
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.Linq;

   [DebuggerTypeProxy(typeof(DebugView))]
   public class Limits : SortedList<string, Limit>, IStreamable {

      public Limit Default {
         get;
         set;
      }

      public Model.Units Unit {
         get;
         set;
      }

      public Limits (Limit @default, Model.Units unit) {
         this.Default = @default;
         this.Unit = unit;
      }

      public Limits (IDictionary<string, Limit> limits, Limit @default, Model.Units unit)
         : base(limits) {
         this.Default = @default;
         this.Unit = unit;
      }

      /// <summary>
      /// Names without an entry are tested against Default. A NaN concentration fails at once, and
      /// an empty mix conforms. A null mix fails inside foreach and is rethrown as
      /// ArgumentNullException.
      /// </summary>
      public bool IsConforming (Mixture mix, double eps) {
         try {
            foreach (var toner in mix) {
               if (double.IsNaN(toner.Concentration)) return false;
               if (!this[toner.Name].IsEnclosed(toner.Concentration, eps)) return false;
            }
            return true;
         } catch (Exception x) {
            if (mix == null) throw new ArgumentNullException("mix", x);
            throw;
         }
      }

      /// <summary>
      /// Default is not applied here. Because the method is an iterator, the null check on mix runs
      /// only when enumeration starts, not at the call.
      /// </summary>
      public IEnumerable<string> GetNonConformings (Mixture mix, double eps) {
         if (mix == null) throw new ArgumentNullException("mix");
         foreach (var ingredient in mix.Ingredients.GetIngredients()) {
            Limit limit;
            if (!this.TryGetValue(ingredient, out limit)) continue;
            if (limit.IsEnclosed(mix[ingredient], eps)) continue;
            yield return ingredient;
         }
      }

      /// <summary>
      /// A name without an entry is yielded as conforming, whereas IsConforming would test it
      /// against Default.
      /// </summary>
      public IEnumerable<string> GetConformings (Mixture mix, double eps) {
         if (mix == null) throw new ArgumentNullException("mix");
         foreach (var ingredient in mix.Ingredients.GetIngredients()) {
            Limit limit;
            if (this.TryGetValue(ingredient, out limit)) {
               if (!limit.IsEnclosed(mix[ingredient], eps)) continue;
            }
            yield return ingredient;
         }
      }

      /// <summary>
      /// This hides rather than overrides the SortedList indexer, so access through a SortedList or
      /// IDictionary reference gets no Default fallback. The setter adds or replaces an entry.
      /// </summary>
      public new Limit this[string name] {
         get {
            if (name == null) throw new ArgumentNullException("name");
            Limit limit;
            if (this.TryGetValue(name, out limit)) return limit;
            return this.Default;
         }
         set {
            base[name] = value;
         }
      }

      /// <summary>
      /// Each yielded array holds one value per ingredient, in ingredients order. reference is the
      /// sum of all lower bounds, using Default for unlisted names.
      /// </summary>
      public IEnumerable<double[]> GetExtremes (Ingredients ingredients) {
         if (ingredients == null) throw new ArgumentNullException("ingredients");
         var limits = new Limit[ingredients.Count];
         var reference = 0d;
         for (var i = 0; i < ingredients.Count; ++i) {
            if (this.TryGetValue(ingredients[i], out limits[i])) reference += limits[i].Lower;
            else reference += (limits[i] = this.Default).Lower;
         }
         // A single ingredient yields its finite bounds as one-element arrays, but only when it
         // has its own entry; without one, nothing is yielded.
         if (ingredients.Count == 1) {
            //Single corners: lower and upper, where limited.
            if (this.TryGetValue(ingredients[0], out limits[0])) {
               if (limits[0].IsLowerLimited) yield return new [] { limits[0].Lower };
               if (limits[0].IsUpperLimited) yield return new [] { limits[0].Upper };
            }
         } else {
            var results = new List<double[]>();
            // For each ordered pair, every ingredient starts at its lower bound. The limiting one
            // absorbs as much of the remaining 1 - reference as its upper bound allows, and the
            // adjusting one takes what is still missing so that the total is 1. Example with A in
            // [0, 0.7] and B in [0.1, 1]: reference is 0.1; pair (A, B) sets A = min(0.9, 0.7) =
            // 0.7 and B = 0.1 + 0.2 = 0.3, and pair (B, A) sets B = 1 and A = 0.
            foreach (var permutation in Combinatoric.PermutationsCreate(ingredients.Count, 2)) {
               var limiting = limits[permutation[0]];
               var adjusting = limits[permutation[1]];
               var result = new double[limits.Length];
               for (var i = 0; i < limits.Length; ++i) result[i] = limits[i].Lower;
               result[permutation[0]] = Math.Max(limiting.Lower, Math.Min(1 - reference + limiting.Lower, limiting.Upper));
               var sum = reference - limiting.Lower + result[permutation[0]];
               result[permutation[1]] += 1 - sum;
               // A point is kept only if the adjusting value lies within its limit with no
               // tolerance and the point differs, by exact comparison, from every point already
               // yielded.
               if (adjusting.IsEnclosed(result[permutation[1]], 0)) {
                  var duplicate = false;
                  for (var j = 0; j < results.Count && !duplicate; ++j) {
                     var same = true;
                     for (var k = 0; k < result.Length & same; ++k) {
                        same &= result[k] == results[j][k];
                     }
                     duplicate = same;
                  }
                  if (!duplicate) {
                     yield return result;
                     results.Add(result);
                  }
               }
            }
         }
      }

      /// <summary>
      /// The instance is registered in the context before its contents are read, in the same order
      /// Encode uses, so later back-reference indexes resolve to it. Version 0 has no Unit field
      /// and leaves Unit at its default.
      /// </summary>
      protected Limits (DecodeContext context) {
         try {
            context.Add(this);
            var version = context.ReadInt32();
            switch (version) {
            default:
               throw new StreamableException("Version " + version + " of " + this.GetType().Name + " cannot be un-streamed.") {
                  Data = {
                     { "cursor", typeof(BufferReader).GetField("pos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context) },
                     { "stream", typeof(BufferReader).GetField("b", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context) }
                  }
               };
            case 1:
            case 0:
               if (version == 1) this.Unit = (Model.Units)context.ReadInt32();
               this.Default = Limit.Decode(context);
               var count = context.ReadInt32();
               this.Capacity = count;
               for (var i = 0; i < count; ++i) this.Add(context.ReadString(), Limit.Decode(context));
               break;
            }
         } catch (Exception x) {
            if (context == null) throw new ArgumentNullException("context", x);
            throw;
         }
      }

      /// <summary>
      /// A negative index announces a full record that follows; a non-negative index refers to an
      /// instance already decoded through this context.
      /// </summary>
      public static Limits Decode (DecodeContext context) {
         try {
            var index = context.ReadInt32();
            return (index < 0)
                ? new Limits(context)
                : (Limits)context[index];
         } catch (Exception x) {
            if (context == null) throw new ArgumentNullException("context", x);
            throw;
         }
      }

      /// <summary>
      /// The order written here must match what the decoding constructor reads: index, version,
      /// unit, Default, count, then a name and limit for each entry in sorted order. The method
      /// returns true when only an earlier instance's index was written.
      /// </summary>
      public bool Encode (EncodeContext context) {
         try {
            var index = context[this];
            context.Write(index);
            if (index < 0) {
               context.Add(this);
               context.Write(1); //Version
               context.Write((int)this.Unit);
               this.Default.Encode(context);
               context.Write(this.Count);
               foreach (var kvp in this) {
                  context.Write(kvp.Key);
                  kvp.Value.Encode(context);
               }
            }
            return index >= 0;
         } catch (Exception x) {
            if (context == null) throw new ArgumentNullException("context", x);
            throw;
         }
      }
      /// <summary>
      /// This debugger proxy shows Default and Unit, and RootHidden on ZList lists each entry as a
      /// key/value item directly under the object.
      /// </summary>
      internal class DebugView {

         private readonly Limits limits;

         public Limit Default {
            get {
               return this.limits.Default;
            }
         }

         public Model.Units Unit {
            get {
               return this.limits.Unit;
            }
         }

         public DebugView (Limits limits) {
            this.limits = limits;
         }

         [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
         public DebugViewRootHidden<string, Limit>[] ZList {
            get {
               var result = new DebugViewRootHidden<string, Limit>[this.limits.Count];
               var index = 0;
               foreach (var kvp in this.limits) result[index++] = new DebugViewRootHidden<string, Limit>(kvp.Key, kvp.Value);
               return result;
            }
         }
      }
   }
}
