namespace SELROTEC.GALMEREX.Fractal
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using SELROTEC.GALMEREX.Fractal.Extensions;

    /// <summary>
    /// Represents a mixture of toners and their concentrations in an analysis.
    /// </summary>
    [DebuggerTypeProxy(typeof(DebugView))]
    public partial class Mixture : IEnumerable<Toner>, IStreamable
    {
        /// <summary>
        /// The reference concentrations array.
        /// </summary>
        private readonly double[] concs;

        /// <summary>
        /// Gets the ingredients of this <see cref="Mixture"/>.
        /// </summary>
        /// <value>The ingredients.</value>
        public Ingredients Ingredients { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Mixture"/> class.
        /// </summary>
        /// <param name="provider">The ingredient provider.</param>
        public Mixture(IIngredientProvider provider)
        {
            // Null arguments are checked only in the catch block, so the common path runs without
            // extra tests. The original failure is kept as the inner exception.
            try
            {
                this.Ingredients = provider.Product.Intern(
                    new Ingredients(provider.Product, 0, false, false, false, new string[0]));
                this.concs = new double[0];
            }
            catch (Exception ex)
            {
                if (provider == null)
                    throw new ArgumentNullException("provider", ex);

                throw;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Mixture"/> class.
        /// </summary>
        /// <param name="ingredients">The ingredients.</param>
        public Mixture(Ingredients ingredients)
            : this(ingredients, true, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Mixture"/> class.
        /// </summary>
        /// <param name="ingredients">The ingredients.</param>
        /// <param name="initialize">if set to <c>true</c>, initialize the mixture.</param>
        /// <param name="randomized">if set to <c>true</c>, initialize with random concentrations.</param>
        public Mixture(Ingredients ingredients, bool initialize, bool randomized)
        {
            try
            {
                this.Ingredients = ingredients;
                this.concs = new double[ingredients.Count];

                if (initialize)
                    this.Initialize(randomized);
            }
            catch (Exception ex)
            {
                if (ingredients == null)
                    throw new ArgumentNullException("ingredients", ex);

                throw;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Mixture"/> class.
        /// </summary>
        /// <param name="ingredients">The ingredients.</param>
        /// <param name="concentrations">The ingredient concentrations.</param>
        /// <param name="unit">The unit of mass.</param>
        public Mixture(Ingredients ingredients, double[] concentrations, Model.Units unit = Model.Units.Gravimetric)
        {
            if (ingredients == null)
                throw new ArgumentNullException("ingredients");

            if (concentrations == null)
                throw new ArgumentNullException("concentrations");

            if (ingredients.Count != concentrations.Length)
                throw new ArgumentException("Number of ingredients and concentrations must match.");

            this.Ingredients = ingredients;
            // The input array is cloned, so later changes by the caller do not reach this mixture.
            // Volumetric input is converted to weight units in place on the clone.
            this.concs = (double[])concentrations.Clone();
            ConvertToGravimetric(this.Ingredients, this.concs, unit);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Mixture"/> class.
        /// </summary>
        /// <param name="provider">The ingredient provider.</param>
        /// <param name="ingredients">The ingredients array.</param>
        /// <param name="concentrations">The ingredient concentrations.</param>
        /// <param name="unit">The unit of mass.</param>
        public Mixture(IIngredientProvider provider, string[] ingredients, double[] concentrations, Model.Units unit = Model.Units.Gravimetric)
        {
            if (ingredients.Length != concentrations.Length)
                throw new ArgumentException("Number of ingredients and concentrations must match.");

            this.Ingredients = new Ingredients(provider.Product, ingredients);
            this.concs = new double[this.Ingredients.Count];

            // Repeated names add their concentrations into one slot. Null names are skipped.
            for (int i = 0; i < ingredients.Length; i++)
                if (ingredients[i] != null)
                    this.concs[this.Ingredients[ingredients[i]]] += concentrations[i];

            ConvertToGravimetric(this.Ingredients, this.concs, unit);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Mixture"/> class.
        /// </summary>
        /// <param name="provider">The ingredient provider.</param>
        /// <param name="toners">The toners.</param>
        /// <param name="unit">The unit of mass.</param>
        public Mixture(IIngredientProvider provider, IEnumerable<IToner> toners, Model.Units unit = Model.Units.Gravimetric)
        {
            this.Ingredients = new Ingredients(provider.Product, toners.Select(t => t.Name));
            this.concs = new double[this.Ingredients.Count];

            // Null toners are skipped. Repeated names add their concentrations into one slot.
            foreach (var toner in toners)
                if (toner != null)
                    this.concs[this.Ingredients[toner.Name]] += toner.Concentration;

            ConvertToGravimetric(this.Ingredients, this.concs, unit);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Mixture"/> class.
        /// </summary>
        /// <param name="toner">The toner.</param>
        public Mixture(Toner toner)
        {
            // For a single ingredient, the set hash is simply that name's hash, following the XOR
            // rule.
            this.Ingredients = toner.Product.Intern(new Ingredients(
                toner.Product,
                toner.Name.GetHashCode(),
                false, false, false,
                toner.Name));

            this.concs = new[] { toner.Concentration };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Mixture"/> class.
        /// </summary>
        /// <param name="toners">The toners.</param>
        public Mixture(params Toner[] toners)
        {
            try
            {
                for (int i = 0; i < toners.Length; i++)
                    if (toners[i].Name == null || toners[i].Product == null)
                        throw new ArgumentException(string.Format(
                            "Toner {0} of toners has null name or product.", i));

                // The array is cloned so that sorting and compacting do not reorder the caller's
                // array.
                toners = (Toner[])toners.Clone();
                // An ordinal sort gives the same order that the merge loops and the Ingredients
                // lookups compare with.
                Array.Sort(toners, (x, y) => string.CompareOrdinal(x.Name, y.Name));

                // After sorting, the slow index marks the last name kept and the fast index scans
                // ahead, so equal names sit next to each other and only the first of each run is
                // kept. Duplicates are dropped rather than summed, unlike the string and IToner
                // constructors. Array.Sort is not stable, so which duplicate's concentration
                // survives is not fixed.
                int i_fast = 0;      // fast spinning index
                int i_slow = 0;      // slow spinning index

                if (i_fast < toners.Length)
                {
                    toners[0] = toners[i_fast];

                    while (++i_fast < toners.Length)
                        if (toners[i_fast].Name != toners[i_slow].Name)
                            toners[++i_slow] = toners[i_fast];

                    // i_slow is the index of the last kept toner, so adding one turns it into the
                    // count of distinct names.
                    this.concs = new double[++i_slow];
                    var ingredients = new string[i_slow];

                    int hash = 0;

                    for (int i = 0; i < i_slow; i++)
                    {
                        this.concs[i] = toners[i].Concentration;
                        ingredients[i] = toners[i].Name;
                        // The ingredient-set hash is the XOR of the name hashes. The Mix, Extract,
                        // Simplify and set operators all keep this same rule, so equal name sets
                        // give equal hashes however they were built.
                        hash ^= toners[i].Name.GetHashCode();
                    }

                    this.Ingredients = new Ingredients(
                        toners[0].Product, hash, false, false, false, ingredients);
                }
                else
                {
                    this.concs = new double[0];
                    this.Ingredients = new Ingredients(
                        toners[0].Product, 0, false, false, false, new string[0]);
                }
            }
            catch (Exception ex)
            {
                if (toners == null)
                    throw new ArgumentNullException("toners", ex);

                throw;
            }
        }

        /// <summary>
        /// Converts the concentrations to gravimetric units.
        /// </summary>
        private static void ConvertToGravimetric(Ingredients ingredients, double[] concentrations, Model.Units unit)
        {
            switch (unit)
            {
                case Model.Units.Gravimetric:
                    break;

                case Model.Units.Volumetric:
                    for (int i = 0; i < ingredients.Count; i++)
                        concentrations[i] *= ingredients.Product.ingredients[ingredients[i]].Density;
                    break;

                // Only the gravimetric and volumetric units are handled; any other unit throws.
                default:
                    throw new NotSupportedException(string.Format(
                        "Converting concentrations from {0} units is not supported.", unit));
            }
        }

        /// <summary>
        /// The concentrations of the ingredients in <see cref="Ingredients"/> in the same order.
        /// </summary>
        public Concentrations Values
        {
            get
            {
                return new Concentrations(this.concs);
            }
        }

        /// <summary>
        /// Normalizes the specified mixture by the specified factor.
        /// </summary>
        /// <param name="mix">The mixture.</param>
        /// <param name="factor">The normalization factor.</param>
        /// <returns>A gravimetric <see cref="Mixture"/>.</returns>
        public static Mixture Normalize(Mixture mix, double factor)
        {
            // The result is scaled so its concentrations add up to factor. Example: a sum of 2 and
            // a factor of 1 halve every value. If the sum is zero, the result holds infinities or
            // NaN.
            return Mixture.Copy(mix, factor / mix.Sum());
        }

        /// <summary>
        /// Mixes mixture <paramref name="a"/> and toner <paramref name="b"/>,
        /// using scaling factors <paramref name="aFactor"/> and <paramref name="bFactor"/>.
        /// </summary>
        /// <param name="a">The <see cref="Mixture"/> a.</param>
        /// <param name="aFactor">The <see cref="Mixture"/> a factor.</param>
        /// <param name="b">The toner.</param>
        /// <param name="bFactor">The toner weight factor.</param>
        /// <returns>A gravimetric <see cref="Mixture"/>.</returns>
        public static Mixture Mix(Mixture a, double aFactor, Toner b, double bFactor)
        {
            try
            {
                double bConc = b.Concentration;
                // A negative result means the name is absent. Its bitwise complement, taken next,
                // is the position where the name would be inserted to keep the list sorted.
                int i = a.Ingredients[b.Name];

                var aIng = a.Ingredients;
                if (i < 0) // toner not in a
                {
                    i = ~i;
                    // The new array is one slot longer. Entries before the insertion point keep
                    // their index and later entries shift up by one, so the order matches aIng +
                    // b.Name.
                    double[] concs = new double[aIng.Count + 1];
                    for (int j = 0; j < i; j++)
                        concs[j] = aFactor * a[aIng[j]];
                    for (int j = i + 1; j < concs.Length; j++)
                        concs[j] = aFactor * a[aIng[j - 1]];
                    concs[i] = bFactor * bConc;

                    return new Mixture(aIng + b.Name, concs);
                }
                else // toner is in a
                {
                    var mix = Mixture.Copy(a, aFactor);
                    // The copy owns its own array, so adding to it does not change a.
                    mix.concs[i] += bFactor * bConc;
                    return mix;
                }
            }
            catch (Exception ex)
            {
                if (a == null)
                    throw new ArgumentNullException("a", ex);

                throw;
            }
        }

        /// <summary>
        /// Mixes mixtures a and b, using scaling factors <paramref name="aFactor"/> and <paramref name="bFactor"/>.
        /// </summary>
        /// <param name="a">Mixture a.</param>
        /// <param name="aFactor">Mixture a factor.</param>
        /// <param name="b">Mixture b.</param>
        /// <param name="bFactor">Mixture b factor.</param>
        /// <returns>A gravimetric <see cref="Mixture"/>.</returns>
        public static Mixture Mix(Mixture a, double aFactor, Mixture b, double bFactor)
        {
            try
            {
                // When both mixtures share the same ingredient set, the index positions line up,
                // so values are added index by index without merging.
                if (a.Ingredients.Equals(b.Ingredients))
                {
                    var mix = Mixture.Copy(a, aFactor);

                    for (int j = 0; j < mix.concs.Length; j++)
                        mix.concs[j] += bFactor * b.concs[j];

                    return mix;
                }

                // XOR of both set hashes cancels each shared name twice. The shared names are
                // XORed back in during the merge, so the result is the XOR over the union of
                // names, which matches the rule in the params constructor.
                int hash = a.Ingredients.HashCode ^ b.Ingredients.HashCode;
                // Shared names are counted once, so the union has the length of both lists minus
                // the overlap. Example: {A,B} and {B,C} give 2 + 2 - 1 = 3 slots.
                int count = Ingredients.Matching(a.Ingredients, b.Ingredients);

                var list = new string[a.Count + b.Count - count];
                var concs = new double[list.Length];

                int i_a = 0;
                int i_b = 0;
                int i = 0;
                // This is a merge of two ordinally sorted name lists. The output stays sorted,
                // which later lookups and merges rely on. Names present in only one mixture are
                // scaled by that mixture's factor alone.
                while (i_a < a.concs.Length && i_b < b.concs.Length)
                {
                    switch (Math.Sign(string.CompareOrdinal(a.Ingredients[i_a], b.Ingredients[i_b])))
                    {
                        case -1:
                            list[i] = a.Ingredients[i_a];
                            concs[i] = aFactor * a.concs[i_a++];
                            break;

                        case 1:
                            list[i] = b.Ingredients[i_b];
                            concs[i] = bFactor * b.concs[i_b++];
                            break;

                        default:
                            list[i] = a.Ingredients[i_a];
                            hash ^= list[i].GetHashCode();
                            concs[i] = aFactor * a.concs[i_a] + bFactor * b.concs[i_b];

                            i_a++;
                            i_b++;
                            break;
                    }

                    i++;
                }

                while (i_a < a.concs.Length)
                {
                    list[i] = a.Ingredients[i_a];
                    concs[i] = aFactor * a.concs[i_a];

                    i_a++;
                    i++;
                }
                while (i_b < b.concs.Length)
                {
                    list[i] = b.Ingredients[i_b];
                    concs[i] = bFactor * b.concs[i_b];

                    i_b++;
                    i++;
                }

                return new Mixture(
                    new Ingredients(a.Ingredients.Product, hash, false, false, false, list), concs);
            }
            catch (Exception ex)
            {
                if (a == null)
                    throw new ArgumentNullException("a", ex);

                if (b == null)
                    throw new ArgumentNullException("b", ex);

                throw;
            }
        }

        /// <summary>
        /// Extracts the specified ingredient and returns its relative concentration.
        /// </summary>
        /// <param name="ingredient">The ingredient name.</param>
        /// <param name="concentration">The concentration of the ingredient, or 0.0 if the ingredient name was not found.</param>
        /// <returns>A <see cref="Mixture"/> without the extracted ingredient.</returns>
        /// <exception cref="ArgumentNullException">Thrown if the ingredient is null.</exception>
        public Mixture Extract(string ingredient, out double concentration)
        {
            if (ingredient == null)
                throw new ArgumentNullException("ingredient");

            int idx = Ingredients[ingredient];

            if (idx < 0)
            {
                concentration = 0.0; // default
                return new Mixture(Ingredients, concs);
            }
            else
            {
                concentration = concs[idx];

                var ingredients = new string[Ingredients.Count - 1];
                var values = new double[ingredients.Length];

                int i;
                for (i = 0; i < idx; i++)
                {
                    ingredients[i] = Ingredients[i];
                    values[i] = concs[i];
                }
                for (int j = i + 1; i < values.Length; j++)
                {
                    ingredients[i] = Ingredients[j];
                    values[i] = concs[j];
                    i++;
                }

                return new Mixture(
                    new Ingredients(
                        Ingredients.Product,
                        Ingredients.HashCode ^ ingredient.GetHashCode(),
                        false, false, false,
                        ingredients),
                    values);
            }
        }

        /// <summary>
        /// Extracts the specified ingredient.
        /// </summary>
        /// <param name="ingredient">The ingredient name.</param>
        /// <returns>A <see cref="Mixture"/> without the extracted ingredient.</returns>
        /// <exception cref="ArgumentNullException">Thrown if the ingredient is null.</exception>
        public Mixture Extract(string ingredient)
        {
            double concentration;
            return this.Extract(ingredient, out concentration);
        }

        /// <summary>
        /// Copies the specified mixture, using a factor for scaling.
        /// </summary>
        /// <param name="mixture">The <see cref="Mixture"/> to copy.</param>
        /// <param name="factor">The scaling factor.</param>
        /// <returns>A gravimetric <see cref="Mixture"/>.</returns>
        public static Mixture Copy(Mixture mixture, double factor)
        {
            try
            {
                var copy = new Mixture(mixture.Ingredients, mixture.concs);

                // When the factor is exactly 1, the multiplication is skipped; the copy already
                // holds the same values.
                if (factor != 1.0)
                    for (int i = 0; i < copy.concs.Length; i++)
                        copy.concs[i] *= factor;

                return copy;
            }
            catch (Exception ex)
            {
                if (mixture == null)
                    throw new ArgumentNullException("mixture", ex);

                throw;
            }
        }

        /// <summary>
        /// Computes the Euclidean distance to to the specified mixture.
        /// </summary>
        /// <param name="reference">The reference mixture.</param>
        /// <returns>The distance.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="reference"/> is null.</exception>
        /// <exception cref="ArithmeticException">Thrown when the ingredients have different products.</exception>
        public double Distance(Mixture reference)
        {
            try
            {
                // The distance is the square root of the summed squared per-ingredient differences
                // over the union of names. Example: {A:0.6,B:0.4} and {A:0.5,C:0.1} give sqrt(0.01
                // + 0.16 + 0.01) ≈ 0.424.
                Mixture difference = this ^ reference;
                double sum = 0;

                foreach (var toner in difference)
                    sum += toner.Concentration * toner.Concentration;

                return Math.Sqrt(sum);
            }
            catch (Exception ex)
            {
                if (reference == null)
                    throw new ArgumentNullException("reference", ex);

                throw;
            }
        }

        /// <summary>
        /// Copies this mixture to destination array, starting at the specified array index.
        /// </summary>
        /// <param name="array">Destination array.</param>
        /// <param name="index">Starting array index.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="array"/> is null.</exception>
        /// <exception cref="ArgumentException">Thrown when the number of elements in the source mixture is greater than the available space from index to the end of the destination array.</exception>
        public void CopyTo(KeyValuePair<string, double>[] array, int index)
        {
            try
            {
                if (index + this.Count > array.Length)
                    throw new ArgumentException("The number of elements in the source mixture is greater than the available space from index to the end of the destination array.");

                for (int i = 0; i < this.concs.Length; i++)
                    array[index++] = new KeyValuePair<string, double>(this.Ingredients[i], concs[i]);
            }
            catch (Exception ex)
            {
                if (array == null)
                    throw new ArgumentNullException("array", ex);

                throw;
            }
        }

        /// <summary>
        /// Determines whether this mixture can be simplified by removing ingredients whose concentrations are below the specified threshold.
        /// </summary>
        /// <param name="epsilon">The threshold value.</param>
        /// <returns><c>true</c> if can be simplified, <c>false</c> otherwise.</returns>
        public bool CanSimplify(double epsilon)
        {
            for (int i = 0; i < this.concs.Length; i++)
                if (Math.Abs(this.concs[i]) < epsilon)
                    return true;

            return false;
        }

        /// <summary>
        /// Simplifies the mixture by removing ingredients whose concentrations are below the specified threshold.
        /// </summary>
        /// <param name="epsilon">The threshold value.</param>
        /// <param name="simplified">The simplified mixture, or this mixture if nothing has changed.</param>
        /// <returns><c>true</c> if simplified, <c>false</c> otherwise</returns>
        public bool Simplify(double epsilon, out Mixture simplified)
        {
            int count = this.concs.Length;
            bool simplify = false;

            for (int i = 0; i < this.concs.Length; i++)
                if (Math.Abs(this.concs[i]) < epsilon)
                {
                    count--;
                    simplify = true;
                }

            if (!simplify)
            {
                simplified = this;
            }
            else
            {
                var hashCode = this.Ingredients.HashCode;

                var ingredients = new string[count];
                var concs = new double[count];

                int i = 0, j = 0;
                for (; i < this.concs.Length; i++)
                {
                    if (Math.Abs(this.concs[i]) >= epsilon)
                    {
                        ingredients[j] = Ingredients[i];
                        concs[j] = this.concs[i];

                        j++;
                    }
                    else
                    {
                        hashCode ^= Ingredients[i].GetHashCode();
                    }
                }

                simplified = new Mixture(
                    new Ingredients(this.Ingredients.Product, hashCode, false, false, false, ingredients),
                    concs);
            }

            return simplify;
        }

        /// <summary>
        /// Transforms this mixture by applying the specified rules iteratively until there are no
        /// more changes or the specified number of cycles is reached.
        /// </summary>
        /// <param name="rules">The collection of <see cref="IRule"/>s to apply.</param>
        /// <param name="cycles">The maximum number of cycles to perform, if there are changes.</param>
        /// <returns>The result of this mixture after the transformation cycles.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="rules"/> is <c>null</c>.</exception>
        public Mixture Transform(IEnumerable<IRule> rules, int cycles = 1)
        {
            try
            {
                Mixture mix = new Mixture(this.Ingredients, this.concs);
                bool changed = true;

                // The loop stops after a full cycle in which no rule reported a change, or after
                // the given number of cycles. Rules work on a copy, so this mixture is never
                // changed.
                for (int i = 0; i < cycles & changed; i++)
                {
                    changed = false;
                    foreach (var rule in rules)
                        if (rule != null)
                            changed |= rule.Apply(ref mix);
                }

                return mix;
            }
            catch (Exception ex)
            {
                if (rules == null)
                    throw new ArgumentNullException("rules", ex);

                throw;
            }
        }

        /// <summary>
        /// Gets or sets the concentration of the specified ingredient.
        /// </summary>
        /// <value>The concentration of the ingredient.</value>
        public double this[string ingredient]
        {
            // The lookup goes through the ingredient index. A name that is absent gives a negative
            // index, so the array access throws.
            get { return this.concs[this.Ingredients[ingredient]]; }
            set { this.concs[this.Ingredients[ingredient]] = value; }
        }

        /// <summary>
        /// Gets the length of this mixture.
        /// </summary>
        public int Count
        {
            get { return this.Ingredients.Count; }
        }

        #region operators

        /// <summary>
        /// Performs the union of two sets, in gravimetric mode.
        /// </summary>
        public static Mixture operator |(Mixture a, Mixture b)
        {
            return Mixture.Mix(a, 1.0, b, 1.0);
        }

        /// <summary>
        /// Performs the intersection of two sets, in gravimetric mode.
        /// </summary>
        public static Mixture operator &(Mixture a, Mixture b)
        {
            try
            {
                if (a.Ingredients.Equals(b.Ingredients))
                {
                    // faster than the union/intersect method

                    double[] concs = new double[a.Count];

                    for (int i = 0; i < concs.Length; i++)
                    {
                        var ai = a.concs[i];
                        var bi = b.concs[i];

                        // The intersection keeps a value only where both signs agree, and then
                        // takes the one nearer zero. Example: 0.3 and 0.5 give 0.3, -0.3 and -0.5
                        // give -0.3, and 0.3 and -0.5 give 0. Names present in only one operand
                        // stay at 0.
                        if (ai * bi > 0)
                            concs[i] = ai > 0 ? Math.Min(ai, bi) : Math.Max(ai, bi);
                    }

                    return new Mixture(a.Ingredients, concs);
                }
                else
                {
                    // Merging is only allowed when both ingredient sets share the same product
                    // instance; otherwise an ArithmeticException is thrown.
                    if (object.ReferenceEquals(a.Ingredients.Product, b.Ingredients.Product))
                    {
                        int hash = a.Ingredients.HashCode ^ b.Ingredients.HashCode;
                        int count = Ingredients.Matching(a.Ingredients, b.Ingredients);

                        var list = new string[a.Count + b.Count - count];
                        var concs = new double[list.Length];

                        int i_a = 0;
                        int i_b = 0;
                        int i = 0;
                        while (i_a < a.concs.Length && i_b < b.concs.Length)
                        {
                            switch (Math.Sign(string.CompareOrdinal(a.Ingredients[i_a], b.Ingredients[i_b])))
                            {
                                case -1:
                                    list[i] = a.Ingredients[i_a++];

                                    break;

                                case 1:
                                    list[i] = b.Ingredients[i_b++];

                                    break;

                                default:
                                    list[i] = a.Ingredients[i_a];
                                    hash ^= list[i].GetHashCode();

                                    double ai = a.concs[i_a++];
                                    double bi = b.concs[i_b++];

                                    if (ai * bi > 0)
                                        concs[i] = ai > 0 ? Math.Min(ai, bi) : Math.Max(ai, bi);

                                    break;
                            }

                            i++;
                        }

                        while (i_a < a.concs.Length)
                        {
                            list[i] = a.Ingredients[i_a];
                            i_a++;
                            i++;
                        }
                        while (i_b < b.concs.Length)
                        {
                            list[i] = b.Ingredients[i_b];
                            i_b++;
                            i++;
                        }

                        return new Mixture(
                            new Ingredients(a.Ingredients.Product, hash, false, false, false, list), concs);
                    }
                    else
                    {
                        throw new ArithmeticException("a.Ingredients.Product != b.Ingredients.Product");
                    }
                }
            }
            catch (Exception ex)
            {
                if (a == null)
                    throw new ArgumentNullException("a", ex);

                if (b == null)
                    throw new ArgumentNullException("b", ex);

                throw;
            }
        }

        /// <summary>
        /// Performs the asymmetric difference of two sets, in gravimetric mode.
        /// </summary>
        public static Mixture operator ^(Mixture a, Mixture b)
        {
            try
            {
                if (a.Ingredients.Equals(b.Ingredients))
                {
                    // faster than the union/intersect method

                    double[] concs = new double[a.Count];

                    for (int i = 0; i < concs.Length; i++)
                    {
                        var ai = a.concs[i];
                        var bi = b.concs[i];

                        // The result is the absolute difference per ingredient. A name present in
                        // only one operand counts as its absolute value, as if the other had 0
                        // there.
                        concs[i] = Math.Abs(ai - bi);
                    }

                    return new Mixture(a.Ingredients, concs);
                }
                else
                {
                    if (object.ReferenceEquals(a.Ingredients.Product, b.Ingredients.Product))
                    {
                        int hash = a.Ingredients.HashCode ^ b.Ingredients.HashCode;
                        int count = Ingredients.Matching(a.Ingredients, b.Ingredients);

                        var list = new string[a.Count + b.Count - count];
                        var concs = new double[list.Length];

                        int i_a = 0;
                        int i_b = 0;
                        int i = 0;
                        while (i_a < a.concs.Length && i_b < b.concs.Length)
                        {
                            switch (Math.Sign(string.CompareOrdinal(a.Ingredients[i_a], b.Ingredients[i_b])))
                            {
                                case -1:
                                    concs[i] = Math.Abs(a.concs[i_a]);
                                    list[i] = a.Ingredients[i_a++];

                                    break;

                                case 1:
                                    concs[i] = Math.Abs(b.concs[i_b]);
                                    list[i] = b.Ingredients[i_b++];

                                    break;

                                default:
                                    list[i] = a.Ingredients[i_a];
                                    hash ^= list[i].GetHashCode();

                                    double ai = a.concs[i_a];
                                    double bi = b.concs[i_b];

                                    concs[i] = Math.Abs(ai - bi);

                                    i_a++;
                                    i_b++;
                                    break;
                            }

                            i++;
                        }

                        while (i_a < a.concs.Length)
                        {
                            list[i] = a.Ingredients[i_a];
                            concs[i] = Math.Abs(a.concs[i_a]);

                            i_a++;
                            i++;
                        }
                        while (i_b < b.concs.Length)
                        {
                            list[i] = b.Ingredients[i_b];

                            var bi = b.concs[i_b];
                            concs[i] = Math.Abs(bi);

                            i_b++;
                            i++;
                        }

                        return new Mixture(
                            new Ingredients(a.Ingredients.Product, hash, false, false, false, list), concs);
                    }
                    else
                    {
                        throw new ArithmeticException("a.Ingredients.Product != b.Ingredients.Product");
                    }
                }
            }
            catch (Exception ex)
            {
                if (a == null)
                    throw new ArgumentNullException("a", ex);

                if (b == null)
                    throw new ArgumentNullException("b", ex);

                throw;
            }
        }

        /// <summary>
        /// Performs the union of a mixture and a toner, in gravimetric mode.
        /// </summary>
        public static Mixture operator +(Mixture a, Toner b)
        {
            return Mixture.Mix(a, 1.0, b, 1.0);
        }

        /// <summary>
        /// Performs the union of a toner and a mixture, in gravimetric mode.
        /// </summary>
        public static Mixture operator +(Toner b, Mixture a)
        {
            return Mixture.Mix(a, 1.0, b, 1.0);
        }

        /// <summary>
        /// Performs the union of a mixture and the negative of a toner, in gravimetric mode.
        /// </summary>
        public static Mixture operator -(Mixture a, Toner b)
        {
            return Mixture.Mix(a, 1.0, b, -1.0);
        }

        /// <summary>
        /// Performs the division by a weight factor.
        /// </summary>
        public static Mixture operator /(Mixture a, double divisor)
        {
            return Mixture.Copy(a, 1.0 / divisor);
        }

        /// <summary>
        /// Performs the normalization by a weight factor.
        /// </summary>
        public static Mixture operator *(Mixture a, double factor)
        {
            return Mixture.Copy(a, factor);
        }

        /// <summary>
        /// Performs the normalization by a weight factor.
        /// </summary>
        public static Mixture operator *(double factor, Mixture a)
        {
            return Mixture.Copy(a, factor);
        }

        /// <summary>
        /// Performs the union of two mixtures, in gravimetric mode.
        /// </summary>
        public static Mixture operator +(Mixture a, Mixture b)
        {
            return Mixture.Mix(a, 1.0, b, 1.0);
        }

        /// <summary>
        /// Performs the union of a mixture and the negative of a mixture, in gravimetric mode.
        /// </summary>
        public static Mixture operator -(Mixture a, Mixture b)
        {
            return Mixture.Mix(a, 1.0, b, -1.0);
        }

        /// <summary>
        /// Performs the implicit conversion from a toner to a mixture.
        /// </summary>
        public static implicit operator Mixture(Toner toner)
        {
            return new Mixture(toner);
        }
            
        #endregion operators

        /// <summary>
        /// Rebalances the concentrations to sum unity, in gravimetric mode.
        /// </summary>
        public void Initialize()
        {
            this.Initialize(false);
        }

        /// <summary>
        /// Rebalances the concentrations to sum unity, in gravimetric mode.
        /// </summary>
        public void Initialize(bool randomized)
        {
            if (this.concs.Length != 0)
            {
                if (randomized)
                {
                    this.concs[0] = 1.0;
                    for (int i = 1; i < this.concs.Length; i++)
                        this.concs[i] = Randomizer.Default.NextDouble();

                    // One value is fixed at 1.0 and n-1 uniform draws are added, then the list is
                    // sorted. Replacing each value from the top down by its gap to the one below
                    // makes the values add up to exactly 1.0, because the gaps telescope. Example:
                    // draws 0.7 and 0.3 sort to 0.3, 0.7, 1.0, which become 0.3, 0.4, 0.3.
                    Array.Sort(this.concs);

                    var j = this.concs.Length - 1;
                    var k = j - 1;

                    // The loop runs from the top down so each subtraction uses the neighbour's
                    // original sorted value before that neighbour is itself replaced.
                    while (j > 0)
                    {
                        this.concs[j] -= this.concs[k];
                        j--;
                        k--;
                    }
                }
                else
                {
                    // Entry 0 takes the remainder so the total is exactly 1.0 despite rounding in
                    // 1/n. Example: for n = 3, entries 1 and 2 are 1/3 each and entry 0 is 1 -
                    // 2/3.
                    double sum = 0;
                    var eq = 1.0 / this.concs.Length;
                    for (int i = 1; i < this.concs.Length; i++)
                        sum += this.concs[i] = eq;

                    this.concs[0] = 1.0 - sum;
                }
            }
        }

        /// <summary>
        /// Gets an initialized mixture that meets the composition limits, in gravimetric mode.
        /// </summary>
        /// <param name="sumBound">The upper bound of the concentrations sum.</param>
        /// <param name="spaces">The allowed concentration spaces.</param>
        /// <returns>The initialized mixture, or null if it failed.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="spaces"/> is null.</exception>
        public Mixture GetInitialized(double sumBound, List<Limits> spaces, bool randomized)
        {
            try
            {
                // The work is done on a copy, so this mixture is unchanged even when the result is
                // null.
                Mixture mix = new Mixture(this.Ingredients, this.concs);

                // Spaces are tried in list order and the first one that can be met wins. Null
                // entries are skipped.
                foreach (var space in spaces)
                    if (space != null && mix.initialize(sumBound, space, randomized))
                        return mix;

                return null;
            }
            catch (Exception ex)
            {
                if (spaces == null)
                    throw new ArgumentNullException("spaces", ex);

                throw;
            }
        }

        /// <summary>
        /// Gets an initialized mixture that meets the specified ingredient limits, in gravimetric mode.
        /// </summary>
        /// <param name="sumBound">The upper bound of the concentrations sum.</param>
        /// <param name="space">The allowed concentration space.</param>
        /// <returns>The initialized mixture, or null if it failed.</returns>
        public Mixture GetInitialized(double sumBound, Limits space, bool randomized)
        {
            Mixture mix = new Mixture(this.Ingredients, this.concs);
            if (!mix.initialize(sumBound, space, randomized))
                return null;

            return mix;
        }

        /// <summary>
        /// Gets an initialized mixture that meets the composition limits, in gravimetric mode.
        /// </summary>
        /// <param name="sumBound">The upper bound of the concentrations sum.</param>
        /// <param name="spaces">The allowed concentration spaces.</param>
        /// <param name="x">The mixed random variable.</param>
        /// <returns>The initialized mixture, or null if it failed.</returns>
        public Mixture GetInitialized(double sumBound, List<Limits> spaces, double[] x)
        {
            Mixture mix = new Mixture(this.Ingredients, this.concs);
            // An x whose length does not match the ingredient count gives null instead of an
            // exception.
            if (x.Length != this.Count)
            {
                return null;
            }
            else
            {
                foreach (var space in spaces)
                    if (space != null && mix.initialize(sumBound, space, x))
                        return mix;

                return null;
            }
        }

        /// <summary>
        /// Gets an initialized mixture that meets the specified ingredient limits, in gravimetric mode.
        /// </summary>
        /// <param name="sumBound">The upper bound of the concentrations sum.</param>
        /// <param name="space">The allowed concentration space.</param>
        /// <param name="x">The mixed random variable.</param>
        /// <returns>The initialized mixture, or null if it failed.</returns>
        public Mixture GetInitialized(double sumBound, Limits space, double[] x)
        {
            Mixture mix = new Mixture(this.Ingredients, this.concs);
            if (x.Length != this.Count || !mix.initialize(sumBound, space, x))
                return null;

            return mix;
        }

        /// <summary>
        /// Initializes this mixture to fit the composition limits and randomizes the concentrations, in gravimetric mode.
        /// </summary>
        /// <remarks>Ingredient concentrations are drawn independently from uniform distribution.</remarks>
        /// <param name="sumBound">The upper bound of the concentrations sum.</param>
        /// <param name="space">The forced concentration space.</param>
        /// <returns>true if successful, false otherwise.</returns>
        private bool initialize(double sumBound, Limits space, bool randomized)
        {
            try
            {
                if (this.concs.Length == 0)
                {
                    return true;
                }

                else
                {
                    int i = 0;
                    var lims = new Limit[this.concs.Length];
                    foreach (var ingredient in this.Ingredients.GetIngredients())
                        lims[i++] = space[ingredient];

                    double lowerSum = 0;
                    double upperSum = 0;
                    double widthSum = 0;
                    double normSum = 0;

                    var ws = new double[this.concs.Length];

                    for (int j = 0; j < ws.Length; j++)
                    {
                        // With randomized off, every weight is 1, so the gap above the lower
                        // limits is shared in proportion to each range width.
                        var w = randomized ? Randomizer.Default.NextDouble() : 1;

                        lowerSum += lims[j].Lower;
                        upperSum += lims[j].Upper;
                        widthSum += lims[j].Range;
                        normSum += w * lims[j].Range;

                        ws[j] = w * lims[j].Range;
                    }

                    // This rejects limit sets that cannot hold a total of sumBound. That happens
                    // when the lower limits already exceed sumBound, when the upper limits cannot
                    // reach it, when a lower sum is negative, or when all ranges are zero-width
                    // and the lower sum is not exactly sumBound.
                    if (upperSum < lowerSum || lowerSum < 0 || lowerSum > sumBound || upperSum < sumBound || widthSum <= double.Epsilon && lowerSum != sumBound)
                        return false;

                    var cs = new double[this.concs.Length];

                    // When all ranges are zero-width, every ingredient is pinned to its lower
                    // limit. The check above has already ensured those limits add up to sumBound.
                    if (widthSum <= double.Epsilon)
                    {
                        for (int j = 0; j < cs.Length; j++)
                            cs[j] = lims[j].Lower;
                    }
                    else
                    {
                        // A random draw can give every ingredient a weight of zero. The weights
                        // are redrawn until at least one is positive, because fac divides by
                        // normSum. The non-short-circuit & is harmless here because both operands
                        // are plain values.
                        while (normSum == 0 & randomized)
                        {
                            for (int j = 0; j < ws.Length; j++)
                            {
                                var w = randomized ? Randomizer.Default.NextDouble() : 1;
                                normSum += w * lims[j].Range;
                                ws[j] = w * lims[j].Range;
                            }
                        }

                        var okay = true;
                        // Each weight is scaled so the weighted shares fill exactly the gap
                        // between the lower sum and sumBound. Example: lowerSum 0.3, sumBound 1.0
                        // and normSum 0.35 give fac = 2, so an ingredient with weight 0.1 gets
                        // Lower + 0.2.
                        var fac = (sumBound - lowerSum) / normSum;
                        for (int j = 0; j < cs.Length; j++)
                        {
                            cs[j] = lims[j].Lower + fac * ws[j];
                            okay &= lims[j].IsEnclosed(cs[j]);
                        }

                        if (!okay)
                        {
                            var uppers = new double[cs.Length];
                            // Here fac is the share of each range that would fill all ranges in
                            // equal proportion. Example: lower sum 0.2, width sum 0.8 and sumBound
                            // 1.0 give fac = 1.0, so each uppers[j] sits at its upper limit. That
                            // point is always inside the limits, which makes it a valid anchor for
                            // the pull-back.
                            fac = (sumBound - lowerSum) / widthSum;
                            var minRatio = 1.0;
                            for (int j = 0; j < cs.Length; j++)
                            {
                                uppers[j] = lims[j].Lower + fac * lims[j].Range;
                                // Each ratio is the fraction of the way from the proportional-fill
                                // point uppers[j] back toward the first guess cs[j] at which
                                // ingredient j just reaches its upper limit. The smallest valid
                                // ratio in [0, 1] is kept so that no ingredient ends up over its
                                // limit. Example: with uppers 0.4, cs 0.7 and Upper 0.5, the ratio
                                // is (0.4-0.5)/(0.4-0.7) = 1/3.
                                var ratio = (uppers[j] - lims[j].Upper) / (uppers[j] - cs[j]);
                                if (0 <= ratio && ratio <= minRatio)
                                    minRatio = ratio;
                            }

                            // This moves every concentration toward its uppers[j] by the same
                            // minRatio, so the sum stays at sumBound. Because both the first guess
                            // and uppers add up to sumBound, any blend of the two does too.
                            for (int j = 0; j < cs.Length; j++)
                                cs[j] = uppers[j] + minRatio * (cs[j] - uppers[j]);
                        }
                    }

                    // The limits may be stated in volume units. In that case the result is
                    // converted to weight units before it is stored, so concs always holds
                    // gravimetric values.
                    ConvertToGravimetric(this.Ingredients, cs, space.Unit);

                    // concs is only overwritten after every check has passed. When false is
                    // returned, this mixture keeps its previous values.
                    Array.Copy(cs, this.concs, this.concs.Length);
                }

                return true;
            }
            catch (Exception ex)
            {
                if (space == null)
                    throw new ArgumentNullException("space", ex);

                throw;
            }
        }

        /// <summary>
        /// Initializes this mixture to fit the composition limits and sets the ingredient
        /// concentrations proportionally to a given vector, in gravimetric mode.
        /// </summary>
        /// <remarks>Ingredient concentrations are not independent.</remarks>
        /// <param name="sumBound">The upper bound of the concentrations sum.</param>
        /// <param name="space">The forced concentration space.</param>
        /// <param name="x">The mixed random variable.</param>
        /// <returns>true if successful, false otherwise.</returns>
        private bool initialize(double sumBound, Limits space, double[] x)
        {
            try
            {
                // This check runs before the empty-mixture shortcut, so an x of the wrong length
                // throws even when the mixture has no ingredients.
                if (x.Length != this.Count)
                {
                    throw new ArgumentException("Length of x and this mixture must match.", "x");
                }

                if (this.concs.Length == 0)
                {
                    return true;
                }

                else
                {
                    int i = 0;
                    var lims = new Limit[this.concs.Length];
                    foreach (var ingredient in this.Ingredients.GetIngredients())
                        lims[i++] = space[ingredient];

                    var sum = 0d;

                    for (int j = 0; j < x.Length; j++)
                    {
                        // The caller's x array is changed in place: negative entries become 0.
                        // Callers that reuse x will see the clamped values.
                        x[j] = Math.Max(0, x[j]);
                        sum += x[j];
                    }

                    // If every entry of x is zero or negative, all weights become 1. The gap is
                    // then shared in proportion to the range widths, as in the non-random case.
                    if (sum == 0)
                        for (int j = 0; j < x.Length; j++)
                            x[j] = 1.0;

                    double lowerSum = 0;
                    double upperSum = 0;
                    double widthSum = 0;
                    double normSum = 0;

                    var ws = new double[this.concs.Length];

                    for (int j = 0; j < ws.Length; j++)
                    {
                        lowerSum += lims[j].Lower;
                        upperSum += lims[j].Upper;
                        widthSum += lims[j].Range;
                        normSum += ws[j] = x[j] * lims[j].Range;
                    }

                    // This is the same feasibility test as the random variant. In addition, it
                    // fails when every usable weight lands on a zero-width range, because normSum
                    // is a divisor below.
                    if (upperSum < lowerSum || lowerSum < 0 || lowerSum > sumBound || upperSum < sumBound || normSum == 0)
                        return false;

                    var okay = true;
                    var cs = new double[this.concs.Length];
                    // Here the weights come from x times the range width instead of from random
                    // draws. Ingredients therefore move together rather than independently.
                    var fac = (sumBound - lowerSum) / normSum;
                    for (int j = 0; j < cs.Length; j++)
                    {
                        cs[j] = lims[j].Lower + fac * ws[j];
                        okay &= lims[j].IsEnclosed(cs[j]);
                    }

                    if (!okay)
                    {
                        var uppers = new double[cs.Length];
                        fac = (sumBound - lowerSum) / widthSum;
                        var minRatio = 1.0;
                        for (int j = 0; j < cs.Length; j++)
                        {
                            uppers[j] = lims[j].Lower + fac * lims[j].Range;
                            var ratio = (uppers[j] - lims[j].Upper) / (uppers[j] - cs[j]);
                            if (0 <= ratio && ratio <= minRatio)
                                minRatio = ratio;
                        }

                        for (int j = 0; j < cs.Length; j++)
                            cs[j] = uppers[j] + minRatio * (cs[j] - uppers[j]);
                    }

                    ConvertToGravimetric(this.Ingredients, cs, space.Unit);

                    Array.Copy(cs, this.concs, this.concs.Length);
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (space == null)
                    throw new ArgumentNullException("space", ex);

                if (x == null)
                    throw new ArgumentNullException("x", ex);

                throw;
            }
        }

        /// <summary>
        /// Creates a gravimetric mixture of the specified ingredients that meets the composition limits.
        /// </summary>
        /// <param name="ingredients">The ingredients.</param>
        /// <param name="sumBound">The upper bound of the concentrations sum.</param>
        /// <param name="spaces">The allowed concentration spaces.</param>
        /// <param name="eps">The tolerance.</param>
        /// <returns>The created mixture, or null if it failed.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="spaces"/> is null.</exception>
        public static Mixture CreateFrom(Ingredients ingredients, double sumBound, List<Limits> spaces, bool randomized, double eps = 1e-15)
        {
            try
            {
                // The mixture is built without default initialization because the limits will set
                // every concentration.
                Mixture mix = new Mixture(ingredients, initialize: false, randomized: false);

                foreach (var space in spaces)
                    if (space != null && mix.Initialize(sumBound, space, randomized))
                        return mix;

                return null;
            }
            catch (Exception ex)
            {
                if (spaces == null)
                    throw new ArgumentNullException("spaces", ex);

                throw;
            }
        }

        /// <summary>
        /// Creates a gravimetric mixture of the specified ingredients that meets the specified ingredient limits.
        /// </summary>
        /// <param name="ingredients">The ingredients.</param>
        /// <param name="sumBound">The upper bound of the concentrations sum.</param>
        /// <param name="space">The allowed concentration space.</param>
        /// <param name="eps">The tolerance.</param>
        /// <returns>The created mixture, or null if it failed.</returns>
        public static Mixture CreateFrom(Ingredients ingredients, double sumBound, Limits space, bool randomized, double eps = 1e-15)
        {
            Mixture mix = new Mixture(ingredients, initialize: false, randomized: false);
            if (!mix.Initialize(sumBound, space, randomized))
                return null;

            return mix;
        }

        /// <summary>
        /// Creates a gravimetric mixture that meets the composition limits.
        /// </summary>
        /// <param name="ingredients">The ingredients.</param>
        /// <param name="sumBound">The upper bound of the concentrations sum.</param>
        /// <param name="spaces">The allowed concentration spaces.</param>
        /// <param name="x">The mixed random variable.</param>
        /// <param name="eps">The tolerance.</param>
        /// <returns>The created mixture, or null if it failed.</returns>
        public static Mixture CreateFrom(Ingredients ingredients, double sumBound, List<Limits> spaces, double[] x, double eps = 1e-15)
        {
            // The result is null when x holds fewer than Count - 1 values.
            if (x.Length + 1 < ingredients.Count)
            {
                return null;
            }
            else
            {
                Mixture mix = new Mixture(ingredients, initialize: false, randomized: false);
                foreach (var space in spaces)
                    if (space != null && mix.Initialize(sumBound, space, x))
                        return mix;

                return null;
            }
        }

        /// <summary>
        /// Creates a gravimetric mixture that meets the specified ingredient limits.
        /// </summary>
        /// <param name="ingredients">The ingredients.</param>
        /// <param name="sumBound">The upper bound of the concentrations sum.</param>
        /// <param name="space">The allowed concentration space.</param>
        /// <param name="x">The mixed random variable.</param>
        /// <param name="eps">The tolerance.</param>
        /// <returns>The created mixture, or null if it failed.</returns>
        public static Mixture CreateFrom(Ingredients ingredients, double sumBound, Limits space, double[] x, double eps = 1e-15)
        {
            if (x.Length + 1 < ingredients.Count)
            {
                return null;
            }
            else
            {
                Mixture mix = new Mixture(ingredients, initialize: false, randomized: false);
                if (!mix.Initialize(sumBound, space, x))
                    return null;

                return mix;
            }
        }

        /// <summary>
        /// Initializes this mixture to the composition limits, in gravimetric mode.
        /// </summary>
        /// <param name="sumBound">The upper bound of the concentrations sum.</param>
        /// <param name="space">The forced ingredient limits.</param>
        /// <param name="x">The random variable.</param>
        /// <param name="eps">The tolerance.</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool Initialize(double sumBound, Limits space, double[] x, double eps = 1e-15)
        {
            return Mixture.Initialize(this.Ingredients, sumBound, space, x, this.concs, eps);
        }

        internal unsafe static bool Initialize(double sumBound, Limit[] space, double[] x, double[] a, double eps = 1e-15)
        {
            // Both arrays are pinned so the pointer overload can read them directly.
            fixed (double* pX = x)
            fixed (Limit* pSpace = space)
                return Mixture.Initialize(sumBound, space.Length, pSpace, pX, a, eps);
        }

        /// <summary>
        /// Determines whether this mixture's specifications match the specified collection.
        /// </summary>
        /// <param name="specifications">The specifications.</param>
        /// <returns><c>true</c> if they match, <c>false</c> otherwise</returns>
        public bool Is(IEnumerable<Toner> specifications)
        {
            if (specifications == null)
                return false;

            int count = 0;
            foreach (var toner in specifications)
            {
                count++;

                // Once the specifications outnumber the ingredients, the answer is false without
                // reading the rest of the sequence.
                if (count > this.concs.Length)
                    return false;

                // Each specification must name an ingredient that exists here and must use the
                // same product instance.
                if (this.Ingredients[toner.Name] < 0
                    || !object.ReferenceEquals(toner.Product, this.Ingredients.Product))
                    return false;
            }

            // Together with the lookups above, the equal count means every ingredient here was
            // named at least once, as long as the specifications contain no repeated names.
            return count == this.concs.Length;
        }

        /// <summary>
        /// Determines whether this mixture's specifications match the specified mixture.
        /// </summary>
        /// <param name="reference">The reference mixture.</param>
        /// <returns><c>true</c> if they match, <c>false</c> otherwise</returns>
        public bool Is(Mixture reference)
        {
            if (reference == null)
                return false;

            if (ReferenceEquals(this, reference))
                return true;

            // Only the ingredient sets are compared here, not the concentrations.
            if (!this.Ingredients.Equals(reference.Ingredients))
                return false;

            return true;
        }

        /// <summary>
        /// Defins whether the concentrations of this mixture conform to the forced concentration spaces.
        /// </summary>
        /// <param name="spaces">The forced ingrdient spaces.</param>
        /// <param name="eps">The tolerance.</param>
        /// <returns><c>true</c> if they match, <c>false</c> otherwise</returns>
        public bool IsConforming(List<Limits> spaces, double eps)
        {
            // A null list of spaces places no constraint, so it counts as conforming.
            if (spaces == null)
                return true;

            // Only whether any conforming space exists matters, so the first result is enough.
            foreach (var space in this.GetConformings(spaces, eps))
                return true;

            return false;
        }

        /// <summary>
        /// Gets the concentration spaces this mixture conforms.
        /// </summary>
        /// <param name="spaces">The forced ingrdient spaces.</param>
        /// <param name="eps">The tolerance.</param>
        /// <returns>The collection of conforming spaces.</returns>
        /// <exception cref="NotSupportedException">Thrown if <paramref name="space"/> concentration units is not supported.</exception>
        public IEnumerable<Limits> GetConformings(List<Limits> spaces, double eps)
        {
            if (spaces != null)
            {
                foreach (var space in spaces)
                {
                    if (space != null)
                    {
                        switch (space.Unit)
                        {
                            case Model.Units.Gravimetric:
                                bool gIsConforming = true;

                                foreach (var ingredient in this.Ingredients.GetIngredients())
                                    gIsConforming &= space[ingredient].IsEnclosed(this[ingredient], eps);

                                if (gIsConforming)
                                    yield return space;

                                break;

                            case Model.Units.Volumetric:
                                var vConcjs = new double[this.concs.Length];

                                for (int j = 0; j < this.Ingredients.Count; j++)
                                {
                                    var densj = this.Ingredients.Product.ingredients[this.Ingredients[j]].Density;
                                    vConcjs[j] = this.concs[j] / densj;
                                }

                                // Volume values are rescaled so their total equals the weight
                                // total. They can then be tested against the same limits, with eps
                                // scaled by the same factor.
                                var vFactor = this.Sum() / vConcjs.SumAccurate();

                                bool vIsConforming = true;
                                for (int j = 0; j < this.Ingredients.Count; j++)
                                    vIsConforming &= space[this.Ingredients[j]].IsEnclosed(vConcjs[j] * vFactor, eps * vFactor);

                                if (vIsConforming)
                                    yield return space;

                                break;

                            default:
                                throw new NotSupportedException(string.Format(
                                    "Enforcing concentration limits in {0} units is not supported.", space.Unit));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the concentration spaces this mixture does not conform.
        /// </summary>
        /// <param name="spaces">The forced ingrdient spaces.</param>
        /// <param name="eps">The tolerance.</param>
        /// <returns>The collection of conforming spaces.</returns>
        /// <exception cref="NotSupportedException">Thrown if <paramref name="space"/> concentration units is not supported.</exception>
        public IEnumerable<Limits> GetNonConformings(List<Limits> spaces, double eps)
        {
            if (spaces != null)
            {
                double sum = this.Sum();

                foreach (var space in spaces)
                {
                    if (space != null)
                    {
                        switch (space.Unit)
                        {
                            case Model.Units.Gravimetric:
                                bool gIsNonConforming = false;

                                foreach (var ingredient in this.Ingredients.GetIngredients())
                                    gIsNonConforming |= !space[ingredient].IsEnclosed(this[ingredient] / sum, eps / sum);

                                if (gIsNonConforming)
                                    yield return space;

                                break;

                            case Model.Units.Volumetric:
                                var vConcjs = new double[this.concs.Length];

                                for (int j = 0; j < this.Ingredients.Count; j++)
                                {
                                    var densj = this.Ingredients.Product.ingredients[this.Ingredients[j]].Density;
                                    vConcjs[j] = this.concs[j] / densj;
                                }

                                var vSum = vConcjs.SumAccurate();
                                bool vIsNonConforming = false;
                                // Volume shares are taken as fractions of the summed volume, with
                                // eps scaled in the same way.
                                for (int j = 0; j < this.Ingredients.Count; j++)
                                    vIsNonConforming |= !space[this.Ingredients[j]].IsEnclosed(vConcjs[j] / vSum, eps / vSum);

                                if (vIsNonConforming)
                                    yield return space;

                                break;

                            default:
                                throw new NotSupportedException(string.Format(
                                    "Enforcing concentration limits in {0} units is not supported.", space.Unit));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sums the concentrations of this gravimetric mixture.
        /// </summary>
        public double Sum()
        {
            return this.concs.SumAccurate();
        }

        /// <summary>
        /// Sums the concentrations of this mixture, proportional to volume.
        /// </summary>
        public double SumVolumetric()
        {
            double mean = 0;
            int t = 0;
            while (t < this.concs.Length)
            {
                var density = this.Ingredients.Product.ingredients[this.Ingredients[t]].Density;
                // This keeps a running mean of concentration divided by density and multiplies by
                // the count at the end, which gives the summed volume. Example: weights 2 and 4
                // with densities 1 and 2 give volumes 2 and 2, a mean of 2 and a result of 4.
                mean += (this.concs[t] / density - mean) / ++t;
            }

            // An empty mixture returns 0 here, since the mean stays 0.
            return mean * this.concs.Length;
        }

        /// <summary>
        /// Forces the concentrations of this mixture to the specified limits, in gravimetric mode.
        /// </summary>
        /// <param name="constraints">The concentration forcing limits.</param>
        /// <returns>The forced mixture, or this mixture if it needed no adjusting.</returns>
        /// <exception cref="NotSupportedException">Thrown if <paramref name="space"/> concentration units is not supported.</exception>
        public Mixture GetEnforced(List<Limits> spaces)
        {
            if (spaces == null || spaces.Count == 0)
            {
                return new Mixture(this.Ingredients, this.concs);
            }
            else
            {
                double minDist = double.PositiveInfinity;
                Mixture enforced = null;

                double[] cs = null;
                double[] ds = null;

                foreach (var space in spaces)
                {
                    double sum;

                    switch (space.Unit)
                    {
                        case Model.Units.Gravimetric:
                            sum = this.Sum();
                            break;

                        case Model.Units.Volumetric:
                            // Densities and volume values are computed once, on the first
                            // volumetric space, and reused for every later volumetric space.
                            if (cs == null)
                            {
                                ds = new double[this.Ingredients.Count];
                                for (int i = 0; i < this.Ingredients.Count; i++)
                                    ds[i] = this.Ingredients.Product.ingredients[this.Ingredients[i]].Density;

                                cs = new double[this.concs.Length];
                                for (int i = 0; i < this.Ingredients.Count; i++)
                                    cs[i] = this.concs[i] / ds[i];
                            }
                            sum = cs.SumAccurate();
                            break;

                        default:
                            throw new NotSupportedException(string.Format(
                                "Enforcing concentration limits in {0} units is not supported.", space.Unit));
                    }

                    // Each space starts from a fresh clone, so changes made for one space do not
                    // carry into the next.
                    var concs = (double[])this.concs.Clone();
                    bool isConforming = false;
                    for (int i = 0; i < this.concs.Length; i++)
                    {
                        var toner = this.Ingredients[i];

                        double conci;
                        switch (space.Unit)
                        {
                            case Model.Units.Gravimetric:
                                conci = this.concs[i];
                                break;

                            case Model.Units.Volumetric:
                                conci = cs[i];
                                break;
                                
                            default:
                                conci = 0;
                                break;
                        }


                        var limit = space[toner];

                        // A NaN here comes from a NaN concentration or from dividing by the
                        // density. It is reported at this point rather than allowed to spread into
                        // the limits.
                        if (double.IsNaN(conci))
                            throw new ArithmeticException("Ingredient " + toner + " has invalid density or concentration.");

                        // A concentration below its lower share of the sum is set to 0, and one
                        // above its upper share is capped. The flag records that at least one
                        // ingredient was changed.
                        if (conci < sum * limit.Lower)
                        {
                            conci = 0.0;
                            isConforming = true;
                        }
                        else if (conci > sum * limit.Upper)
                        {
                            conci = sum * limit.Upper;
                            isConforming = true;
                        }

                        switch (space.Unit)
                        {
                            default:
                            case Model.Units.Gravimetric:
                                break;

                            case Model.Units.Volumetric:
                                conci *= ds[i];
                                break;
                        }

                        // Values are stored as fractions of the sum. Volumetric values are turned
                        // back into weights first, but the volumetric sum is still the divisor.
                        concs[i] = conci / sum;
                    }

                    // If one space needs no change at all, an unchanged copy is returned at once
                    // and the later spaces are not tried.
                    if (!isConforming)
                        return new Mixture(this.Ingredients, this.concs);

                    // The adjusted fractions serve as the weight vector x for placing the mixture
                    // inside this space's limits. Of all the spaces tried, the result closest to
                    // this mixture in Euclidean distance is kept.
                    var forced = this.GetInitialized(sum, space, concs);
                    var dist = forced.Distance(this);

                    if (minDist > dist)
                    {
                        minDist = dist;
                        enforced = forced;
                    }
                }

                return enforced;
            }
        }

        #region GetMatching, GetNonMatching

        /// <summary>
        /// Gets the matching ingredient names between this and the specified mixture.
        /// </summary>
        /// <param name="reference">The reference mixture.</param>
        /// <returns>The matching ingredient names.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="reference"/> is null.</exception>
        public IEnumerable<string> GetMatching(Mixture reference)
        {
            try
            {
                return this.Ingredients.GetMatching(reference.Ingredients);
            }
            catch (Exception ex)
            {
                if (reference == null)
                    throw new ArgumentNullException("reference", ex);

                throw;
            }
        }

        /// <summary>
        /// Gets the matching ingredient names between this mixture and the specified reference model.
        /// </summary>
        /// <param name="reference">The reference model.</param>
        /// <returns>The matching ingredient names.</returns>
        public IEnumerable<KeyValuePair<Coefficients, Toner>> GetMatching(Model reference)
        {
            if (reference == null)
                throw new ArgumentNullException("reference");

            for (int i = 0; i < this.Ingredients.Count; i++)
            {
                Coefficients coef;
                if (reference.TryGetValue(this.Ingredients[i], out coef))
                {
                    var toner = new Toner(this.Ingredients.Product, this.Ingredients[i], this.concs[i]);
                    yield return new KeyValuePair<Coefficients, Toner>(coef, toner);
                }
            }
        }

        /// <summary>
        /// Gets the non matching ingredients names between this and the specified mixture.
        /// </summary>
        /// <param name="reference">The reference mixture.</param>
        /// <returns>The non matching ingredient names.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="reference"/> is null.</exception>
        public IEnumerable<Toner> GetNonMatching(Mixture reference)
        {
            if (reference == null)
                throw new ArgumentNullException("reference");

            // Ingredients found only here are yielded first, then those found only in the
            // reference, each with its own concentration.
            for (int i = 0; i < this.Ingredients.Count; i++)
                if (!reference.Ingredients.Contains(this.Ingredients[i]))
                    yield return new Toner(this.Ingredients.Product, this.Ingredients[i], this.concs[i]);

            for (int i = 0; i < reference.Ingredients.Count; i++)
                if (!this.Ingredients.Contains(reference.Ingredients[i]))
                    yield return new Toner(reference.Ingredients.Product, reference.Ingredients[i], reference.concs[i]);
        }

        #endregion

        /// <summary>
        /// Multiplies consequent weights with this mixture concentrations sequentially.
        /// </summary>
        /// <param name="dictionary">The dictionary of weights.</param>
        /// <returns>The dot product.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="dictionary"/> is null.</exception>
        public double MultiplyWeights(IDictionary<string, double> dictionary)
        {
            try
            {
                double product = 0.0;

                double weight;
                // If any ingredient has no weight, the result is NaN rather than a partial sum.
                for (int i = 0; i < Ingredients.Count; i++)
                    if (dictionary.TryGetValue(Ingredients[i], out weight))
                        product += weight * concs[i];
                    else
                        return double.NaN;

                return product;
            }
            catch (Exception ex)
            {
                if (dictionary == null)
                    throw new ArgumentNullException("dictionary", ex);

                throw;
            }
        }

        /// <summary>
        /// Multiplies consequent volume units with this mixture concentrations sequentially.
        /// </summary>
        /// <param name="dictionary">The dictionary of volume units.</param>
        /// <returns>The dot product.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="dictionary"/> is null.</exception>
        public double MultiplyVolumes(IDictionary<string, double> dictionary)
        {
            try
            {
                double product = 0.0;

                double weight;
                IngredientInfo info;
                // Each concentration is divided by its density, so a missing weight or missing
                // ingredient info gives NaN.
                for (int i = 0; i < Ingredients.Count; i++)
                    if (dictionary.TryGetValue(Ingredients[i], out weight)
                        && Ingredients.Product.ingredients.TryGetValue(Ingredients[i], out info))
                        product += weight * concs[i] * 0.001 / info.Density;
                    else
                        return double.NaN;

                return product;
            }
            catch (Exception ex)
            {
                if (dictionary == null)
                    throw new ArgumentNullException("dictionary", ex);

                throw;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            string prodName = Ingredients.Product.Name;
            // For products of a derived type, the type name is shown instead of the product name.
            if (Ingredients.Product.GetType().Name != "Product")
                prodName = Ingredients.Product.GetType().Name;

            return string.Format("{0} ({1} toners), sum = {2}", prodName, concs.Length, Sum().ToString(CultureInfo.InvariantCulture));
        }

        #region IEnumerables

        /// <summary>
        /// Gets an enumerator that enumerates the specifications in this mixture in a iteration order.
        /// </summary>
        /// <returns>The collection specifications.</returns>
        public IEnumerator<Toner> GetEnumerator()
        {
            for (int i = 0; i < this.concs.Length; i++)
                yield return new Toner(this.Ingredients.Product, this.Ingredients[i], this.concs[i]);
        }

        /// <summary>
        /// Gets an enumerator that enumerates the specifications in this mixture in a iteration order.
        /// </summary>
        /// <returns>The collection specifications.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Retrieves a copy of this <see cref="Mixture"/> instance.
        /// </summary>
        /// <returns>The copy.</returns>
        public object Clone()
        {
            return new Mixture(this.Ingredients, this.concs);
        }

        #region IStreamable

        /// <summary>
        /// Initializes a new instance of the <see cref="Mixture"/> class for unstreaming.
        /// </summary>
        /// <param name="context">The <see cref="DecodeContext"/> for unstreaming.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="context"/> is null.</exception>
        /// <exception cref="StreamableException">Unstreaming exception, containing the stream position that caused the failure.</exception>
        protected Mixture(DecodeContext context)
        {
            try
            {
                // This object is registered before its fields are read, so a later back-reference
                // to it in the same stream resolves to this instance.
                context.Add(this);

                // Only version 0 is understood. Its layout is the Ingredients object followed by
                // one double per ingredient, in ingredient order.
                int version = context.ReadInt32();
                if (version == 0)
                {
                    this.Ingredients = context.Decode<Ingredients>();

                    this.concs = new double[this.Ingredients.Count];

                    for (int i = 0; i < this.concs.Length; i++)
                        this.concs[i] = context.ReadDouble();
                }
                else
                {
                    throw new StreamableException(string.Format(
                        "Version {0} of {1} cannot be un-streamed.",
                        version, this.GetType().Name))
                    {
                        // The stream position and buffer are attached to the exception so the
                        // failing location can be found. They are read by reflection from the
                        // fields pos and b.
                        Data =
                        {
                            { "cursor", typeof(BufferReader).GetField("pos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context) },
                            { "stream", typeof(BufferReader).GetField("b", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context) }
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                if (context == null)
                    throw new ArgumentNullException("context", ex);

                throw;
            }
        }

        /// <summary>
        /// Decodes a <see cref="Mixture"/> using the specified data.
        /// </summary>
        /// <param name="context">The <see cref="DecodeContext"/> for unstreaming.</param>
        /// <returns>The decoded <see cref="Mixture"/>.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="context"/> is null.</exception>
        public static Mixture Decode(DecodeContext context)
        {
            try
            {
                int index = context.ReadInt32();
                // A negative index marks a new object whose data follows. Any other index refers
                // to an object already decoded in this context.
                return index < 0 ? new Mixture(context) : (Mixture)context[index];
            }
            catch (Exception ex)
            {
                if (context == null)
                    throw new ArgumentNullException("context", ex);

                throw;
            }
        }

        /// <summary>
        /// Encodes this instance into the specified <see cref="EncodeContext"/>.
        /// </summary>
        /// <param name="context">The <see cref="EncodeContext"/> for streaming.</param>
        /// <returns><c>true</c> if it was streamed for the first time, <c>false</c> otherwhise</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="context"/> is null.</exception>
        public bool Encode(EncodeContext context)
        {
            try
            {
                // The index is always written first, and the object is registered before its data,
                // to mirror the reading order in Decode and the decoding constructor. Changing the
                // order breaks the round trip.
                int index = context[this];
                context.Write(index);
                
                if (index < 0)
                {
                    context.Add(this);

                    // The version number written here must match the version check in the decoding
                    // constructor.
                    context.Write(0); // version

                    context.Encode(this.Ingredients);

                    for (int i = 0; i < this.Ingredients.Count; i++)
                        context.Write(this.concs[i]);
                }

                // The return value is true when this mixture was already in the context and only a
                // reference was written.
                return index >= 0;
            }
            catch (Exception ex)
            {
                if (context == null)
                    throw new ArgumentNullException("context", ex);

                throw;
            }
        }

        #endregion

        internal class DebugView
        {
            readonly Mixture mixture;

            public int Count
            {
                get { return this.mixture.Count; }
            }

            public DebugView(Mixture m)
            {
                if (m == null)
                    throw new ArgumentNullException("m");

                this.mixture = m;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public Element[] Items
            {
                get
                {
                    var array = new Element[this.mixture.Count];

                    for (int i = 0; i < this.mixture.Ingredients.Count; i++)
                        array[i] = new Element(this.mixture, this.mixture.Ingredients[i]);

                    return array;
                }
            }

            /// <summary>
            /// The debugger shows each concentration as a weight percentage, scaled by 100.
            /// </summary>
            [DebuggerDisplay("{100*Concentration} (wt%)", Name = "[{name,nq}]")]
            internal struct Element
            {
                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                readonly Mixture m;

                [DebuggerBrowsable(DebuggerBrowsableState.Never)]
                readonly string name;

                public double Concentration
                {
                    get
                    {
                        return this.m[this.name];
                    }
                    set
                    {
                        // Editing a value in the debugger writes straight into the mixture's own
                        // array.
                        this.m[this.name] = value;
                    }
                }

                public Element(Mixture mixture, string ingredient)
                {
                    this.m = mixture;
                    this.name = ingredient;
                }
            }
        }
    }
}
