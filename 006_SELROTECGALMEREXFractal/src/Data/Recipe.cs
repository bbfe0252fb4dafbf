/*
 * Holds a named recipe made of up to three layers, with attached predictions, sprayout panels and
 * tags. Setters enforce length limits on the text fields, and most members can only be written
 * through protected setters. A recipe is built from layers, with its creator and time taken either
 * from the current domain, user and clock or from arguments. It can also be copied from any
 * IRecipe, in which case its layers, predictions and sprayouts are converted to the concrete
 * types. Convert reuses an existing Recipe instance and copies anything else.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace SELROTEC.GALMEREX.Fractal.Data
{
	public class Recipe : IRecipe, ICreated, INamed, ITaggedData
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private string creator;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private string name;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private string remarks;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private string background;

		private Layer primer;
		private Layer basecoat;
		private Layer secondcoat;

		private List<Measurement> predictions = new List<Measurement>();
		private List<Panel> sprayouts = new List<Panel>();

		private List<Tag> tags = new List<Tag>();

		protected Recipe()
		{
			Creator = Environment.UserDomainName + "\\" + Environment.UserName;
			Created = DateTime.Now;
		}

		public Recipe(string name, Layer basecoat, Layer secondcoat, Layer primer = null, string background = null, string remarks = null)
			: this()
		{
			Name = name;
			Background = background;
			Remarks = remarks;

			this.basecoat = basecoat;
			this.secondcoat = secondcoat;
			this.primer = primer;
		}

		/// <summary>
		/// Does not chain to the parameterless constructor, so creator and created come from the
		/// arguments, and a null creator throws ArgumentNullException.
		/// </summary>
		public Recipe(string name, Layer basecoat, Layer secondcoat, string creator, DateTime created,
			Layer primer = null, string background = null, string remarks = null)
		{
			Creator = creator;
			Created = created;
			Name = name;
			Background = background;
			Remarks = remarks;

			this.basecoat = basecoat;
			this.secondcoat = secondcoat;
			this.primer = primer;
		}

		/// <summary>
		/// Chains to the parameterless constructor, then overwrites Creator and Created with the
		/// source's values, so the copy keeps the source's author and time. Tags are not copied.
		/// </summary>
		public Recipe(IRecipe source)
			: this()
		{
			Created = source.Created;
			Creator = source.Creator;
			Name = source.Name;
			Remarks = source.Remarks;
			Background = source.Background;

			// A null layer stays null; every other layer passes through Layer.Convert.
			if (source.Primer != null)
			{
				primer = Layer.Convert(source.Primer);
			}
			if (source.Basecoat != null)
			{
				basecoat = Layer.Convert(source.Basecoat);
			}
			if (source.Secondcoat != null)
			{
				secondcoat = Layer.Convert(source.Secondcoat);
			}

			foreach (var prediction in source.Predictions)
			{
				// Null predictions are skipped, but one that Measurement.Convert returns as null
				// aborts the whole copy with NotSupportedException.
				if (prediction != null)
				{
					var predictionConverted = Measurement.Convert(prediction);
					if (predictionConverted != null)
					{
						predictions.Add(predictionConverted);
					}
					else
					{
						throw new NotSupportedException("The specified source recipe contains prediction(s) of unknown type.");
					}
				}
			}

			foreach (var sprayout in source.Sprayouts)
			{
				// Sprayouts follow the same rule as predictions, using Panel.Convert.
				if (sprayout != null)
				{
					var sprayoutConverted = Panel.Convert(sprayout);
					if (sprayoutConverted != null)
					{
						sprayouts.Add(sprayoutConverted);
					}
					else
					{
						throw new NotSupportedException("The specified source recipe contains sprayouts(s) of unknown type.");
					}
				}
			}
		}

		public string Creator
		{
			get { return creator; }
			protected set
			{
				// Null is rejected, so every constructed recipe has a creator.
				if (value == null)
					throw new ArgumentNullException("Creator");
				if (value.Length > 253)
					throw new ArgumentException("Creator.Length must not exceed: " + 253);
				creator = value;
			}
		}

		public DateTime Created { get; protected set; }

		public string Name
		{
			get { return name; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("Name");
				if (value.Length > 31)
					throw new ArgumentException("Name.Length must not exceed: " + 31);
				name = value;
			}
		}

		public string Remarks
		{
			get { return remarks; }
			set
			{
				// Remarks may be null; only non-null text is checked for length.
				if (value != null && value.Length > 127)
					throw new ArgumentException("Remarks.Length must not exceed: " + 127);
				remarks = value;
			}
		}

		public string Background
		{
			get { return background; }
			protected set
			{
				if (value != null && value.Length > 31)
					throw new ArgumentException("Background.Length must not exceed: " + 31);
				background = value;
			}
		}

		public virtual Layer Primer
		{
			get { return primer; }
			protected set { primer = value; }
		}

		public virtual Layer Basecoat
		{
			get { return basecoat; }
			protected set { basecoat = value; }
		}

		public virtual Layer Secondcoat
		{
			get { return secondcoat; }
			protected set { secondcoat = value; }
		}

		public IEnumerable<ILayer> Coats
		{
			// Basecoat is yielded even when it is null, a null second coat is left out, and the
			// primer is never included.
			get { yield return Basecoat; if (Secondcoat != null) yield return Secondcoat; }
		}

		public virtual List<Measurement> Predictions
		{
			get { return predictions; }
			protected set { predictions = value; }
		}

		public virtual List<Panel> Sprayouts
		{
			get { return sprayouts; }
			protected set { sprayouts = value; }
		}

		/// <summary>
		/// The explicit interface members return the same lists and layers, typed as interface
		/// sequences and layers.
		/// </summary>
		IEnumerable<IPanel> IRecipe.Sprayouts { get { return sprayouts; } }

		IEnumerable<IMeasurement> IRecipe.Predictions { get { return Predictions; } }

		ILayer IRecipe.Primer { get { return Primer; } }

		ILayer IRecipe.Basecoat { get { return Basecoat; } }

		ILayer IRecipe.Secondcoat { get { return Secondcoat; } }

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public int ID { get; protected set; }

		public virtual List<Tag> Tags
		{
			get { return tags; }
			protected set { tags = value; }
		}

		/// <summary>
		/// Converts a plain interface instance back into a recipe.
		/// </summary>
		public static Recipe Convert(IRecipe recipe)
		{
			// An existing Recipe is returned as is rather than copied, so changes made through the
			// result affect the caller's instance.
			return recipe as Recipe ?? new Recipe(recipe);
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
