/*
 * Holds a named toner and its concentration. The name is required and limited to 31 characters.
 * Convert reuses a Toner instance or copies any other IToner through the copying constructor.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace SELROTEC.GALMEREX.Fractal.Data
{
	public class Toner : IToner, INamed
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private string name;

		protected Toner()
		{
		}

		public Toner(string tonerName, double concentration)
		{
			Name = tonerName;
			Concentration = concentration;
		}

		/// <summary>
		/// Copies through the main constructor, so the source's name is checked again.
		/// </summary>
		public Toner(IToner source)
			: this(source.Name, source.Concentration)
		{
		}

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public int ID { get; protected set; }

		public string Name
		{
			get { return name; }
			protected set
			{
				if (value == null)
					throw new ArgumentNullException("Name");
				if (value.Length > 31)
					throw new ArgumentException("Name.Length must not exceed: " + 31);
				name = value;
			}
		}

		public double Concentration { get; protected set; }

		public override string ToString()
		{
			// F uses the current culture's default number of decimals; for example, a
			// concentration of 1.5 shows as 1.50 where that default is two.
			return string.Format("{0} x {1:F}", Name, Concentration);
		}

		public static Toner Convert(IToner toner)
		{
			return toner as Toner ?? new Toner(toner);
		}
	}
}
