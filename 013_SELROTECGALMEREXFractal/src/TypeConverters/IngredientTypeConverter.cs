namespace SELROTEC.GALMEREX.Fractal.TypeConverters {
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.ComponentModel;
	using System.Globalization;

	using SELROTEC.GALMEREX.Fractal.Extensions;

	public class IngredientTypeConverter : TypeConverter {

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			if (value is string) {
				//Split text by commas.
				string[] tokens = ((string) value).Split(',');

				//Loop though the split text and create array of the enum values.
				int[] values = new int[tokens.Length];
				int allOr = int.MaxValue;
				for (int i = 0; i<tokens.Length; i++) {
					object obj = Enum.Parse(typeof(IngredientType), tokens[i], true);
					// Every parsed value is ANDed into allOr, which starts with all bits set, and
					// also kept for the OR pass. Enum.Parse ignores case and throws on an empty or
					// unknown token.
					allOr &= values[i] = (obj != null) ? (int) obj : 0;
				}

				//Check to see if `All` Enum is passed
				if (allOr != 0) {
					// If the tokens share any bits, only those common bits are returned, not their
					// union: values 3 and 1 give 1.
					return allOr;
				}

				//Logically OR all elements in array and return enum
				allOr = 0;
				for (int i = 0; i<values.Length; i++) allOr |= values[i];
				return allOr;
			}

			return base.ConvertFrom(context, culture, value);
		}

		/// <summary>
		/// Returns the member with the fewest bits whose bits include every bit of type. Equal
		/// counts keep the earlier pick, and Component is returned when nothing narrower covers.
		/// </summary>
		public static IngredientType GetMostSpecificCommon(IngredientType type) {
			int val = (int) type;
			IngredientType shared = IngredientType.Component;
			int sharedBits = BasicMathExtensions.CountBits((int) shared);

			foreach (IngredientType curr in Enum.GetValues(typeof(IngredientType))) {
				if (((~(int) curr) & val) == 0) {
					int currBits;
					if (sharedBits > (currBits = BasicMathExtensions.CountBits((int) curr))) {
						sharedBits = currBits;
						shared = curr;
					}
				}
			}
			return shared;
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
			if (destinationType == typeof(string)) {
				string tmp = IngredientTypeConverter.Convert((IngredientType) value);
				// A null result falls through to the base converter.
				if (tmp != null) {
					return tmp;
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public static string Convert(IngredientType value) {
			Type type = (value).GetType();
			string tmp = Enum.GetName(type, value);

			//if we have an exact match, we are done
			if (tmp != null) {
				return tmp;
			}

			//otherwise, we need to find all bits set so we can concat it into a comma delimited string
			List<string> select = new List<string>();
			foreach (IngredientType subType in Enum.GetValues(type)) {
				// Only single-bit members are listed, so composite names never appear.
				if ((subType & value) == subType && BasicMathExtensions.CountBits((int) subType) == 1) {
					select.Add(subType.ToString());
				}
			}

			//sort the selected options
			select.Sort();

			//join by commas so ConvertFrom can split it again
			if (select.Count > 0) {
				return string.Join(",", select.ToArray());
			}

			//if we got nothing, return null
			return null;
		}

	}
}
