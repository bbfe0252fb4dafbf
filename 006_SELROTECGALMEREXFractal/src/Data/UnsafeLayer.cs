/*
 * Describes a layer by product name, optional thickness and product numbers, and a toner list. The
 * toners are copied into new Toner objects at construction, so later changes to the source toners
 * do not reach this layer.
 */
using System;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal.Data
{
	public class UnsafeLayer : ILayer
	{
		private readonly List<IToner> _toners;

		public UnsafeLayer(float? layerThickness, IEnumerable<IToner> toners, string productName, int? productFamilyNr = null, int? productNr = null)
		{
			// A null or empty product name throws before anything is stored; each toner's name is
			// then checked by the Toner constructor.
			if (string.IsNullOrEmpty(productName))
			{
				throw new ArgumentException("Product name should not be null or empty", "productName");
			}
			LayerThickness = layerThickness;
			ProductName = productName;
			_toners = new List<IToner>();

			foreach (var t in toners)
			{
				_toners.Add(new Toner(t.Name, t.Concentration));
			}
			ProductFamilyNr = productFamilyNr;
			ProductNr = productNr;
		}

		public float? LayerThickness { get; private set; }
		public string ProductName { get; private set; }
		public int? ProductFamilyNr { get; set; }
		public int? ProductNr { get; set; }

		public IEnumerable<IToner> Toners
		{
			get { return _toners; }
		}
	}
}
