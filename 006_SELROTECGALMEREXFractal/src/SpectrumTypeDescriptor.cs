/*
 * Presents an IRanged object to component-model consumers, such as a property grid, as one double
 * property per index of its Range, grouped under the "Wavelengths" category. GetProperties walks
 * the range and builds a WavelengthDescriptor for each index. It passes the value held at that
 * moment as the property's default, so ShouldSerializeValue later reports only values changed
 * since the properties were fetched. The writable flag given to the constructor flows into every
 * descriptor: it decides whether values can be set or reset, and whether the returned collection
 * is read-only. The static ToString gives a short label, which is the single value when all values
 * are equal and otherwise the type name with its range.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;


namespace SELROTEC.GALMEREX.Fractal {
	public class SpectrumTypeDescriptor : CustomTypeDescriptor
	{

		#region Auxiliary wavelength TypeDescriptor

		/// <summary>
		/// Maps one index of the range to a property; the name and display text come from
		/// range[wave], while reads and writes use the index itself.
		/// </summary>
		public class WavelengthDescriptor : PropertyDescriptor
		{
			private readonly int wave;
			private bool writable;
			/// <summary>
			/// The value captured at construction, used both by ResetValue and as the comparison
			/// base in ShouldSerializeValue.
			/// </summary>
			private double defaultValue;

            public WavelengthDescriptor(Range range, int wave, bool writable, double @default)
                : base(
                    range[wave].ToString(),
                    new Attribute[] 
                    {
                        new BrowsableAttribute(true), 
                        new CategoryAttribute("Wavelengths"), 
                        new DisplayNameAttribute(string.Format("{0} nm", range[wave])), 
                        new DescriptionAttribute(string.Format("The value at {0} nm.", range[wave])),
                        new DefaultValueAttribute(@default)
                    })
            {
                this.wave = wave;
                this.writable = writable;
                this.defaultValue = @default;
            }

            public override bool CanResetValue(object component)
            {
                return writable;
            }

            public override Type ComponentType
            {
                get
                {
                    return typeof(Spectrum);
                }
            }

            /// <summary>
            /// Indices past the end of the current range read as 0 instead of throwing, so a
            /// descriptor built for a longer range still yields a value.
            /// </summary>
            public override object GetValue(object component)
            {
                var spectrum = (IRanged)component;
                return wave < spectrum.Range.Count ? spectrum[wave] : 0;
            }

            public override bool IsReadOnly
            {
                get
                {
                    return !writable;
                }
            }

            public override Type PropertyType
            {
                get
                {
                    return typeof(double);
                }
            }

            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
            public override void ResetValue(object component)
            {
                if (!writable)
                    throw new NotSupportedException("The value is ReadOnly.");
                // Writes need the component to be a Spectrum, not just an IRanged; an index
                // outside 0..Count-1 is ignored without an error.
                var spectrum = (Spectrum)component;
                if (spectrum != null && 0 <= wave && wave < spectrum.Count)
                    spectrum[wave] = defaultValue;
            }

            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
            public override void SetValue(object component, object value)
            {
                // A null value or a non-writable descriptor leaves the spectrum untouched and
                // raises nothing.
                if (writable && value != null)
                {
                    var spectrum = (Spectrum)component;
                    if (spectrum != null && 0 <= wave && wave < spectrum.Count)
                        spectrum[wave] = (double)value;
                }
            }

            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
            public override bool ShouldSerializeValue(object component)
            {
                var spectrum = component as Spectrum;
                // A value equal to the captured default is not serialized; for example, with
                // default 0.5, current 0.5 gives false and current 0.7 gives true.
                return (spectrum != null && 0 <= wave && wave < spectrum.Count) ? !(spectrum[wave] == defaultValue) : false;
            }
        }

		#endregion


		#region Fields

		private readonly IRanged spectrum;
		private bool writable;

		#endregion


		#region CustomTypeDescriptor members

        /// <summary>
        /// With values {2, 2, 2} this returns "2"; with {1, 2}, or with an empty range, it returns
        /// the runtime type name followed by the range text in brackets.
        /// </summary>
        [SuppressMessage("Project.PracticalRules", "ExceptionsRule:RedundantTryCatchBlock")]
        public static string ToString(Range range, IEnumerable<double> spectrum)
        {
            try
            {
                if (0 < range.Count)
                {
                    var uniform = true;
                    var enumerator = spectrum.GetEnumerator();
                    enumerator.MoveNext();
                    var firstvalue = enumerator.Current;
                    // The loop stops at the first value that differs from the first one, so a
                    // non-uniform sequence is not read to its end.
                    while (uniform && enumerator.MoveNext())
                        uniform = firstvalue == enumerator.Current;
                    if (uniform)
                        return firstvalue.ToString();
                }
                return string.Format("{0}[{1}]", spectrum.GetType().Name, range.ToString());
            }
            catch(Exception e)
            {
                // A failure on a null sequence is reported as ArgumentNullException for
                // "spectrum", with the original exception kept as the inner one.
                if (spectrum == null)
                    throw new ArgumentNullException("spectrum", e);
                throw e;
            }
        }

		public SpectrumTypeDescriptor(IRanged spectrum, bool writable)
		{
			if (spectrum == null)
				throw new ArgumentNullException("spectrum");
			this.spectrum = spectrum;
			this.writable = writable;
		}

		public override string GetComponentName()
		{
			return TypeDescriptor.GetComponentName(spectrum, true);
		}

		public override object GetPropertyOwner(PropertyDescriptor pd)
		{
			return spectrum;
		}

		/// <summary>
		/// The attribute filter is not applied, so both overloads return a property for every index
		/// of the range.
		/// </summary>
		public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
            var coll = new List<PropertyDescriptor>(spectrum.Range.Count);
		    for (int i=0; i<spectrum.Range.Count; i++)
                coll.Add(new WavelengthDescriptor(spectrum.Range, i, writable, spectrum[i]));
			// The second argument marks the collection read-only when this descriptor is not
			// writable.
			return new PropertyDescriptorCollection(coll.ToArray<PropertyDescriptor>(), !writable);
		}

		public override PropertyDescriptorCollection GetProperties()
		{
            var coll = new List<PropertyDescriptor>(spectrum.Range.Count);
			for (int i=0; i<spectrum.Range.Count; i++)
                coll.Add(new WavelengthDescriptor(spectrum.Range, i, writable, spectrum[i]));
			return new PropertyDescriptorCollection(coll.ToArray<PropertyDescriptor>(), !writable);
		}

		#endregion


	}
	
}
