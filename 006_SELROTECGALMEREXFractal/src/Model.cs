using SELROTEC.GALMEREX.Fractal.Extensions;
using SELROTEC.GALMEREX.Fractal.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
namespace SELROTEC.GALMEREX.Fractal
{
    /// <summary>
    /// Base class for color formulation models which predict reflectance from ingredient concentrations.
    /// </summary>
    [DebuggerDisplay("{Product.ShortName} {GetType().Name} {Version} ({Count} ingredients)")]
    [DebuggerTypeProxy(typeof(Model.DebugView))]
    public abstract class Model : MarshalByRefObject, IStreamable, IIngredientProvider, IBaseIngredientProvider
    {
        #region construct
        /// <summary>
        /// Protected constructor assigns immutable members.
        /// </summary>
        /// <param name="instrument">Product instrument</param>
        /// <param name="saunderson">Product Saunderson corrections</param>
        /// <param name="product">Product container shared across models.</param>
        /// <param name="unit">Units describing mass balance of model. (default: <see cref="SELROTEC.GALMEREX.Fractal.Model.Units.Gravimetric"/>)</param>
        /// <param name="limitsRequired">List of required model limits</param>
        /// <param name="limitsPreferred">List of preferred model limits</param>
        protected Model(SpectrophotometerType instrument, GeometriesBase<Saunderson> saunderson, Product product, Units unit = Units.Gravimetric, List<Limits> limitsRequired = null, List<Limits> limitsPreferred = null)
        {
            if (instrument == null) throw new ArgumentNullException("instrument");
            if (saunderson == null) throw new ArgumentNullException("saunderson");
            if (product == null) throw new ArgumentNullException("product");

            // The Saunderson corrections are applied per instrument geometry, for example in
            // PredictBackgroundOnly, so both must share a structure.
            if (!saunderson.Is<Range>(instrument))
                throw new ArgumentException("Saunderson must have same structure as instrument.");

            // The product is assigned before AddModel so that the registration sees a model
            // already bound to its product.
            Product = product;
            product.AddModel(this);
            Unit = unit;
            Instrument = instrument;
            Saunderson = saunderson;
            LimitsRequired = limitsRequired ?? new List<Limits>();
            LimitsPreferred = limitsPreferred ?? new List<Limits>();

            //  ensure ratio-limits when no limit is specified
            if (LimitsRequired.Count == 0)
                LimitsRequired.Add(new Limits(Limit.RatioLimited, unit));
            if (LimitsPreferred.Count == 0)
                LimitsPreferred.Add(new Limits(Limit.RatioLimited, unit));
        }
        /// <summary>
        /// Protected constructor assigns immutable members including version.
        /// </summary>
        /// <param name="instrument">Product instrument</param>
        /// <param name="saunderson">Product Saunderson corrections</param>
        /// <param name="product">Product container shared across models.</param>
        /// <param name="version">Model version identifier within the product</param>
        /// <param name="unit">Units describing mass balance of model. (default: <see cref="SELROTEC.GALMEREX.Fractal.Model.Units.Gravimetric"/>)</param>
        /// <param name="limitsRequired">List of required model limits</param>
        /// <param name="limitsPreferred">List of preferred model limits</param>
        protected Model(SpectrophotometerType instrument, GeometriesBase<Saunderson> saunderson, Product product, int version, Units unit = Units.Gravimetric, List<Limits> limitsRequired = null, List<Limits> limitsPreferred = null)
        {
            if (instrument == null) throw new ArgumentNullException("instrument");
            if (saunderson == null) throw new ArgumentNullException("saunderson");
            if (product == null) throw new ArgumentNullException("product");

            if (!saunderson.Is<Range>(instrument))
                throw new ArgumentException("Saunderson must have same structure as instrument.");
            // The version is checked before the model is registered, so a clash leaves the product
            // untouched.
            if (product[version] != null)
                throw new ArgumentException("Product already contains specified version.");

            Product = product;
            product.AddModel(this, version);
            Unit = unit;
            Instrument = instrument;
            Saunderson = saunderson;
            LimitsRequired = limitsRequired ?? new List<Limits>();
            LimitsPreferred = limitsPreferred ?? new List<Limits>();

            //  ensure ratio-limits when no limit is specified
            if (LimitsRequired.Count == 0)
                LimitsRequired.Add(new Limits(Limit.RatioLimited, unit));
            if (LimitsPreferred.Count == 0)
                LimitsPreferred.Add(new Limits(Limit.RatioLimited, unit));
        }
        /// <summary>
        /// Internal constructor for derivitive models within the SELROTEC.GALMEREX.Fractal namespace not requiring limits.
        /// </summary>
        /// <param name="instrument">Product instrument</param>
        /// <param name="saunderson">Product Saunderson corrections</param>
        /// <param name="product">Product container shared across models.</param>
        /// <param name="unit">Units describing mass balance of model.</param>
        /// <param name="addModelToProduct">Whether or not constructor should add model to product.</param>
        internal Model(SpectrophotometerType instrument, GeometriesBase<Saunderson> saunderson, Product product, Units unit, bool addModelToProduct)
        {
            if (instrument == null) throw new ArgumentNullException("instrument");
            if (saunderson == null) throw new ArgumentNullException("saunderson");
            if (product == null) throw new ArgumentNullException("product");

            if (!saunderson.Is<Range>(instrument))
                throw new ArgumentException("Saunderson must have same structure as instrument.");

            Product = product;
            // Derivative models built internally can skip registration, so they stay out of the
            // product's model catalog.
            if (addModelToProduct)
                product.AddModel(this);
            Unit = unit;
            Instrument = instrument;
            Saunderson = saunderson;
            // This constructor takes no limits, so it always ends with exactly one ratio-limited
            // set in each list.
            LimitsRequired = new List<Limits>();
            LimitsPreferred = new List<Limits>();

            //  ensure ratio-limits when no limit is specified
            if (LimitsRequired.Count == 0)
                LimitsRequired.Add(new Limits(Limit.RatioLimited, unit));
            if (LimitsPreferred.Count == 0)
                LimitsPreferred.Add(new Limits(Limit.RatioLimited, unit));
        }
        #endregion

        #region base constructors
        /// <summary>
        /// Creates a <see cref="SELROTEC.GALMEREX.Fractal.Model"/> subset by successfully removing all ingredients.
        /// </summary>
        /// <returns>An empty model.</returns>
        public abstract Model CreateEmptyModel();

        /// <summary>
        /// Creates an interned ingredient selection holding those of the specified ingredients which are defined in this model.
        /// </summary>
        /// <param name="selection">The ingredient names to select.</param>
        /// <returns>The selected ingredients, or an empty selection if none were specified.</returns>
        public virtual Ingredients Create(params string[] selection)
        {
            try
            {
                // An empty selection returns an ordinary, non-interned, empty Ingredients object.
                if (selection.Length == 0)
                    return new Ingredients(Product, new string[0]);
                // The hash is the XOR of the names' hash codes. It does not depend on the order in
                // which names are given, so the same set in any order interns to the same
                // selection.
                int hash = 0;
                var list = new List<string>(selection.Length);
                foreach (string name in selection)
                {
                    // Names not defined in this model are silently dropped, not rejected.
                    if (_ingredients.ContainsKey(name))
                    {
                        list.Add(name);
                        hash ^= name.GetHashCode();
                    }
                }
                var result = new Ingredients(Product, hash, false, true, false, list.ToArray());
                // Interning through the product means equal selections share one instance.
                return Product.Intern(result);
            }
            catch (Exception exception)
            {
                // The null check runs only after a failure, so a null selection surfaces as
                // ArgumentNullException wrapping the original exception.
                if (selection == null) throw new ArgumentNullException("selection", exception);
                throw exception;
            }
        }
        #endregion

        #region Model versions and units
        /// <summary>
        /// Gets the measurement instrument for the model.
        /// </summary>
        public SpectrophotometerType Instrument { get; private set; }
        /// <summary>
        /// Gets the Saunderson corrections for the model.
        /// </summary>
        public GeometriesBase<Saunderson> Saunderson { get; private set; }

        /// <summary>
        /// Gets units describing the mass balance approach of the model.
        /// </summary>
        public Units Unit { get; protected set; }
        /// <summary>
        /// Gets a list of <see cref="SELROTEC.GALMEREX.Fractal.Limits"/> which a successful concentration prediction should be limited by.
        /// </summary>
        public List<Limits> LimitsRequired { get; private set; }
        /// <summary>
        /// Gets a list of <see cref="SELROTEC.GALMEREX.Fractal.Limits"/> which a successful concentration prediction should be limited by if possible.
        /// </summary>
        public List<Limits> LimitsPreferred { get; private set; }
        #endregion

        #region Model ingredients and association with product

        Dictionary<string, Coefficients>  _ingredients = new Dictionary<string, Coefficients>();

        string _baseIngredient;

        /// <summary>
        /// Get the ingredient product container.
        /// </summary>
        public Product Product { get; internal set; }

        /// <summary>
        /// Gets the model version in the product catalog.
        /// </summary>
        public int Version { get; internal set; }

        /// <summary>
        /// Sets or gets K[] and S[] corresponding to <see cref="SELROTEC.GALMEREX.Fractal.IngredientInfo.Name"/>.
        /// </summary>
        /// <param name="ingredientName">Ingredient name to locate.</param>
        /// <returns>K[] and S[] for the given ingredient, or <code>null</code> if not found.</returns>
        public Coefficients this[string ingredientName]
        {
            get
            {
                Coefficients ingredient;
                return _ingredients.TryGetValue(ingredientName, out ingredient) ? ingredient : null;
            }
            // The setter bypasses every check made by Add: product membership, duplicates,
            // instrument structure and ranges. It also never sets the base ingredient.
            set { _ingredients[ingredientName] = value; }
        }
        /// <summary>
        /// Adds the specified K and S spectral lookups for ingredient.
        /// The first ingredient added becomes the base ingredient unless one is already set.
        /// </summary>
        /// <param name="ingredient">Ingredient name</param>
        /// <param name="value">Coefficients</param>
        public void Add(string ingredient, Coefficients value)
        {
            if (ingredient == null)
                throw new ArgumentNullException("ingredient");
            if (value == null)
                throw new ArgumentNullException("value");
            if (!Product.Contains(ingredient))
                throw new ArgumentException("this.Product does not support ingredient " + ingredient);
            if (_ingredients.ContainsKey(ingredient))
                throw new ArgumentException("Ingredient is already defined in this model.");
            // The coefficients must match the instrument in structure and also, per geometry, in
            // wavelength range. The loop below checks the ranges one by one and reports the first
            // mismatch.
            if (!(value.K.Is<Range>(Instrument)))
                throw new ArgumentException("K values do not match instrument in this model.");
            if (!(value.S.Is<Range>(Instrument)))
                throw new ArgumentException("S values do not match instrument in this model.");

            foreach (var g in Instrument)
            {
                if (value.K[g.Key].Range != g.Value)
                    throw new ArgumentException("K[" + g.Key + "] wavelength range doesn't match model instrument: " + Instrument[g.Key]);
                if (value.S[g.Key].Range != g.Value)
                    throw new ArgumentException("S[" + g.Key + "] wavelength range doesn't match model instrument: " + Instrument[g.Key]);
            }

            // An ingredient enters the model only after every check has passed, so a failed Add
            // leaves the model unchanged.
            _ingredients.Add(ingredient, value);

            // Only the first successful Add sets the base ingredient. Later Adds never replace it,
            // and only the BaseIngredient setter can change it.
            _baseIngredient = _baseIngredient ?? ingredient; // preserve first set, which is often by constructor
        }

        /// <summary>
        /// Gets an enumerator over the ingredients and coefficient pairs in this Model.
        /// </summary>
        /// <returns>An <see cref="System.Collections.Generic.IEnumerator&lt;KeyValuePair&gt;"/> over all ingredients and coefficients in the current model.</returns>
        public IEnumerator<KeyValuePair<string, Coefficients>> GetEnumerator()
        {
            return _ingredients.GetEnumerator();
        }
        /// <summary>
        /// Removes all ingredient coefficient elements from the <see cref="SELROTEC.GALMEREX.Fractal.Model"/>.
        /// </summary>
        public void Clear()
        {
            _ingredients.Clear();
        }
        /// <summary>
        /// Gets the number of logical ingredients defined in the current model.
        /// </summary>
        public int Count { get { return _ingredients.Count; } }
        /// <summary>
        /// Attempts to remove the ingredient coefficients from the current model if present.
        /// </summary>
        /// <param name="name">Ingredient name to remove.</param>
        /// <returns>True when the specified ingredient was present and removed.</returns>
        public bool Remove(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            // The base ingredient is protected here, since the model relies on it as the backing
            // ingredient. Removing any other name is allowed.
            if (name == _baseIngredient)
                throw new ArgumentException("The base ingredient cannot be removed.");

            // Returns false when the name is absent rather than throwing.
            return _ingredients.ContainsKey(name) && _ingredients.Remove(name);
        }

        /// <summary>
        /// Retrieves information about the specified ingredient name from the product.
        /// </summary>
        /// <param name="ingredient">Ingredient name to lookup.</param>
        /// <returns>Ingredient definition.</returns>
        public IngredientInfo GetIngredient(string ingredient)
        {
            try
            {
                if (ingredient == null) throw new ArgumentNullException("ingredient");
                return Product.GetIngredient(ingredient);
            }
            catch (Exception exception)
            {
                // A failed lookup is reported as a missing ingredient only when the product does
                // not know the name. Other failures are rethrown as they are.
                if (!Product.Contains(ingredient))
                    throw new ArgumentException("This Model does not contain ingredient.", exception);
                throw exception;
            }
        }
        /// <summary>
        /// Returns the ingredient name for the specified ingredient number.
        /// </summary>
        /// <param name="ingredientNumber">Ingredient identifier.</param>
        /// <seealso cref="SELROTEC.GALMEREX.Fractal.Product.GetIngredientName"/>
        /// <returns>Ingredient name.</returns>
        public string GetIngredientName(int ingredientNumber)
        {
            // The number is resolved through the product. The name is accepted only if this model
            // also defines coefficients for it.
            var name = Product.GetIngredientName(ingredientNumber);
            if (_ingredients.ContainsKey(name))
                return name;
            throw new ArgumentException("Ingredient with the given number does not exist in this Ingredients", "ingredientNumber");
        }
        /// <summary>
        /// Gets the ingredients specification defined in the current model.
        /// </summary>
        public Ingredients Ingredients { get { return new Ingredients(Product, _ingredients.Keys.ToArray()); } }
        /// <summary>
        /// Test to see if any specified ingredients are defined in the model.
        /// </summary>
        /// <param name="anyIngredients">One or more ingredient names to test.</param>
        /// <returns>True when at least one of the specified ingredients are defined in this model.</returns>
        public bool Any(params string[] anyIngredients)
        {
            return anyIngredients.Any(c => _ingredients.ContainsKey(c));
        }
        /// <summary>
        /// Test to see <b>any</b> specified ingredients are defined in the model.
        /// </summary>
        /// <param name="anyIngredients">Some ingredients.</param>
        /// <returns>Whether any ingredients where found in this model.</returns>
        public bool Any(IEnumerable<string> anyIngredients)
        {
            return anyIngredients.Any(c => _ingredients.ContainsKey(c));
        }
        /// <summary>
        /// Tests for an exact match of specified ingredients in this model.
        /// </summary>
        /// <param name="ingredient">Ingredient name to test.</param>
        /// <returns>True when the specified ingredient name is defined in this model.</returns>
        public bool Contains(string ingredient)
        {
            if (ingredient == null)
                throw new ArgumentNullException("ingredient");
            return _ingredients.ContainsKey(ingredient);
        }
        /// <summary>
        /// Tests for an exact match of specified ingredients in this model.
        /// </summary>
        /// <param name="specifications">Specifications to test.</param>
        /// <returns>True when all of the ingredients in the given specifications are defined in this model.</returns>
        public bool Contains(IEnumerable<Toner> specifications)
        {
            try
            {
                foreach (var c in specifications)
                    if (!_ingredients.ContainsKey(c.Name))
                        return false;
                return true;
            }
            catch (Exception exception)
            {
                if (specifications == null) throw new ArgumentNullException("specifications", exception);
                throw exception;
            }
        }
        /// <summary>
        /// Tests for an exact match of specified ingredients in this model.
        /// </summary>
        /// <param name="specifications">Ingredient names to test.</param>
        /// <returns>True when all of the names in the given specifications are defined in this model.</returns>
        public bool Contains(IEnumerable<string> specifications)
        {
            try
            {
                foreach (var c in specifications)
                    if (!_ingredients.ContainsKey(c))
                        return false;
                return true;
            }
            catch (Exception exception)
            {
                if (specifications == null) throw new ArgumentNullException("specifications", exception);
                throw exception;
            }
        }
        /// <summary>
        /// Tests whether this Model has sufficient coefficients to predict the reflectance accurately for the given ingredients.
        /// </summary>
        /// <param name="reference">Mixture to test.</param>
        /// <returns>True when the entire specified mixture is supported by this model. Returns false if not.</returns>
        public bool Contains(Mixture reference)
        {
            try
            {
                // An empty mixture is always supported.
                if (reference.Count == 0)
                    return true;
                // This shortcut assumes the mixture's names are distinct. A model with fewer
                // ingredients than the mixture cannot hold them all.
                if (_ingredients.Count < reference.Count)
                    return false;
                foreach (var c in reference.Ingredients.GetIngredients())
                    if (!_ingredients.ContainsKey(c))
                        return false;
                return true;
            }
            catch (Exception exception)
            {
                if (reference == null) throw new ArgumentNullException("reference", exception);
                throw exception;
            }
        }
        /// <summary>
        /// This is a lookup without a null result and without the indexer's public surface, for use
        /// inside this assembly.
        /// </summary>
        internal bool TryGetValue(string name, out Coefficients ingredient)
        {
            return _ingredients.TryGetValue(name, out ingredient);
        }
        #endregion

        #region Limits
        /// <summary>
        /// Gets the required search space limit upon the specified ingredient quantity from the first required limits,
        /// defaulting to ratio-limits otherwise.
        /// </summary>
        /// <param name="ingredient">Ingredient name to lookup.</param>
        /// <returns>Minimum and maximum limits for the specified ingredient.</returns>
        public Limit LimitRequired(string ingredient)
        {
            Limit result;
            // Only the first required limit set is consulted. An ingredient it does not list falls
            // back to ratio limits.
            if (LimitsRequired.Count > 0 && LimitsRequired[0] != null && LimitsRequired[0].TryGetValue(ingredient, out result))
                return result;
            return Limit.RatioLimited;
        }
        /// <summary>
        /// Gets the preferred search space limit upon the specified ingredient quantity from the first preferred limits,
        /// defaulting to ratio-limits otherwise.
        /// </summary>
        /// <param name="ingredient">Ingredient name to lookup.</param>
        /// <returns>Minimum and maximum limits for the specified ingredient.</returns>
        public Limit LimitPreferred(string ingredient)
        {
            Limit result;
            if (LimitsPreferred.Count > 0 && LimitsPreferred[0] != null && LimitsPreferred[0].TryGetValue(ingredient, out result))
                return result;
            return Limit.RatioLimited;
        }
        /// <summary>
        /// Gets the widest required search space limit upon the specified ingredient quantity over all required
        /// limits the given mixture conforms to, defaulting to ratio-limits otherwise.
        /// </summary>
        /// <param name="ingredient">Ingredient name to lookup.</param>
        /// <param name="mixture">Mixture to test.</param>
        /// <returns>Minimum and maximum limits for the specified ingredient.</returns>
        public Limit LimitRequired(string ingredient, Mixture mixture)
        {
            try
            {
                // Only limit sets that the mixture conforms to, at a tolerance of 0, take part.
                // The widest range across them is returned.
                return limit(ingredient, mixture.GetConformings(LimitsRequired, 0d));
            }
            catch (Exception exception)
            {
                if (mixture == null) throw new ArgumentNullException("mixture", exception);
                throw exception;
            }
        }
        /// <summary>
        /// Gets the widest preferred search space limit upon the specified ingredient quantity over all preferred
        /// limits the given mixture conforms to, defaulting to ratio-limits otherwise.
        /// </summary>
        /// <param name="ingredient">Ingredient name to lookup.</param>
        /// <param name="mixture">Mixture to test.</param>
        /// <returns>Minimum and maximum limits for the specified ingredient.</returns>
        public Limit LimitPreferred(string ingredient, Mixture mixture)
        {
            try
            {
                return limit(ingredient, mixture.GetConformings(LimitsPreferred, 0d));
            }
            catch (Exception exception)
            {
                if (mixture == null) throw new ArgumentNullException("mixture", exception);
                throw exception;
            }
        }

        /// <summary>
        /// Gets the widest limit for the specified ingredient over the given limits.
        /// </summary>
        /// <param name="ingredient">Ingredient name to locate.</param>
        /// <param name="spaces">Collection of limits which apply.</param>
        /// <returns>Limit objects describing minimum and maximum allowable mass ratios for the specified ingredient.</returns>
        private Limit limit(string ingredient, IEnumerable<Limits> spaces)
        {
            try
            {
                // The widest range is the smallest lower bound and the largest upper bound across
                // all non-null sets. For example, 0.1 to 0.5 and 0.2 to 0.8 give 0.1 to 0.8. The
                // bounds start at opposite infinities, so the first set always replaces them.
                var min = double.PositiveInfinity;
                var max = double.NegativeInfinity;
                var any = false;
                foreach (Limits limits in spaces)
                {
                    if (limits != null)
                    {
                        var limit = limits[ingredient];
                        if (min > limit.Lower)
                            min = limit.Lower;
                        if (max < limit.Upper)
                            max = limit.Upper;
                        any = true;
                    }
                }
                // When there are no sets, or every set is null, the result is ratio limits and not
                // the infinite starting bounds.
                if (any)
                    return new Limit(min, max);
                return Limit.RatioLimited;
            }
            catch (Exception exception)
            {
                if (spaces == null) throw new ArgumentNullException("spaces", exception);
                if (ingredient == null) throw new ArgumentNullException("ingredient", exception);
                throw exception;
            }
        }
        #endregion
        #region Ingredient Type Rounding
        /// <summary>
        /// Gets all of the ingredients which are active in this model.
        /// </summary>
        /// <returns>An enumeration of ingredient names.</returns>
        public IEnumerable<string> GetIngredients()
        {
            // Null names are skipped.
            foreach (string name in _ingredients.Keys)
                if (name != null)
                    yield return name;
        }
        /// <summary>
        /// Gets names of ingredients matching or not matching (inverted) the specified type.
        /// </summary>
        /// <param name="match">Whether to return matching types (otherwise, don't match)</param>
        /// <param name="types">Types to match</param>
        /// <returns>An enumeration of ingredient names.</returns>
        public IEnumerable<string> GetIngredients(bool match, IngredientType types)
        {
            return Product.GetIngredients(_ingredients.Keys, match, types);
        }
        /// <summary>
        /// Gets names of ingredients matching or not matching (inverted) the specified group(s).
        /// </summary>
        /// <param name="match">Whether to return matching names (otherwise, don't match)</param>
        /// <param name="groups">Any single or multiple group matches results.</param>
        /// <returns>An enumeration of ingredient names.</returns>
        public IEnumerable<string> GetIngredients(bool match, params ColorGroup[] groups)
        {
            return Product.GetIngredients(_ingredients.Keys, match, groups);
        }
        /// <summary>
        /// Gets names of ingredients matching or not matching (inverted) the specified types && specified group(s).
        /// </summary>
        /// <param name="matchTypes">Whether to return matching types (otherwise, don't match)</param>
        /// <param name="types">Types to match</param>
        /// <param name="matchGroups">Whether to match groups (otherwise, don't match)</param>
        /// <param name="groups">Any single or multiple group matches results.</param>
        /// <returns>An enumeration of ingredient names.</returns>
        public IEnumerable<string> GetIngredients(bool matchTypes, IngredientType types, bool matchGroups, params ColorGroup[] groups)
        {
            return Product.GetIngredients(_ingredients.Keys, matchTypes, types, matchGroups, groups);
        }
        /// <summary>
        /// Gets ingredients matching or not matching (inverted) the specified types && specified group(s).
        /// </summary>
        /// <param name="typesIncluded">The ingredient types which may be included in the results.</param>
        /// <param name="typesExcluded">The ingredient types which must be excluded from the results.</param>
        /// <param name="groupsIncluded">Color groups to include.</param>
        /// <param name="groupsExcluded">Color groups to exclude.</param>
        /// <returns>An enumeration of ingredient names.</returns>
        public IEnumerable<string> GetIngredients(IngredientType typesIncluded, IngredientType typesExcluded,
            IEnumerable<ColorGroup> groupsIncluded = null, IEnumerable<ColorGroup> groupsExcluded = null)
        {
            return Product.GetIngredients(_ingredients.Keys, typesIncluded, typesExcluded, groupsIncluded, groupsExcluded);
        }
        #endregion

        #region Properties, Predictions & Projections
        /// <summary>
        /// Groups up the color groups for all ingredients and returns a count for each color group.
        /// </summary>
        /// <returns>Count of each color group.</returns>
        public IDictionary<ColorGroup, int> GetColorGroups()
        {
            var dictionary = new Dictionary<ColorGroup, int>();
            foreach (var pair in _ingredients)
            {
                if (pair.Key != null)
                {
                    // The group comes from the product's ingredient definition, not from the
                    // coefficients. The count is the number of model ingredients in each group.
                    var group = Product.GetIngredient(pair.Key).Group;
                    int count;
                    if (dictionary.TryGetValue(group, out count))
                        dictionary[group]++;
                    else
                        dictionary.Add(group, 1);
                }
            }
            return dictionary;
        }
        /// <summary>
        /// Creates a copy of this model without using an ingredient selection.
        /// </summary>
        /// <returns>A copy of the current object.</returns>
        public Model CreateSubset()
        {
            // MemberwiseClone shares everything except the dictionary. The instrument, Saunderson
            // corrections, product and both limit lists are the same instances as in this model.
            // The coefficient objects are shared as well. Only the name-to-coefficient map is
            // independent.
            Model model = (Model)MemberwiseClone();
            // deeper copy ingredients keys
            model._ingredients = new Dictionary<string, Coefficients>(_ingredients);
            return model;
        }
        /// <summary>
        /// Creates a copy of this model, using only named ingredients which currently exist in the current model.
        /// </summary>
        /// <param name="ingredients">Ingredient names to be applied to the new subset.</param>
        /// <param name="baseIngredient">Optional base ingredient (otherwise, preserves present).</param>
        /// <returns>A copy of the current object including only the specified ingredients.</returns>
        public Model CreateSubset(IEnumerable<string> ingredients, string baseIngredient = null)
        {
            try
            {
                Model model = (Model)MemberwiseClone();
                // The subset starts empty. The base ingredient name is inherited through the
                // clone, so the Adds below do not replace it.
                model._ingredients = new Dictionary<string, Coefficients>();
                Coefficients coefficients;
                // Each ingredient goes through Add and is validated again. Names that are null or
                // not in this model are skipped without error.
                foreach (var ingredient in ingredients)
                    if (ingredient != null && _ingredients.TryGetValue(ingredient, out coefficients)) // don't allow NULL ingredients
                        model.Add(ingredient, coefficients);
                // An explicit base ingredient wins over the current one. The base is reassigned
                // only if the subset actually contains that name.
                var baseName = baseIngredient ?? _baseIngredient;
                if (model.Contains(baseName))
                    model.BaseIngredient = baseName;
                return model;
            }
            catch (Exception exception)
            {
                if (ingredients == null) throw new ArgumentNullException("ingredients", exception);
                throw exception;
            }
        }
        /// <summary>
        /// Test if the specified ranged geometries match the instrument of this model.
        /// </summary>
        /// <param name="ranged">Range objects to verify Instrument precalibrated bands against.</param>
        /// <returns>True when the ranged geometries are supported by this model.</returns>
        public bool Supports(GeometriesBase<IRanged> ranged)
        {
            try
            {
                // The structures must match before the per-geometry range comparison below can
                // index ranged.
                if (!Instrument.Is<IRanged>(ranged))
                    return false;
                foreach (var pair in Instrument.GetMatching<IRanged>(ranged))
                    if (ranged[pair].Range != Instrument[pair])
                        return false;
                return true;
            }
            catch (Exception exception)
            {
                if (ranged == null) throw new ArgumentNullException("ranged", exception);
                throw exception;
            }
        }
        /// <summary>
        /// Test if the specified mixture composition is supported by this model.
        /// </summary>
        /// <param name="ingredients">Mixture described by ingredients.</param>
        /// <returns>True when the mixture composition is supported by this model.</returns>
        public bool Supports(Ingredients ingredients)
        {
            try
            {
                // Ingredients missing from the model are tolerated unless the product classes them
                // as coloured. Only a missing coloured ingredient makes the mixture unsupported.
                for (var x = 0; x < ingredients.Count; x++)
                {
                    if (!_ingredients.ContainsKey(ingredients[x]))
                        if (Product.ingredients[ingredients[x]].Type.IsColored())
                            return false;
                }
                return true;
            }
            catch (Exception exception)
            {
                if (ingredients == null) throw new ArgumentNullException("ingredients", exception);
                throw;
            }
        }

        /// <summary>
        /// This returns only the scalar partial sensitivity per ingredient and geometry. It
        /// discards the Lab slopes that SensitivityEx keeps.
        /// </summary>
        public SensitivityResults Sensitivity(Mixture mixture, CMF weights, GeometriesBase<LCHweights> w = null, GeometriesBase<R> background = null, float? thickness = null)
        {
            SensitivityResultsEx ex = SensitivityEx(mixture, weights, w, background, thickness);

            Geometries<SortedList<string, double>> PartialSensitivity = new Geometries<SortedList<string, double>>();
            foreach (var list in ex.PartialSensitivity)
            {
                PartialSensitivity.Add(list.Key, new SortedList<string, double>());
                foreach (var kvp in list.Value)
                    PartialSensitivity[list.Key].Add(kvp.Key, (double)kvp.Value.Key);
            }

            return new SensitivityResults(PartialSensitivity, ex.OverallSensitivity, ex.OverallCorrectability);
        }

        public SensitivityResultsEx SensitivityEx(Mixture mixture, CMF weights, GeometriesBase<LCHweights> w = null, GeometriesBase<R> background = null, float? thickness = null)
        {
            if (weights == null) throw new ArgumentNullException("weights");

            // w supplies per-geometry LCh weights, so it must share the instrument's structure to
            // be indexed by every geometry of the prediction.
            if (w != null && !w.Is<Range>(Instrument))
                throw new ArgumentException("When specified, w must have same structure as this.Instrument.");

            // epsilon for calculating partial derivatives
            const double e = 0.00001;

            var partialSensitivity = new Geometries<SortedList<string, KeyValuePair<double, Compair<Lab>>>>();
            var overallSensitivity = new Geometries<double>();
            var overallCorrectibility = new Geometries<double>();

            // The unperturbed reflectance is the reference for every difference below. When it is
            // null, no geometry is filled and all three result sets come back empty.
            GeometriesBase<R> refl = this.Predict(mixture, background, thickness);

            if (refl != null)
            {
                // There is one perturbed prediction per ingredient, keyed by name with ordinal
                // comparison. The geometry loop therefore looks each one up by name rather than by
                // position, and its ingredient order need not match this loop's order.
                var parts = new SortedList<string, GeometriesBase<R>>(StringComparer.Ordinal);
                foreach (string ingredient in mixture.Ingredients.GetIngredients())
                {
                    // Only this ingredient is raised by e. Every other ingredient keeps its
                    // concentration, so each prediction isolates one partial derivative.
                    Mixture m = mixture + (mixture.Ingredients.Product[ingredient, e]);
                    GeometriesBase<R> r = this.Predict(m, background, thickness);
                    parts.Add(ingredient, r);
                }

                double invD65 = 1;
                double invC2 = 1;
                double invC1 = 1;

                foreach (var kvp in refl)
                {
                    Geometry geometry = kvp.Key;

                    XYZ xyzR = kvp.Value.XYZ(geometry, weights);
                    
                    Lab labR = xyzR.Lab;
                    LCh lchR = labR.LCh;

                    XYZ refWhite = weights.White;

                    // This is the derivative of the CIELAB function f(t) = t^(1/3) with respect to
                    // X, scaled by the white point. Above the standard CIELAB threshold 0.008856
                    // the slope is (1/3)·(X/Xn)^(-2/3)/Xn. Below it, the linear segment 7.787·t +
                    // 16/116 applies, so the slope is the constant 7.787/Xn. The next two lines do
                    // the same for Y and Z. Keep all three in step, because f_XYZ takes its rows
                    // from them.
                    double deltaSR = xyzR.X / refWhite.X > 0.008856451679035631 ? Math.Pow(xyzR.X / refWhite.X, -2.0 / 3.0) / (3 * refWhite.X) : 7.787037037037037 / refWhite.X;
                    double deltaTR = xyzR.Y / refWhite.Y > 0.008856451679035631 ? Math.Pow(xyzR.Y / refWhite.Y, -2.0 / 3.0) / (3 * refWhite.Y) : 7.787037037037037 / refWhite.Y;
                    double deltaUR = xyzR.Z / refWhite.Z > 0.008856451679035631 ? Math.Pow(xyzR.Z / refWhite.Z, -2.0 / 3.0) / (3 * refWhite.Z) : 7.787037037037037 / refWhite.Z;

                    // Without w, the three reciprocal weights stay at 1 for every geometry, so the
                    // differences are unweighted LCh. With w, they are recomputed per geometry
                    // from that geometry's weights and the CMC scaling of the base colour.
                    if (w != null)
                    {
                        CmcScaling lchScale = new CmcScaling(labR.L, labR.a, labR.b, lchR.C);
                        LCHweights lchWeight = w[geometry];
                        invD65 = 1 / (lchWeight.l * lchScale.Sl);
                        invC2 = 1 / (lchWeight.c * lchScale.Sc);
                        invC1 = 1 / (lchWeight.h * lchScale.Sh);
                    }

                    // i is the column in DcmcPerturbation, so it must advance once per ingredient.
                    // The enumeration must yield exactly mixture.Count names, or the matrix width
                    // and the columns fall out of step.
                    int i = 0;
                    Matrix DcmcPerturbation = new Matrix(3, mixture.Count);
                    partialSensitivity.Add(geometry, new SortedList<string, KeyValuePair<double, Compair<Lab>>>(StringComparer.Ordinal));
                    foreach (string ingredient in mixture.Ingredients.GetIngredients(IngredientType.Component))
                    {
                        XYZ xyz_i = parts[ingredient][geometry].XYZ(geometry, weights);
                        Lab lab_i = xyz_i.Lab;

                        // The LCh difference divided by e is the finite-difference slope of
                        // lightness, chroma and hue for this ingredient.
                        Compair<LCh> lchD = (lab_i.LCh - lchR) / e;

                        // The partial sensitivity is the weighted Euclidean norm of the LCh
                        // slopes. Both the weights and the differences come from the base colour.
                        double dChi = Math.Sqrt(
                          Faster.Sqr(lchD.d0 * invD65) +
                          Faster.Sqr(lchD.d1 * invC2) +
                          Faster.Sqr(lchD.d2 * invC1));

                        // The raw Lab slope is stored alongside the weighted norm for callers of
                        // SensitivityEx. Sensitivity keeps only the norm.
                        partialSensitivity[geometry].Add(ingredient, new KeyValuePair<double, Compair<Lab>>(dChi, (lab_i - labR) / e));

                        // The XYZ slopes fill this ingredient's column. They are converted to
                        // weighted LCh later through the Jacobians, not through the direct LCh
                        // difference above.
                        Compair<XYZ> xyzD = (xyz_i - xyzR) / e;
                        DcmcPerturbation[0, i] = xyzD.d0;
                        DcmcPerturbation[1, i] = xyzD.d1;
                        DcmcPerturbation[2, i] = xyzD.d2;

                        ++i;
                    }

                    // This is the Jacobian of CIELAB with respect to the f values, chained with
                    // the slopes above. L* = 116·fY − 16, a* = 500·(fX − fY) and b* = 200·(fY −
                    // fZ), which gives the rows (0, 116, 0), (500, −500, 0) and (0, 200, −200).
                    // Multiplying by the XYZ perturbation columns gives dL*, da* and db* per unit
                    // concentration.
                    Matrix f_XYZ = new Matrix(new double[][] {
                          new double[] { 0, 116*deltaTR, 0},
                          new double[] { 500*deltaSR, -500*deltaTR, 0},
                          new double[] { 0, 200*deltaTR, -200*deltaUR}
                        });

                    // p means prime
                    Matrix f_XYZp = new Matrix(new double[][] {
                          new double[] { 1, 0, 0},
                          new double[] { 0, Math.Cos(lchR.h * (Math.PI / 180)), Math.Sin(lchR.h * (Math.PI / 180)) },
                          new double[] { 0, -Math.Sin(lchR.h * (Math.PI / 180)), Math.Cos(lchR.h * (Math.PI / 180)) }
                        });

                    // This is a 3×n matrix in which each column is the weighted (L, C, H) change
                    // per unit of one ingredient. The diagonal holds the reciprocal CMC weights,
                    // or 1 when w was not given. Its singular values measure how far colour moves
                    // per unit change in recipe, in the worst and the best direction.
                    Matrix term = Matrix.CreateDiagonal(new double[] { invD65, invC2, invC1 }) * (f_XYZp * f_XYZ) * DcmcPerturbation;

                    Matrix eigenvectors;
                    Vector im;
                    Vector re;

                    (term.Transposed() * term).EigenvalueDecomposition(out eigenvectors, out re, out im);

                    // The largest eigenvalue belongs to the recipe direction with the greatest
                    // colour change. Its square root is stored as the overall sensitivity.
                    double max = re.Max();

                    // Correctability is the smallest non-negligible eigenvalue. Values at or below
                    // 1e-10 are treated as null directions, which always exist when there are more
                    // than three ingredients, since term has only three rows. With an empty
                    // mixture the result is 0. If every eigenvalue is negligible, min stays at
                    // positive infinity.
                    double min = mixture.Count == 0 ? 0 : double.PositiveInfinity;
                    for (int j = 0; j < mixture.Count; ++j)
                        if (re[j] > 1e-10 && re[j] < min)
                            min = re[j];

                    overallSensitivity.Add(geometry, Math.Sqrt(max));
                    overallCorrectibility.Add(geometry, Math.Sqrt(min));
                }
            }
            // The results are rebuilt through the instrument so they carry its geometry structure,
            // even when refl was null and the sets are empty.
            return new SensitivityResultsEx(Instrument.ReCreate(partialSensitivity), Instrument.ReCreate(overallSensitivity), Instrument.ReCreate(overallCorrectibility));
        }
        #endregion

        #region other model properties
        /// <summary>
        /// Gets or sets the name of the base (backing) ingredient.
        /// </summary>
        public string BaseIngredient
        {
            get { return _baseIngredient; }
            set
            {
                // A null or unknown name is rejected, so the base ingredient is always one of the
                // model's ingredients when set through this property.
                if (value == null)
                    throw new ArgumentNullException();
                if (!_ingredients.ContainsKey(value))
                    throw new ArgumentException("New base ingredient must exist within this model.");
                _baseIngredient = value;
            }
        }
        #endregion

        #region Common Predictions
        /// <summary>
        /// Predicts the reflectance for an ingredient composition.  A derived model can either overload <see cref="SELROTEC.GALMEREX.Fractal.Model.Predict(Geometries&lt;R&gt;, Geometries&lt;Spectrum&gt;, Geometries&lt;Spectrum&gt;, Ingredients, Concentrations, GeometriesBase&lt;R&gt;, Nullable&lt;float&gt;)"/> or this method to modify the result.
        /// </summary>
        /// <param name="ingredients">Ingredient names</param>
        /// <param name="concentrations">Ingredient concentrations</param>
        /// <param name="background">Background coefficient to apply to base ingredient</param>
        /// <param name="thickness">Optional arbitrary thickness</param>
        /// <returns>Predicted reflectance curve for the given ingredient ingredients at each geometry.</returns>
        protected abstract GeometriesBase<R> Predict(Ingredients ingredients, Concentrations concentrations, GeometriesBase<R> background = null, float? thickness = null);

        /// <summary>
        /// Override in derived clases and predict the reflectance for an ingredient composition.
        /// </summary>
        /// <param name="result">Where results are to be stored</param>
        /// <param name="K">Absorption spectra to work with in the prediction</param>
        /// <param name="S">Scattering spectra to work with in the prediction</param>
        /// <param name="ingredients">Ingredient ingredient names</param>
        /// <param name="concentrations">Ingredient concentrations</param>
        /// <param name="background">Background reflectance</param>
        /// <param name="thickness">Thickness of the layer to be predicted.</param>
        protected abstract void Predict(Geometries<R> result, Geometries<Spectrum> K, Geometries<Spectrum> S, Ingredients ingredients, Concentrations concentrations, GeometriesBase<R> background = null, float? thickness = null);

        /// <summary>
        /// Predict the reflectance curve for the given ingredients, ingredient concentrations and a specific lookup.
        /// </summary>
        /// <param name="ingredients">Ingredient names</param>
        /// <param name="concentrations">Ingredient concentrations</param>
        /// <param name="geometry">Geometry</param>
        /// <param name="wavelength">Wavelength</param>
        /// <param name="background">Background coefficient to apply to base ingredient</param>
        /// <param name="thickness">Optional arbitrary thickness</param>
        /// <returns>Predicted reflectance curve value</returns>
        protected abstract double Predict(Ingredients ingredients, Concentrations concentrations, Geometry geometry, int wavelength, double? background = null, float? thickness = null);

        /// <summary>
        /// Predict the concentration gradient relationships around the specified ingredients, ingredient concentrations and thickness.
        /// </summary>
        /// <param name="ingredients">Ingredient names</param>
        /// <param name="concentrations">Ingredient concentrations</param>
        /// <param name="background">Background reflectance</param>
        /// <param name="thickness">Optional arbitrary thickness</param>
        /// <returns>Concentration gradient relationships for each ingredient.</returns>
        protected abstract SortedList<string, GeometriesBase<Spectrum>> PredictGradient(Ingredients ingredients, Concentrations concentrations, GeometriesBase<R> background = null, float? thickness = null);

        /// <summary>
        /// Predict the concentration gradient relationships around the specified ingredients, ingredient concentrations and thickness for the given geometry and wavelength.
        /// </summary>
        /// <param name="ingredients">Ingredient names</param>
        /// <param name="concentrations">Ingredient concentrations</param>
        /// <param name="geometry">Geometry</param>
        /// <param name="wavelength">Wavelength</param>
        /// <param name="background">Background reflectance</param>
        /// <param name="thickness">Optional arbitrary thickness</param>
        /// <returns>Concentration gradient relationships at the specified geometry and wavelength.</returns>
        protected abstract SortedList<string, double> PredictGradient(Ingredients ingredients, Concentrations concentrations, Geometry geometry, int wavelength, GeometriesBase<R> background = null, float? thickness = null);

        /// <summary>
        /// Predicts the surface reflectance of an unseen mixture by combining a specified background and the seen components contained in this model.
        /// </summary>
        /// <param name="mixture">Ingredient composition</param>
        /// <param name="background">Surface reflectance corrected for <see cref="SELROTEC.GALMEREX.Fractal.Model.Saunderson"/>{<see cref="SELROTEC.GALMEREX.Fractal.Saunderson"/>}</param>
        /// <param name="thickness">Optional thickness for partial predictions so supported by this model.</param>
        /// <returns>Predicted reflectance curve for the given ingredient mixture at each geometry.</returns>
        public GeometriesBase<R> Predict(Mixture mixture, GeometriesBase<R> background = null, float? thickness = null)
        {
            return Predict(mixture.Ingredients, mixture.Values, background, thickness);
        }
        /// <summary>
        /// Predicts the surface reflectance of an unseen mixture by combining a specified background and the seen components contained in this model.
        /// </summary>
        /// <param name="result">Where results are to be stored</param>
        /// <param name="K">Absorption spectra to work with in the prediction</param>
        /// <param name="S">Scattering spectra to work with in the prediction</param>
        /// <param name="mixture">Ingredient concentration by volume fraction.</param>
        /// <param name="background">Saunderson corrected reflectance</param>
        /// <param name="thickness">Optional thickness for partial predictions so supported by this model.</param>
        public void Predict(Geometries<R> result, Geometries<Spectrum> K, Geometries<Spectrum> S, Mixture mixture, GeometriesBase<R> background = null, float? thickness = null)
        {
            Predict(result, K, S, mixture.Ingredients, mixture.Values, background, thickness);
        }
        /// <summary>
        /// Predict the reflectance curve for the given mixture and lookup.
        /// </summary>
        /// <param name="mixture">Ingredient concentration by volume fraction.</param>
        /// <param name="geometry">Geometry</param>
        /// <param name="wavelength">Wavelength</param>
        /// <param name="background">Background coefficient to apply to base ingredient</param>
        /// <param name="thickness">Optional arbitrary thickness</param>
        /// <returns>Predicted reflectance curve value</returns>
        public double Predict(Mixture mixture, Geometry geometry, int wavelength, double? background = null, float? thickness = null)
        {
            return Predict(mixture.Ingredients, mixture.Values, geometry, wavelength, background, thickness);
        }
        /// <summary>
        /// Predict the concentration gradient relationships for the given ingredient composition.
        /// </summary>
        /// <param name="mixture">Ingredient concentration by volume fraction.</param>
        /// <param name="background">Saunderson corrected reflectance</param>
        /// <param name="thickness">Optional arbitrary thickness</param>
        /// <returns>Concentration gradients (ingredient->geometry->wavelen->value)</returns>
        public SortedList<string, GeometriesBase<Spectrum>> PredictGradient(Mixture mixture, GeometriesBase<R> background = null, float? thickness = null)
        {
            return PredictGradient(mixture.Ingredients, mixture.Values, background, thickness);
        }
        /// <summary>
        /// Predict the concentration gradient relationships around the specified ingredients, ingredient concentrations and thickness for the given geometry and wavelength.
        /// </summary>
        /// <param name="mixture">Ingredient concentration by volume fraction.</param>
        /// <param name="geometry">Geometry</param>
        /// <param name="wavelength">Wavelength</param>
        /// <param name="background">Optional Saunderson corrected reflectance</param>
        /// <param name="thickness">Optional arbitrary thickness</param>
        /// <returns>Concentration gradient relationships at the specified geometry and wavelength.</returns>
        public SortedList<string, double> PredictGradient(Mixture mixture, Geometry geometry, int wavelength, GeometriesBase<R> background = null, float? thickness = null)
        {
            return PredictGradient(mixture.Ingredients, mixture.Values, geometry, wavelength, background, thickness);
        }
        #endregion
        #region Optional Predictions
        /// <summary>
        /// Gets whether this model can predict Saunderson corrected spectra (perform PredictInverse).
        /// </summary>
        public virtual bool CanPredictInverse { get { return false; } }
        /// <summary>
        /// When supported, predict a spectral curve as it would have been measured over the given Saunderson corrected reflectance spectral curve.
        /// </summary>
        /// <param name="reflectance">Saunderson corrected surface reflectance spectral curves</param>
        /// <param name="background">Surface reflectance corrected for <see cref="SELROTEC.GALMEREX.Fractal.Model.Saunderson"/>{<see cref="SELROTEC.GALMEREX.Fractal.Saunderson"/>}</param>
        /// <returns>Predicted spectral curves which would give the specified measurement.</returns>
        public virtual GeometriesBase<Spectrum> PredictInverse(GeometriesBase<R> reflectance, GeometriesBase<R> background = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets whether this model can predict transmittance corrected spectra (PredictTransmittance).
        /// </summary>
        public virtual bool CanPredictTransmittance { get { return false; } }
        /// <summary>
        /// When supported, predict the transmittance of the specified mixture.
        /// </summary>
        /// <param name="mixture">Ingredient composition</param>
        /// <param name="thickness">Optional thickness</param>
        /// <returns>Transmittance spectral curves for each geometry.</returns>
        public virtual GeometriesBase<Spectrum> PredictTransmittance(Mixture mixture, float? thickness = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets whether this model can predict hiding thickness.
        /// </summary>
        public virtual bool CanPredictHidingThickness { get { return false; } }
        /// <summary>
        /// Predict the hiding thickness for the given mixture, averaging the color difference over the given color matching functions.
        /// </summary>
        /// <param name="mixture">Ingredient composition</param>
        /// <param name="limit">Limit</param>
        /// <param name="criterion">Hiding criterion</param>
        /// <param name="target">Optional target difference between reflectances (default: 1)</param>
        /// <param name="timeout">Optional timeout prevents long computations when target is too strict for a given ingredient set.</param>
        /// <param name="cmfs">Color matching functions used to average result.</param>
        /// <returns>Film thickness expressed as a positive real number.</returns>
        public double PredictHidingThickness(Mixture mixture, Limit limit, HidingCriterion criterion, double target = 1, TimeSpan? timeout = null, params CMF[] cmfs)
        {
            // The colour difference is averaged over the given colour matching functions.
            // Enumerable.Average throws InvalidOperationException on an empty sequence, so at
            // least one CMF is needed whenever the error function is evaluated.
            return PredictHidingThickness(mixture, (R1, R2) => cmfs.Average(cmf => Instrument.Wade.Value.Calculate(R1.XYZ(cmf), R2.XYZ(cmf))),
              limit, criterion, target, timeout);
        }

        /// <summary>
        /// When supported, predict the thickness required to hide the specified mixture.
        /// </summary>
        /// <param name="mixture">Ingredient composition</param>
        /// <param name="error">Function which describes error between to reflectance curves.</param>
        /// <param name="limit">Limit</param>
        /// <param name="criterion">Hiding criterion</param>
        /// <param name="target">Optional target difference between reflectances (default: 1)</param>
        /// <param name="timeout">Optional timeout prevents long computations when target is too strict for a given ingredient set.</param>
        /// <returns>Film thickness expressed as a positive real number.</returns>
        public virtual double PredictHidingThickness(Mixture mixture, Func<GeometriesBase<R>, GeometriesBase<R>, double> error,
          Limit limit, HidingCriterion criterion, double target = 1, TimeSpan? timeout = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets whether this model has been trained to predict coarseness of bicomponents.
        /// </summary>
        public virtual bool CanPredictCoarseness { get { return false; } }
        /// <summary>
        /// Predicts the level of coarseness for two or more components of paint.
        /// </summary>
        /// <param name="mixture">Ingredients</param>
        /// <param name="background">Background</param>
        /// <param name="thickness">Optional partial film thickness</param>
        /// <returns>Coarseness predictions</returns>
        public virtual double PredictCoarseness(Mixture mixture, GeometriesBase<R> background = null, float? thickness = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets whether this model has been trained to predict coarseness of diffuse light falling over the specified geometry.
        /// </summary>
        public virtual bool CanPredictDiffuseCoarseness { get { return false; } }
        /// <summary>
        /// Predicts the level of diffuse coarseness for two or more components of paint across all geometries in the model.
        /// </summary>
        /// <param name="mixture">Ingredients</param>
        /// <param name="background">Background</param>
        /// <param name="thickness">Optional partial film thickness</param>
        /// <returns>Diffuse coarseness predictions for each geometry.</returns>
        public virtual GeometriesBase<double> PredictDiffuseCoarseness(Mixture mixture, GeometriesBase<R> background = null, float? thickness = null)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Gets whether this model has been trained to predict glint and glitter of directional light falling over the specified geometry.
        /// </summary>
        public virtual bool CanPredictGlintImpressions { get { return false; } }
        /// <summary>
        /// Predict the level of glint impressions observed as specular, glint and glitter.
        /// </summary>
        /// <param name="mixture">Ingredient composition.</param>
        /// <param name="background">Background</param>
        /// <param name="thickness">Optional partial film thickness</param>
        /// <returns>Glint impression predictions</returns>
        public virtual GeometriesBase<double> PredictGlintImpressions(Mixture mixture, GeometriesBase<R> background = null, float? thickness = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets whether this model is capable to building a color for a formula pseudo sub-set.
        /// </summary>
        public virtual bool CanCreatePseudoSubset { get { return false; } }
        /// <summary>
        /// When supported, returns an instance of <see cref="SELROTEC.GALMEREX.Fractal.Model"/> with a subset of the current model and a pseudo ingredient built from the samples.
        /// </summary>
        /// <param name="prefix">Ingredient name prefix, which provides the name for the pseudo ingredient</param>
        /// <param name="samples">Sample mixtures and their reflectances</param>
        /// <param name="background">Optional background</param>
        /// <param name="thickness">Optional partial film thickness</param>
        /// <returns>New pseduo-model</returns>
        public virtual Model CreatePseudoSubset(string prefix, IEnumerable<KeyValuePair<Mixture, GeometriesBase<R>>> samples, GeometriesBase<R> background = null, float? thickness = null)
        {
            throw new NotSupportedException();
        }
        #endregion
        #region description & serialization
        /// <summary>
        /// Gets the string representation of the current model.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1} {2}",Product.ShortName, GetType().Name, Version);
        }
        /// <summary>
        /// Criterion by which hiding is judged.
        /// </summary>
        public enum HidingCriterion : int
        {
            /// <summary>
            /// Compares the film over white with the infinitely thick film.
            /// </summary>
            WhiteAndInfinite = 0,
            /// <summary>
            /// Compares the film over black with the infinitely thick film.
            /// </summary>
            BlackAndInfinite = 1,
            /// <summary>
            /// Compares the film over black with the film over white.
            /// </summary>
            BlackAndWhite = 2
        }
        /// <summary>
        /// Units describing the concentration mass balance approach of the model.
        /// </summary>
        public enum Units : int
        {
            /// <summary>
            /// Uses the convention wherein the concentrations are given as a mass of the ingredient relative to a mass of the backing-ingredient (TiO2 or otherwise).
            /// </summary>
            Gravimetric = 0,
            /// <summary>
            /// Uses the convention wherein the concentrations are given as a volume of the ingredient relative to a volume of the backing-ingredient.
            /// </summary>
            Volumetric = 1
        }
        /// <summary>
        /// Deserializes an instance of the <cref see="SELROTEC.GALMEREX.Fractal.Model"/> class for a derived concrete type <see cref="T:SELROTEC.GALMEREX.Fractal.Model"/> from an input stream.
        /// </summary>
        /// <remarks>This constructor is protected to ensure it is only called by other deserialization constructors in derived classes.</remarks>
        /// <param name="context">
        /// The location from where to deserialize.
        /// </param>
        /// <exception cref="T:System.ArgumentNullException">
        /// context is <see langword="null"/> (C# and Visual Basic) or <see langword="Nothing"/> (Visual Basic).
        /// </exception>
        /// <exception cref="T:System.IO.IOException">
        /// An I/O error occurs.
        /// </exception>
        /// <exception cref="T:System.InvalidOperationException">
        /// An attempt is made to decode an instance that was encoded by an incompatible object of another 
        /// version and this instance defines a previously undefined version that cannot be mapped correctly 
        /// to the serialized content, or appears to be corrupt.
        /// </exception>
        protected Model(DecodeContext context)
        {
            try
            {
                // The object is registered with the context before any member is decoded. This
                // lets a back-reference to this model, such as one from the Product's model list,
                // resolve to this instance instead of recursing.
                context.Add(this);
                var v = context.ReadInt32();
                // Streams of versions 0 to 2 are accepted. The fields read below are gated by
                // version: version 2 added Unit, and versions 1 and up added the base ingredient.
                // Older streams keep the default Unit, and their base ingredient stays null.
                if (v < 0 || v > 2)
                    throw new StreamableException("Version " + v + " of " + GetType().Name + " cannot be un-streamed.")
                    {
                        Data = {
                                {"cursor", typeof(BufferReader).GetField("pos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context)},
                                {"stream", typeof(BufferReader).GetField("b", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context)},
                            }
                    };
                // This read order must mirror the writes in Encode exactly: version, Unit, base
                // ingredient, instrument, Saunderson, product, Version, ingredients, then required
                // and preferred limits.
                if (v >= 2)
                    Unit = (Units)context.ReadInt32();
                if (v >= 1)
                    _baseIngredient = context.ReadString();
                Instrument = context.Decode<SpectrophotometerType>();
                Saunderson = context.Decode<GeometriesBase<Saunderson>>();
                Product = context.Decode<Product>();
                Version = context.ReadInt32();
                // If decoding the product registered this model under another key, that entry is
                // removed and the model is re-added under its decoded Version. Version must
                // therefore be read before this step.
                int index = Product.Models.IndexOfValue(this);
                if (index >= 0) // replace proxy from product references
                {
                    Product.Models.Remove(Product.Models.Keys[index]);
                    Product.Models.Add(Version, this);
                }
                // Ingredients are read as count-prefixed name and coefficient pairs. They are not
                // re-validated against the instrument the way Add validates them. A duplicate name
                // in the stream makes Dictionary.Add throw.
                int count = context.ReadInt32();
                _ingredients = new Dictionary<string, Coefficients>(count);
                for (int i = 0; i < count; i++)
                    _ingredients.Add(context.ReadString(), context.Decode<Coefficients>());
                // The limit lists are restored exactly as written, including when empty. The
                // constructors' ratio-limit default is not applied here.
                count = context.ReadInt32();
                LimitsRequired = new List<Limits>(count);
                for (int i = 0; i < count; i++)
                    LimitsRequired.Add(context.Decode<Limits>());
                count = context.ReadInt32();
                LimitsPreferred = new List<Limits>(count);
                for (int i = 0; i < count; i++)
                    LimitsPreferred.Add(context.Decode<Limits>());
            }
            catch (Exception exception)
            {
                if (context == null) throw new ArgumentNullException("context", exception);
                throw exception;
            }
        }
        /// <summary>
        /// Serializes an object into an output stream.
        /// </summary>
        /// <remarks>
        /// This method must be overridden by derived classes to serialize the object for persistence.
        /// </remarks>
        /// <param name="context">The location where to serialize.</param>
        /// <returns>Whether the full object contents were encoded (i.e. object reference was not previously encoded).</returns>
        /// <exception cref="T:System.ArgumentNullException">
        /// context is <see langword="null"/> (C# and Visual Basic) or <see langword="Nothing"/> (Visual Basic).
        /// </exception>
        /// <exception cref="T:System.IO.IOException">
        /// An I/O error occurs.
        /// </exception>
        public virtual bool Encode(EncodeContext context)
        {
            try
            {
                // A non-negative reference means this object was already written to the stream.
                // Only the reference is emitted then, and decoding resolves it to the earlier
                // instance.
                var reference = context[this];
                context.Write(reference);
                if (reference < 0)
                {
                    // The object is registered before its members are encoded, so the product,
                    // which refers back to its models, writes a reference to this model instead of
                    // encoding it again.
                    context.Add(this);
                    // This is the stream format version. Bumping it requires the matching branch
                    // in the decoding constructor, which rejects anything above 2.
                    context.Write(2);
                    context.Write((int)Unit);
                    context.Write(_baseIngredient);
                    context.Encode(Instrument);
                    context.Encode(Saunderson);
                    context.Encode(Product);
                    context.Write(Version);
                    context.Write(_ingredients.Count);
                    // Dictionary order decides the written order. Decoding rebuilds a dictionary,
                    // so order carries no meaning.
                    foreach (var ingredient in _ingredients)
                    {
                        context.Write(ingredient.Key);
                        context.Encode(ingredient.Value);
                    }
                    context.Write(LimitsRequired.Count);
                    foreach (var limit in LimitsRequired)
                        context.Encode(limit);
                    context.Write(LimitsPreferred.Count);
                    foreach (var limit in LimitsPreferred)
                        context.Encode(limit);
                }
                return (reference >= 0);
            }
            catch (Exception exception)
            {
                if (context == null) throw new ArgumentNullException("context", exception);
                throw exception;
            }
        }
        #endregion

        #region background matching
        /// <summary>
        /// Predict the Saunderson corrected reflectance curve an uncolored sample.
        /// </summary>
        /// <param name="background">Background</param>
        /// <returns>Reflectance curve a sample</returns>
        protected GeometriesBase<R> PredictBackgroundOnly(GeometriesBase<Spectrum> background)
        {
            try
            {
                // One corrected spectrum is produced for each geometry of the background. A
                // background with fewer geometries than the Saunderson set then fails the count
                // check after the loop.
                var geometricSpectra = background.CreateAlike<R>(null);
                foreach (var kvp in background)
                    geometricSpectra[kvp.Key] = Saunderson[kvp.Key].Apply(kvp.Value);
                if (geometricSpectra.Count != Saunderson.Count)
                    throw new ArgumentException("Background must have same structure as this.Instrument.");
                return geometricSpectra;
            }
            catch (Exception exception)
            {
                if (background == null) throw new ArgumentNullException("background", exception);
                throw exception;
            }
        }
        #endregion
        #region debug
        internal class DebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            protected readonly Model m;
            public Product Product { get { return m.Product; } }
            public SpectrophotometerType Instrument { get { return m.Instrument; } }
            public List<Limits> LimitsRequired { get { return m.LimitsRequired; } }
            public List<Limits> LimitsPreferred { get { return m.LimitsPreferred; } }
            public string BaseIngredient { get { return m._baseIngredient; } }
            public GeometriesBase<Saunderson> Saunderson { get { return m.Saunderson; } }
            public bool CanCreatePseudoSubset { get { return m.CanCreatePseudoSubset; } }
            public bool CanPredictHidingThickness { get { return m.CanPredictHidingThickness; } }
            public bool CanPredictInverse { get { return m.CanPredictInverse; } }
            public bool CanPredictTransmittance { get { return m.CanPredictTransmittance; } }

            public DebugView(Model m) { this.m = m; }

            [DebuggerDisplay("Count = {m.ingredients.Count}")]
            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public DebugViewRootHidden<string, Coefficients>[] zIngredients
            {
                get
                {
                    // The debugger view copies the entries into an array so they can be shown as
                    // flattened rows.
                    var copy = new DebugViewRootHidden<string, Coefficients>[m._ingredients.Count];
                    int i = 0;
                    foreach (var item in m._ingredients)
                        copy[i++] = new DebugViewRootHidden<string, Coefficients>(item.Key, item.Value);
                    return copy;
                }
            }
        }
        #endregion
    }
}
