/*
 * Toner is an immutable ingredient entry: a name, a weight fraction and an optional owning
 * product. Every arithmetic operator builds a new Toner through the constructor, so the
 * product-membership check runs again on each result. Combining two Toners with plus or minus
 * produces a Mixture instead.
 */
using System;
using System.ComponentModel;

namespace SELROTEC.GALMEREX.Fractal {
    /// <summary>
    /// Ingredient in a weight concentration.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public struct Toner {
        /// <summary>
        /// With a null product the membership check is skipped. Concentration is never
        /// range-checked, so negative or above-one values are accepted, as unary minus needs.
        /// </summary>
        public Toner(Product product, string ingredient, double concentration) : this()
        {
            // Parameter checking.
            if (ingredient == null)
                throw new ArgumentNullException("ingredient");
            if (product != null && !product.Contains(ingredient))
                throw new ArgumentException("Ingredient must be contained in product.", "ingredient");
            
            // Assignment to properties.
            this.Product = product;
            this.Name = ingredient;
            this.Concentration = concentration;
        }
        #region Public Properties
        /// <summary>
        /// Fraction (0 -> 1) by weight.
        /// </summary>
        public double Concentration { get; private set; }
        /// <summary>
        /// Relevant name for matching with products.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Reference to the product in which this ingredient should be contained (if any).
        /// </summary>
        public Product Product { get; private set; }
        #endregion
        #region Operators
        public static Toner operator *(double factor, Toner toner) {
            return new Toner(toner.Product, toner.Name, toner.Concentration * factor);
        }
        /// <summary>
        /// Scaling works the same from either side, so 0.25 times 2 gives 0.5.
        /// </summary>
        public static Toner operator *(Toner toner, double factor) {
            return new Toner(toner.Product, toner.Name, toner.Concentration * factor);
        }
        /// <summary>
        /// A zero divisor follows double rules and yields infinity or NaN rather than throwing.
        /// </summary>
        public static Toner operator /(Toner toner, double divisor) {
            return new Toner(toner.Product, toner.Name, toner.Concentration / divisor);
        }
        /// <summary>
        /// Adds an absolute fraction, not a relative one: 0.10 plus 0.05 gives 0.15.
        /// </summary>
        public static Toner operator +(Toner toner, double addition) {
            return new Toner(toner.Product, toner.Name, toner.Concentration + addition);
        }
        public static Toner operator -(Toner toner) {
            return new Toner(toner.Product, toner.Name, - toner.Concentration);
        }
        public static Toner operator -(Toner toner, double subtraction) {
            return new Toner(toner.Product, toner.Name, toner.Concentration - subtraction);
        }
        /// <summary>
        /// The Mixture is seeded with the first Toner, then the second is combined through
        /// Mixture's own operator.
        /// </summary>
        public static Mixture operator +(Toner first, Toner second) {
            return new Mixture(first) + second;
        }
        public static Mixture operator -(Toner first, Toner second) {
            return new Mixture(first) - second;
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Gets the ingredient information from the associated product. Throws an exception if unable to get that information.
        /// </summary>
        public IngredientInfo Info { get { return Product.GetIngredient(Name); } }
        #endregion
        #region Overridden Methods
        public override string ToString() {
            // A null product leaves the label null, which string.Format prints as empty.
            string typeName = this.Product != null ? this.Product.Name : null;
            // Subclasses of Product are labelled by their runtime type name instead of the product
            // name.
            if (this.Product != null && this.Product.GetType().Name != "Product")
                typeName = this.Product.GetType().Name;
            // Converts the fraction to percent with two decimals, so 0.125 prints as 12.50.
            return string.Format("{0} : {1} x {2:F} (wt%)", typeName, this.Name, this.Concentration * 100);
        }
        #endregion
    }
}
