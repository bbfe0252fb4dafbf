/*
 * A value describing a paint ingredient: its type, density, colour group and availability, plus
 * numbering, fractions, a price factor and a description, checked on construction. Encode and
 * Decode stream only type, density, group and availability, in that order, so a decoded value
 * holds defaults for every other property. Number keeps an internal setter, so code in the same
 * assembly can change it after construction.
 */
using System;
using System.Diagnostics;

namespace SELROTEC.GALMEREX.Fractal
{
    public struct IngredientInfo : IStreamable
    {
        public IngredientType Type { get; private set; }
        [DebuggerDisplay("{Density} g/ml")]
        public double Density { get; private set; }
        public ColorGroup Group { get; private set; }
        public Availability Availability { get; private set; }
        public int Number { get; internal set; }
        public uint SequenceNumber { get; private set; }
        public double AdditiveFraction { get; private set; }
        public double BinderRatio { get; private set; }
        public String Description { get; private set; }
        public double PriceFactor { get; private set; }
        public bool IsBasepaint { get; private set; }
        public double PigmentFraction { get; private set; }

        /// <summary>
        /// Forwards to the main constructor with isBasepaint false and pigmentFraction 0.
        /// </summary>
        [Obsolete("Use the constructor with isBasepaint and pigmentFraction")]
        public IngredientInfo(IngredientType type, double density, ColorGroup group, Availability availability, int number, uint sequenceNumber = 0,
                              double additiveFraction = 0, double binderRatio = 0, double priceFactor = 1, String description = "")
            : this(type, density, group, availability, number, false, 0, sequenceNumber, additiveFraction, binderRatio, priceFactor, description) { }
        /// <summary>
        /// Calling this() first zero-initialises the struct, so the auto-property setters can be
        /// used in the constructor body.
        /// </summary>
        public IngredientInfo(IngredientType type, double density, ColorGroup group, Availability availability, int number, bool isBasepaint, double pigmentFraction, uint sequenceNumber = 0,
                              double additiveFraction = 0, double binderRatio = 0, double priceFactor = 1, String description = "")
            : this()
        {
            // Density must be above zero, number -1 or higher (-1 asks for a new number), the
            // sequence number at most int.MaxValue, and the pigment fraction not negative; the
            // other fractions, price factor and description are not checked.
            if (density <= 0) throw new ArgumentOutOfRangeException(nameof(density), density, "density Must exceed zero.");
            if (number < -1) throw new ArgumentOutOfRangeException(nameof(number), number, "The ingredient number should be -1 (= generate new number) " +
                                                                                           "or have 0 or higher assigned.");
            if (sequenceNumber > int.MaxValue) throw new ArgumentOutOfRangeException(nameof(sequenceNumber), sequenceNumber,
                                                                                     "The sequence number exceeds to maximum allowed value of int.MaxValue.");
            if (pigmentFraction < 0) throw new ArgumentOutOfRangeException(nameof(pigmentFraction), pigmentFraction, "Pigment fraction cannot be negative.");

            Type = type;
            Density = density;
            Group = group;
            Availability = availability;
            Number = number;
            SequenceNumber = sequenceNumber;
            AdditiveFraction = additiveFraction;
            BinderRatio = binderRatio;
            PriceFactor = priceFactor;
            Description = description;
            IsBasepaint = isBasepaint;
            PigmentFraction = pigmentFraction;
        }

        public override String ToString()
        {
            // With availability Always the suffix is left out, giving "{group} {type} (ρ:{density}
            // g/ml)"; any other availability appends " - " and its name.
            return $"{Group} {Type} (\u03c1:{Density} g/ml){(Availability == Availability.Always ? String.Empty : $" - {Availability}")}";
        }

        public static IngredientInfo Decode(DecodeContext context)
        {
            try
            {
                // These reads mirror Encode's writes in order: an Int32 type, a double density, an
                // Int32 group and an Int32 availability; changing one side without the other
                // misreads the stream.
                var type = (IngredientType)context.ReadInt32();
                var density = context.ReadDouble();
                var group = (ColorGroup)context.ReadInt32();
                var availability = (Availability)context.ReadInt32();
                // Checking here raises StreamableException for bad stream data instead of the
                // constructor's ArgumentOutOfRangeException; a density of zero is rejected as
                // well.
                if (density <= 0) throw new StreamableException("Encountered negative ingredient density: " + density);
                // Fields missing from the stream take defaults: number -1, not a base paint,
                // pigment fraction 0, sequence 0, additive and binder 0, price factor 1 and an
                // empty description.
                return new IngredientInfo(type, density, group, availability, -1, false, 0, 0, 0, 0, 1, "");
            }
            catch (Exception e) { if (context == null) throw new ArgumentNullException(nameof(context), e); else throw e; }
        }
        /// <summary>
        /// Writes the four streamed fields and returns false; a null context is rewrapped as an
        /// ArgumentNullException, as in Decode.
        /// </summary>
        public Boolean Encode(EncodeContext context) { try { context.Write((Int32)this.Type); context.Write(this.Density); context.Write((Int32)this.Group); context.Write((Int32)this.Availability); return false; } catch (Exception e) { if (context == null) throw new ArgumentNullException(nameof(context), e); else throw e; } }

    }
}
