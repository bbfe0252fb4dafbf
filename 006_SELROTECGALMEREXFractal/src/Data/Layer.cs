/*
 * Stores one layer as a product name, an optional thickness, optional product family and product
 * numbers, and a list of toner name/concentration pairs. A layer is built from a Mixture (copying
 * its product name and toners), from any ILayer (copying fields and converting toners), or through
 * Convert, which reuses an existing Layer. GetMixture rebuilds a gravimetric Mixture from the
 * stored toners for a product the caller supplies. Toners and the explicit ILayer.Toners property
 * both return the same internal list, so changes made through either show up in the layer and in
 * ToString.
 */
namespace SELROTEC.GALMEREX.Fractal.Data
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Linq;
	using static SELROTEC.GALMEREX.Fractal.Model;

	public class Layer : ILayer
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _productName;

		private List<Toner> toners = new List<Toner>();

		/// <summary>
		/// Needed by ORM.
		/// </summary>
		protected Layer()
		{
			// Going through the setter gives an empty name instead of null, so ToString and the
			// length rule hold even for ORM-created instances.
			ProductName = string.Empty;
			LayerThickness = null;
		}

		public Layer(float? layerThickness, Mixture mixture)
			: this()
		{
			LayerThickness = layerThickness;
			if (mixture.Ingredients.Product == null)
			{
				throw new System.ArgumentException("The provided mixture does not contain a product.");
			}

			// The product's ToString result must be at most 63 characters, otherwise the
			// ProductName setter throws after LayerThickness has already been set.
			ProductName = mixture.Ingredients.Product.ToString();

			foreach (var toner in mixture)
			{
				toners.Add(new Toner(toner.Name, toner.Concentration));
			}
		}

		public Layer(float? layerThickness, Mixture mixture, int? productFamilyNr, int? productNr) 
			: this()
		{
			LayerThickness = layerThickness;
			if (mixture.Ingredients.Product == null)
			{
				throw new System.ArgumentException("The provided mixture does not contain a product.");
			}

			ProductName = mixture.Ingredients.Product.ToString();

			foreach (var toner in mixture)
			{ 
				toners.Add(new Toner(toner.Name, toner.Concentration));
			}

			this.ProductFamilyNr = productFamilyNr;
			this.ProductNr = productNr;
		}

		/// <summary>
		/// Null entries in source.Toners are skipped, and Toner.Convert is applied to each
		/// remaining entry before it is added.
		/// </summary>
		public Layer(ILayer source)
			: this()
		{
			this.LayerThickness = source.LayerThickness;
		    this.ProductName = source.ProductName;
		    this.ProductFamilyNr = source.ProductFamilyNr;
		    this.ProductNr = source.ProductNr;
		    foreach (var toner in source.Toners)
		    {
		        if (toner != null) toners.Add(Toner.Convert(toner));
		    }
		}

		/// <summary>
		/// Builds parallel name and concentration arrays in list order, so index i in both refers
		/// to the same toner; with no toners both arrays are empty.
		/// </summary>
		public Mixture GetMixture(Product product)
		{
			var tonerNames = new string[toners.Count];
			var concentrations = new double[tonerNames.Length];

			for (int i = 0; i < toners.Count; i++)
			{
				tonerNames[i] = toners[i].Name;
				concentrations[i] = toners[i].Concentration;
			}

			return new Mixture(product, tonerNames, concentrations, Units.Gravimetric);
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public int ID
		{
			get;
			protected set;
		}

		/// <summary>
		/// Returns the live internal list rather than a copy, so callers that add or remove entries
		/// change this layer.
		/// </summary>
		public virtual List<Toner> Toners
		{
			get
			{
				return toners;
			}
		}

		public float? LayerThickness
		{
			get;
			protected set;
		}

		public string ProductName
		{
			get
			{
				return _productName;
			}

			protected set
			{
				if (value == null)
				{
					throw new System.ArgumentNullException("ProductName");
				}

				// For example, a 64-character name throws ArgumentException here and keeps the
				// previous value.
				if (value.Length > 63)
				{
					throw new System.ArgumentException("ProductName.Length must not exceed: " + 63);
				}

				this._productName = value;
			}
		}

		public int? ProductFamilyNr
		{
			get;
			set;
		}

		public int? ProductNr
		{
			get;
			set;
		}

		#region Explicit Interface Implementations

		IEnumerable<IToner> ILayer.Toners
		{
			get
			{
				return toners;
			}
		}

		#endregion

		public override string ToString()
		{
			// For product P with toners A and B and thickness 12.5, the result is "P A + B (12.50
			// µm)", where each toner contributes its own ToString text; without thickness the
			// parenthesised part is left out.
			var result = string.Format("{0} {1}", ProductName, string.Join(" + ", toners));

			if (!LayerThickness.HasValue)
			{
				return result;
			}

			var thickness = string.Format(" ({0:F} µm)", LayerThickness.Value);
			return result + thickness;
		}

		/// <summary>
		/// Returns the same instance when the argument already is a Layer; otherwise it copies the
		/// data into a new one.
		/// </summary>
		public static Layer Convert(ILayer mixture)
		{
			return mixture as Layer ?? new Layer(mixture);
		}
	}
}
