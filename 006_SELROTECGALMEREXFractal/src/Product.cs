using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using SELROTEC.GALMEREX.Fractal.Helper;

namespace SELROTEC.GALMEREX.Fractal
{
    /// <summary>
    /// This is the base class for all product families.
    /// It represents functionality applicable to all `products` in its family and their instruments.
    /// </summary>
    [DebuggerTypeProxy(typeof(DebugView))]
    [InheritedExport]
    [PartNotDiscoverable]
    public class Product : MarshalByRefObject, IStreamable, IEnumerable<Model>, IIngredientProvider
    {
        /// <summary>
        /// The available models for this product family
        /// </summary>
        protected internal SortedList<int, Model> Models;

        /// <summary>
        /// When not null, these are the ingredients that may not be combined.
        /// </summary>
        protected readonly List<Ingredients> dont;
        /// <remarks>It makes no sense to keep copies of ingredients that were already processed without error,
        /// or recently failed.</remarks>
        private readonly Dictionary<Ingredients, Ingredients> interned;

        /// <summary>
        /// Products no longer require having to be registered.
        /// </summary>
        [Obsolete("Products are no longer registered, this method will always return true now")]
        protected static bool Register<T>(string name) where T : Product
        {
            return true;
        }

        Product IIngredientProvider.Product
        {
            get { return this; }
        }

        /// <summary>
        /// Short (version independent) name of the product.
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// Full name of the product.
        /// </summary>
        public string Name { get; protected internal set; }

        /// <summary>
        /// Product family number.
        /// </summary>
        public int Number { get; protected internal set; }

        /// <summary>
        /// Gets a read-only collection of forbidden combinations.
        /// </summary>
        public ICollection<Ingredients> Forbidden { get; private set; }

        /// <summary>
        /// The ingredients of this product, by name.
        /// </summary>
        protected internal readonly SortedList<string, IngredientInfo> ingredients =
            new SortedList<string, IngredientInfo>(StringComparer.Ordinal);

        /// <summary>
        /// Initialize new product instance.
        /// </summary>
        public Product(int productNumber, string productName, string shortName)
        {
            if (productNumber < 0)
            {
                throw new ArgumentException("The productNumber should not be negative.");
            }

            if (String.IsNullOrEmpty(shortName))
            {
                throw new ArgumentNullException("shortName");
            }
            if (String.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException("productName");
            }
            ShortName = shortName;
            Name = productName;
            Number = productNumber;
            Models = new SortedList<int, Model>();
            interned = new Dictionary<Ingredients, Ingredients>();
            dont = new List<Ingredients>();
            // Forbidden wraps the same list as dont, so combinations added to dont later are
            // visible through it without being editable.
            Forbidden = new System.Collections.ObjectModel.ReadOnlyCollection<Ingredients>(dont);
        }

        /// <summary>
        /// Initialize a new product.
        /// </summary>
        [Obsolete("Use constructor with productnr, name and shortname. This one is made obsolete for backwardscompatibility.")]
        public Product(string shortName)
        {
            if (String.IsNullOrEmpty(shortName))
            {
                throw new ArgumentNullException("shortName");
            }
            ShortName = shortName;
            // This obsolete constructor has no name or number, so it fills placeholders. Number 0
            // still passes the non-negative check in Store.
            Name = "Unknown";
            Number = 0;
            Models = new SortedList<int, Model>();
            interned = new Dictionary<Ingredients, Ingredients>();
            dont = new List<Ingredients>();
            Forbidden = new System.Collections.ObjectModel.ReadOnlyCollection<Ingredients>(dont);
        }

        /// <summary>
        /// Creates a set of ingredients from this product, as specified
        /// </summary>
        public virtual Ingredients Create(params string[] selection)
        {
            try
            {
                // An empty selection returns a fresh, un-interned set.
                if (selection.Length == 0) return new Ingredients(this);

                // The hash is built by XOR of the names, so it does not depend on the order of the
                // selection. For example, the selection "A","B" gives the same hash as "B","A".
                var hash = 0;
                var ing = new List<string>(selection.Length);
                foreach (var name in selection)
                {
                    // Names that are not ingredients of this product are dropped silently, not
                    // rejected.
                    if (ingredients.ContainsKey(name))
                    {
                        ing.Add(name);
                        hash ^= name.GetHashCode();
                    }
                }

                var fs = new Ingredients(this, ingredients: ing.ToArray(), hash: hash);
                return Intern(fs);
            }
            catch (Exception e)
            {
                // A null selection fails on Length. Here it is turned into an
                // ArgumentNullException that keeps the original exception as its inner exception.
                if (selection == null) throw new ArgumentNullException("selection", e);
                else throw;
            }
        }

        /// <summary>
        /// Get a mix with only one specified ingredient
        /// </summary>
        /// <param name="ingredient"></param>
        /// <param name="concentration"></param>
        /// <returns></returns>
        public Toner this[string ingredient, double concentration = 1.0]
        {
            get { return new Toner(this, ingredient, concentration); }
        }

        /// <summary>
        /// Get the model with the specified version.
        /// In the current implementation this will return null, when a version is specified, that does not exist.
        /// </summary>
        public virtual Model this[int version]
        {
            get
            {
                Model result;

                // An unknown version gives null, not an exception.
                return Models.TryGetValue(version, out result) ? result : null;
            }
        }


        /// <summary>
        /// When `Ingredients` from this product exist, that match partially with this ingredients,
        /// then the existing ones will be returned instead of this set.
        /// </summary>
        public Ingredients Intern(Ingredients ingredients)
        {
            if (ingredients == null) throw new ArgumentNullException("ingredients");

            Ingredients result;
            // An already interned equal set is returned, so callers share one instance per
            // combination.
            if (interned.TryGetValue(ingredients, out result) && result != null) return result;
            // Only sets that belong to this product are stored. Sets from other products are
            // returned unchanged.
            if (ingredients.Product == this) interned.Add(ingredients, ingredients);
            return ingredients;
        }

        /// <summary>
        /// This method adds an ingredient to the product. Use it only when you know what you are doing.
        /// This will add a new ingredient to the product family.
        /// You should at least call KeepLatestModelsOnly, and save the database file to permanent transfer the new ingredient.
        /// </summary>
        /// <param name="name">The name/id of the new ingredient, that was not already defined in the product</param>
        /// <param name="info">The new ingredient information</param>
        public virtual void AddIngredient(string name, IngredientInfo info)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (ingredients.ContainsKey(name))
                throw new ArgumentException("Ingredient name already defined in this product.", "name");

            ingredients.Add(name, info);
        }

        /// <summary>
        /// This method updates an ingredient. Use it only when you know what you are doing.
        /// Be aware, that you must at least call KeepLatestModelsOnly, and save the database file to permanent transfer the changed ingredient.
        /// </summary>
        /// <param name="name">The name of the ingredient to change, that was already defined in the product</param>
        /// <param name="info">The new ingredient information</param>
        public virtual void UpdateIngredient(string name, IngredientInfo info)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (!ingredients.ContainsKey(name))
                throw new ArgumentException("Ingredient name not defined in this product.", "name");

            ingredients[name] = info;
        }

        #region IBaseIngredientProvider members

        /// <summary>
        /// The total number of ingredients associated with this product
        /// </summary>
        public int IngredientCount
        {
            get { return ingredients.Count; }
        }

        int IBaseIngredientProvider.Count { get { return ingredients.Count; } }

        /// <summary>
        /// Gets details of the specified ingredient
        /// </summary>
        public IngredientInfo GetIngredient(string ingredient)
        {
            if (ingredient == null) throw new ArgumentNullException("ingredient");

            if (!ingredients.ContainsKey(ingredient))
                throw new ArgumentException(String.Format("This product does not contain ingredient {0}.", ingredient));

            return ingredients[ingredient];
        }

        /// <summary>
        /// Gets the text identifier of the specified ingredient based on its device independent number
        /// </summary>
        /// <param name="ingredientNumber">The device independent ingredient number</param>
        /// <returns>The text identifier of the ingredient</returns>
        public string GetIngredientName(int ingredientNumber)
        {
            var kvp =
                ingredients.FirstOrDefault(i => i.Value.Number == ingredientNumber);

            // FirstOrDefault yields a pair with a null key when no ingredient has this number, and
            // that case is reported as an unknown number.
            if (kvp.Key == null)
                throw new ArgumentException(String.Format("This product does not contain ingredient number {0}.", ingredientNumber));

            return kvp.Key;
        }

        /// <summary>
        /// Returns true when this ingredient is part of this product.
        /// </summary>
        public bool Contains(string ingredient)
        {
            try
            {
                return ingredients.ContainsKey(ingredient);
            }
            catch (Exception e)
            {
                if (ingredient == null) throw new ArgumentNullException("ingredient", e);
                else throw;
            }
        }

        /// <summary>
        /// Returns true when this combination is supported by this product. That is,
        /// all the mentioned ingredients are part of this product.
        /// </summary>
        public bool Contains(IEnumerable<string> specifications)
        {
            try
            {
                foreach (var ingredient in specifications)
                {
                    if (!ingredients.ContainsKey(ingredient)) return false;
                }
                return true;
            }
            catch (Exception e)
            {
                if (specifications == null) throw new ArgumentNullException("specifications", e);
                else throw;
            }
        }

        /// <summary>
        /// Returns true when this combination is supported by this product. That is,
        /// all the mentioned ingredients are part of this product.
        /// </summary>
        public bool Contains(IEnumerable<Toner> specifications)
        {
            try
            {
                foreach (var ingredient in specifications)
                {
                    if (!ingredients.ContainsKey(ingredient.Name)) return false;
                }
                return true;
            }
            catch (Exception e)
            {
                if (specifications == null) throw new ArgumentNullException("specifications", e);
                else throw;
            }
        }

        /// <summary>
        /// Returns true when this combination is supported by this product. That is,
        /// all the mentioned ingredients are part of this product.
        /// </summary>
        public bool Contains(Mixture reference)
        {
            try
            {
                // An empty mixture is always supported. A mixture with more entries than this
                // product has ingredients cannot be supported, so it fails early.
                if (reference.Count == 0) return true;
                if (ingredients.Count < reference.Count) return false;
                foreach (var ingredient in reference.Ingredients.GetIngredients())
                {
                    if (!ingredients.ContainsKey(ingredient)) return false;
                }
                return true;
            }
            catch (Exception e)
            {
                if (reference == null) throw new ArgumentNullException("reference", e);
                else throw;
            }
        }

        public bool Any(params string[] anyIngredients)
        {
            return anyIngredients.Any(c => ingredients.ContainsKey(c));
        }

        public bool Any(IEnumerable<string> anyIngredients)
        {
            return anyIngredients.Any(c => ingredients.ContainsKey(c));
        }

        /// <summary>
        /// Gets the definitions of all ingredients of this product
        /// </summary>
        public IEnumerable<string> GetIngredients()
        {
            return ingredients.Keys;
        }

        /// <summary>
        /// Filters the collection of ingredients by the given types
        /// </summary>
        /// <param name="match">When true return types that match, otherwise return types that do not match.</param>
        /// <param name="types">Ingredient types that are of interest. Use [Ingredient]flags for combinations.</param>
        /// <returns>Sub collection of ingredients that match this filter.</returns>
        public IEnumerable<string> GetIngredients(bool match, IngredientType types)
        {
            // An ingredient is yielded when "has any of the types" equals match. With match false
            // this returns the ingredients that have none of the types.
            foreach (var kv in this.ingredients)
                if (kv.Key != null && !(((kv.Value.Type & types) != IngredientType.None) ^ match))
                    yield return kv.Key;
        }

        /// <summary>
        /// Filters the given collection of ingredients by the given types
        /// </summary>
        /// <param name="match">When true return types that match, otherwise return types that do not match.</param>
        /// <param name="types">Ingredient types that are of interest. Use [Ingredient]flags for combinations.</param>
        /// <returns>Sub collection of ingredients that match this filter.</returns>
        public IEnumerable<string> GetIngredients(IEnumerable<string> subset, bool match, IngredientType types)
        {
            if (subset == null) yield break;
            // Every name in the subset must be an ingredient of this product. The indexer throws
            // for an unknown name while the result is being enumerated.
            foreach (var name in subset)
                if (name != null && !(((this.ingredients[name].Type & types) != IngredientType.None) ^ match))
                    yield return name;
        }

        /// <summary>
        /// Filters the collection of ingredients by the given types, that belong to the given color groups
        /// </summary>
        /// <param name="match">When true return types that match, otherwise return types that do not match.</param>
        /// <returns>Sub collection of ingredients that match this filter.</returns>
        public IEnumerable<string> GetIngredients(bool match, params ColorGroup[] groups)
        {
            // This method is not an iterator, so a null groups array throws at the call itself and
            // not at enumeration.
            if (groups == null) throw new ArgumentNullException("groups");
            return this.GetIngredients((IEnumerable<string>)ingredients.Keys, match, groups);
        }

        /// <summary>
        /// Filters the given collection of ingredients by the given types, that belong to the given color groups
        /// </summary>
        /// <param name="match">When true return types that match, otherwise return types that do not match.</param>
        /// <returns>Sub collection of ingredients that match this filter.</returns>
        public IEnumerable<string> GetIngredients(IEnumerable<string> subset, bool match, params ColorGroup[] groups)
        {
            // Because this method yields, the null check on groups runs only when enumeration
            // starts.
            if (groups == null) throw new ArgumentNullException("groups");
            if (subset == null) yield break;
            foreach (var name in subset)
            {
                if (name == null) continue;
                var g = this.ingredients[name].Group;
                bool inList = false;
                if (groups != null) foreach (var gr in groups) inList |= g == gr;

                // A name is skipped when its group membership differs from match. With match
                // false, the result holds the ingredients outside every listed group.
                if (inList ^ match) continue;
                yield return name;
            }
        }

        /// <summary>
        /// Filters the collection of ingredients by the given color groups and given ingredient types
        /// </summary>
        /// <param name="matchTypes">When true return types that match, otherwise return types that do not match.</param>
        /// <param name="matchGroups">When true return types that match, otherwise return types that do not match.</param>
        /// <returns>Sub collection of ingredients that match this filter.</returns>
        public IEnumerable<string> GetIngredients(bool matchTypes, IngredientType types, bool matchGroups, params ColorGroup[] groups)
        {
            return GetIngredients((IEnumerable<string>)ingredients.Keys, matchTypes, types, matchGroups, groups);
        }

        /// <summary>
        /// Filters the given collection of ingredients by the given color groups and given ingredient types
        /// </summary>
        /// <param name="matchTypes">When true return types that match, otherwise return types that do not match.</param>
        /// <param name="matchGroups">When true return types that match, otherwise return types that do not match.</param>
        /// <returns>Sub collection of ingredients that match this filter.</returns>
        public IEnumerable<string> GetIngredients(IEnumerable<string> subset, bool matchTypes, IngredientType types, bool matchGroups, params ColorGroup[] groups)
        {
            if (groups == null) throw new ArgumentNullException("groups");
            if (subset == null) yield break;
            foreach (var name in subset)
            {
                if (name == null) continue;
                var info = ingredients[name];
                // Both filters must pass: the type test against matchTypes, then the group test
                // against matchGroups.
                var inList = (info.Type & types) != IngredientType.None;
                if (inList ^ matchTypes) continue;

                if (groups != null)
                {
                    inList = false;
                    foreach (var gr in groups) inList |= info.Group == gr;
                    if (inList ^ matchGroups) continue;

                    yield return name;
                }
                else yield return name;
            }
        }

        /// <summary>
        /// Filters the collection of ingredients by the given color groups and given ingredient types
        /// </summary>
        /// <param name="typesIncluded">Ingredient types to include.</param>
        /// <param name="typesExcluded">Ingredient types to exclude.</param>
        /// <returns>Sub collection of ingredients that match this filter.</returns>
        public IEnumerable<string> GetIngredients(IngredientType typesIncluded, IngredientType typesExcluded, IEnumerable<ColorGroup> groupsIncluded, IEnumerable<ColorGroup> groupsExcluded)
        {
            return GetIngredients((IEnumerable<string>)ingredients.Keys, typesIncluded, typesExcluded, groupsIncluded, groupsExcluded);
        }

        /// <summary>
        /// Filters the given collection of ingredients by the given color groups and given ingredient types
        /// </summary>
        /// <param name="typesIncluded">Ingredient types to include.</param>
        /// <param name="typesExcluded">Ingredient types to exclude.</param>
        /// <returns>Sub collection of ingredients that match this filter.</returns>
        public IEnumerable<string> GetIngredients(IEnumerable<string> subset, IngredientType typesIncluded, IngredientType typesExcluded, IEnumerable<ColorGroup> groupsIncluded, IEnumerable<ColorGroup> groupsExcluded)
        {
            if (subset == null) yield break;
            foreach (var name in subset)
            {
                if (name == null) continue;
                var info = ingredients[name];
                var type = info.Type;
                // When groupsIncluded is null, inclusion depends on the type only. When it is
                // given, the type is ignored for inclusion and membership in one of the groups
                // decides.
                var isIncluded = (type & typesIncluded) != IngredientType.None && groupsIncluded == null;
                if (!isIncluded && groupsIncluded != null)
                {
                    foreach (var gr in groupsIncluded)
                    {
                        if (isIncluded |= gr == info.Group) break;
                    }
                }
                // An excluded type or an excluded group always removes the ingredient, even if it
                // was included.
                if ((type & typesExcluded) != IngredientType.None) continue;
                if (groupsExcluded != null)
                {
                    foreach (var gr in groupsExcluded) if (gr == info.Group) { isIncluded = false; break; }
                }
                if (!isIncluded) continue;
                yield return name;
            }
        }

        /// <summary>
        /// Gets a list of color groups supported by the ingredients of this product, and the number of spectrums in them.
        /// </summary>
        public IDictionary<ColorGroup, int> GetColorGroups()
        {
            var result = new Dictionary<ColorGroup, int>();
            foreach (var i in ingredients)
                if (i.Key != null)
                {
                    int cnt;
                    // Counts how many ingredients fall in each colour group. A group is present
                    // only when at least one ingredient has it.
                    if (result.TryGetValue(i.Value.Group, out cnt))
                        result[i.Value.Group]++;
                    else
                        result.Add(i.Value.Group, 1);
                }
            return result;
        }

        #endregion IBaseIngredientProvider members

        /// <summary>
        /// Stores the specified product into a .product file following the naming convention.
        /// A `.product` file can contain multiple product families (devicenumbers), this method overwites the productName and productNumber.
        /// </summary>
        /// <param name="product">the product to be stored</param>
        /// <param name="path">unconvential file path, where the .product file should be stored</param>
        /// <param name="productFamilyName">name of product family</param>
        /// <param name="productFamilyNumber">number of product family</param>
        /// <param name="cleanModelHistory">When true only one model per instrument is kept, the one with the highest modelnumber.</param>
        public static void Store(Product product, string path, string productFamilyName, int productFamilyNumber, bool cleanModelHistory)
        {
            // Validation runs on the current name and number, before they are overwritten with the
            // family values.
            if (product.Number < 0)
                throw new FractalException("Cannot store .product file without a valid product number.");

            if (String.IsNullOrEmpty(product.Name))
                throw new FractalException("Cannot store .product file without a valid product name.");

            //rename ProductFamily
            product.Name = productFamilyName;
            product.Number = productFamilyNumber;

            // When requested, older models are dropped before saving, so the file holds one model
            // per instrument and model type.
            if (cleanModelHistory) product.KeepLatestModelsOnly();
            Store(product, path);
        }

        internal void KeepLatestModelsOnly()
        {
            var keepModel = new List<Model>();

            // Models are grouped by the instrument's string form together with the runtime model
            // type. Each pair therefore keeps its own latest model, and a newer model of one type
            // never removes a model of another type.
            foreach (var modelGroup in this.Models.GroupBy(c => new { instrument = c.Value.Instrument.ToString(), type = c.Value.GetType().ToString() })) //for all type of Models* we have in the Product
            {
                // Within one group the entry with the largest key is kept. Keys are model
                // versions, so this is the newest model for that instrument and model type.
                var model = modelGroup.FirstOrDefault(c => c.Key == modelGroup.Max(x => x.Key));
                keepModel.Add(model.Value);
            }

            // The list is rebuilt from the kept models, re-keyed by their Version. Those versions
            // are unique because they came from distinct keys.
            this.Models.Clear();
            foreach (var item in keepModel)
            {
                this.Models.Add(item.Version, item);
            }
        }
        /// <summary>
        /// Stores the specified product into a .product file at the given path.
        /// </summary>
        /// <param name="product">the product to be stored</param>
        /// <param name="path">file path ending with .product</param>
        public static void Store(Product product, string path)
        {
            if (product.Number < 0)
                throw new FractalException("Cannot store .product file without a valid product number.");

            if (String.IsNullOrEmpty(product.Name))
                throw new FractalException("Cannot store .product file without a valid product name.");

            // The check is ordinal and case-sensitive, so ".PRODUCT" is rejected.
            if (!path.EndsWith(".product")) throw new SELROTEC.GALMEREX.Fractal.Exceptions.FractalException("File name should end with .product");

            // File.Create overwrites an existing file at this path.
            using (var fs = File.Create(path))
                using (var c = new EncodeContext(fs))
                    c.Encode(product);
        }

        /// <summary>
        /// Loads a new instance of the specified product subtype.
        /// new: Can load products with multiple families in their name!
        /// </summary>
        /// <typeparam name="T">Type of the product to load</typeparam>
        /// <param name="modification">Specify a <see cref="modification"/> to retrieve specific model.</param>
        public static Product Load<T>(string modification) where T : Product
        {
            try
            {
                // The file is expected next to the assembly of T, named after that assembly plus
                // the modification. For example, assembly "X" with modification "m" gives
                // "X.m.product".
                using (
                    var fs =
                        File.OpenRead(Path.Combine(Path.GetDirectoryName(typeof(T).Assembly.Location),
                            string.Format("{0}.{1}.product", typeof(T).Assembly.GetName().Name, modification))))
                    return new DecodeContext(fs).Decode<Product>();
            }
            catch (Exception e)
            {
                if (modification == null) throw new ArgumentNullException("modification", e);
                else throw;
            }
        }

        /// <summary>
        /// Load a .product file from a specific path.
        /// </summary>
        /// <param name="path">Target file path to load product information from</param>
        public static Product Load(string path)
        {
            try
            {
                using (var fs = File.OpenRead(path)) return new DecodeContext(fs).Decode<Product>();
            }
            catch (Exception e)
            {
                if (path == null) throw new ArgumentNullException("path", e);
                else throw;
            }
        }

        /// <summary>
        /// Loads every .product file found in the folder of this assembly and its subfolders.
        /// </summary>
        public static IEnumerable<Product> DiscoverStored()
        {
            // The search is lazy and recursive. Each file is opened only when its product is
            // requested and is closed once the caller moves to the next one.
            foreach (var path in Directory.GetFiles(Path.GetDirectoryName(typeof(Product).Assembly.Location), "*.product", SearchOption.AllDirectories))
            {
                using (var fs = File.OpenRead(path))
                    yield return new DecodeContext(fs).Decode<Product>();
            }
        }
        #region Streamable
        /// <summary>
        /// Stream constructor
        /// </summary>
        protected Product(DecodeContext context)
        {
            Name = "Unknown";
            Number = 0;
            try
            {
                // The instance is registered before any nested data is read. Ingredients or models
                // decoded below that refer back to this product then resolve to this same object
                // instead of creating a second one.
                context.Add(this);
                int version = context.ReadInt32();
                // The cases fall through from newest to oldest. Version 3 reads Name and Number,
                // version 2 adds the forbidden combinations, version 1 adds ShortName, and version
                // 0 holds the fields common to all. The read order here must mirror the write
                // order in Encode.
                switch (version)
                {
                    case 3:
                        Name = context.ReadString();
                        Number = context.ReadInt32();
                        goto case 2;
                    case 2:
                        this.interned = new Dictionary<Ingredients, Ingredients>();
                        int fs = context.ReadInt32();
                        this.dont = new List<Ingredients>(fs);
                        this.Forbidden = new System.Collections.ObjectModel.ReadOnlyCollection<Ingredients>(this.dont);
                        for (int i = 0; i < fs; i++)
                        {
                            // Each forbidden combination is interned as it is read. Equal sets
                            // decoded later share this instance.
                            dont.Add(Intern(context.Decode<Ingredients>()));
                        }
                        goto case 1;
                    case 1:
                        ShortName = context.ReadString();
                        goto case 0;
                    case 0:
                        // Files older than version 2 skip the case that creates the intern table,
                        // so it is created here instead.
                        if (interned == null) interned = new Dictionary<Ingredients, Ingredients>();
                        if (dont == null)
                        {
                            dont = new List<Ingredients>();
                            Forbidden = new System.Collections.ObjectModel.ReadOnlyCollection<Ingredients>(dont);
                        }
                        int il = context.ReadInt32();
                        ingredients = new SortedList<string, IngredientInfo>(il);
                        for (int i = 0; i < il; i++)
                        {
                            ingredients.Add(context.ReadString(), context.Decode<IngredientInfo>());
                        }

                        il = context.ReadInt32();
                        // Any non-zero transformation count is rejected. Encode always writes 0
                        // here.
                        if (il > 0) throw new NotSupportedException("Can't longer decode product with defined transformations");
                        il = context.ReadInt32();
                        Models = new SortedList<int, Model>(il);
                        for (int i = 0; i < il; i++)
                        {
                            var m = context.Decode<Model>();
                            // Models are keyed by their stored Version. Two models with the same
                            // version in one file make Add throw.
                            Models.Add(m.Version, m);
                        }
                        break;
                    default:
                        throw new StreamableException("Version " + version + " of " + this.GetType().Name + " cannot be un-streamed.")
                        { Data = { { "cursor", typeof(BufferReader).GetField("pos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context) }, { "stream", typeof(BufferReader).GetField("b", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context) } } };
                }
            }
            catch (Exception e)
            {
                if (context == null) throw new ArgumentNullException("context", e);
                else throw;
            }
        }

        /// <summary>
        /// Decodes a product from the specified context
        /// </summary>
        public static Product Decode(DecodeContext context)
        {
            try
            {
                // A negative position means the product follows inline. Any other value is the
                // index of a product already decoded in this context, and that instance is
                // returned.
                int pos = context.ReadInt32();
                return pos < 0 ? new Product(context) : (Product)context[pos];
            }
            catch (Exception e)
            {
                if (context == null) throw new ArgumentNullException("context", e);
                else throw;
            }
        }

        /// <summary>
        /// Encodes `this` product into the specified context
        /// </summary>
        public bool Encode(EncodeContext context)
        {
            try
            {
                // A negative position means this product has not been written to this context yet.
                // Otherwise only the reference index is written and the method returns true.
                var pos = context[this];
                context.Write(pos);
                if (pos < 0)
                {
                    context.Add(this);
                    // The format version written is 3. The fields below must stay in the order
                    // that the case 3 to case 0 chain of the stream constructor reads them.
                    context.Write(3);
                    context.Write(Name);
                    context.Write(Number);
                    context.Write(dont.Count);
                    foreach (var fs in dont)
                    {
                        context.Encode(fs);
                    }
                    context.Write(ShortName);
                    context.Write(ingredients.Count);
                    foreach (var fs in ingredients)
                    {
                        context.Write(fs.Key);
                        context.Encode(fs.Value);
                    }

                    // The transformation count is always zero, the only value the decoder accepts.
                    context.Write(0);

                    // Null models are counted first so that the written count equals the number of
                    // models actually encoded below.
                    int cnt = 0;
                    foreach (KeyValuePair<int, Model> model in Models)
                    {
                        if (model.Value != null) cnt++;
                    }

                    context.Write(cnt);

                    foreach (KeyValuePair<int, Model> model in Models)
                    {
                        if (model.Value != null)
                        {
                            context.Encode(model.Value);
                        }
                    }

                }
                return pos >= 0;
            }
            catch (Exception e)
            {
                if (context == null) throw new ArgumentNullException("context", e);
                else throw;
            }
        }

        #endregion Streamable

        #region IEnumerable<Model>

        /// <summary>
        /// Gets en enumerator for the models in this product.
        /// </summary>
        public virtual IEnumerator<Model> GetEnumerator()
        {
            if (Models.Values != null)
                foreach (var model in Models.Values)
                {
                    yield return model;
                }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Internal: This method associates a model with this product instance.
        /// </summary>
        internal int AddModel(Model model)
        {
            try
            {
                if (model.Product != this) throw new ArgumentException("This product must match specified model.Product.");

                // The version lookup and the insert run under one lock, so concurrent calls cannot
                // hand out the same version.
                lock (this.Models)
                {
                    // The count starts at 0, so the first model added to an empty product gets
                    // version 1. Each later model gets one more than the highest existing key.
                    int v = 0;

                    foreach (int version in this.Models.Keys)
                    {
                        uint ver = (uint)version;
                        v = Math.Max(v, (int)ver);
                    }

                    model.Version = v + 1;
                    this.Models.Add(model.Version, model);
                }

                return model.Version;
            }
            catch (Exception e)
            {
                if (model == null) throw new ArgumentNullException("model", e);
                else throw;
            }
        }

        internal void AddModel(Model model, int version)
        {
            try
            {
                if (model.Product != this) throw new ArgumentException("This product must match specified model.Product.");

                // The version is assigned before the insert. If the key is taken, the model keeps
                // the new version even though it was not added.
                model.Version = version;
                this.Models.Add(model.Version, model);

            }
            catch (Exception e)
            {
                if (model == null) throw new ArgumentNullException("model", e);
                // When the insert failed because the version is already in use, the caller gets an
                // ArgumentException naming the version instead of the dictionary's own message.
                if (Models.ContainsKey(version)) throw new ArgumentException("version Is already taken by another model in this product.", "version");
                else throw;
            }
        }

        /// <summary>
        /// Returns the current model this product supports.
        /// </summary>
        /// <remarks>
        /// Returns null when this product has no model of the requested type.
        /// </remarks>
        public virtual TModel GetCurrentModel<TModel>() where TModel : Model
        {
            Model result = null;
            foreach (Model model in Models.Values)
            {
                if (model is TModel)
                {
                    // Among models of the requested type, the highest Version wins. The result is
                    // null when none match.
                    if (result == null) result = model;
                    else if (result.Version < model.Version) result = model;
                }
            }
            var m = result as TModel;

            return m;
        }


        /// <summary>
        /// Returns the current model this product supports.
        /// </summary>
        /// <remarks>
        /// Returns null when this product has no model of the requested type for the requested instrument.
        /// </remarks>
        /// <typeparam name="TModel">This influences the result:<para/>
        ///   Model, ICalibratorModel, IBaseModel, IStorageModel, ISpectrumModel, IReaderModel<para/>or a specialized
        /// product model type.</typeparam>
        /// <typeparam name="TSpectrophotometer">Type of the instrument of the model.</typeparam>
        public virtual TModel GetCurrentModel<TModel, TSpectrophotometer>() where TModel : Model
        {
            Model result = null;
            foreach (Model model in Models.Values)
            {
                // Only models whose instrument is of the requested type are considered. The
                // highest Version among them is returned.
                if (model is TModel && model != null && model.Instrument is TSpectrophotometer)
                {
                    if (result == null) result = model;
                    else if (result.Version < model.Version) result = model;
                }
            }
            var m = result as TModel;

            return m;
        }

        /// <summary>
        /// Product Name, used in lists and such
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        #region Fields
        /// <summary>
        /// Debugger display that shows ingredients and models as flat key and value rows.
        /// </summary>
        internal class DebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Product p;

            public int IngredientCount { get { return p.IngredientCount; } }
            public string ShortName { get { return p.ShortName; } }

            public DebugView(Product product)
            {
                p = product;
            }
            [DebuggerDisplay("Count = {p.IngredientCount}")]
            public DebugViewRootHidden<string, IngredientInfo>[] IngredientInfo
            {
                get
                {
                    var infos = new DebugViewRootHidden<string, IngredientInfo>[p.ingredients.Count];
                    int i = 0;
                    foreach (var pair in p.ingredients)
                    {
                        infos[i++] = new DebugViewRootHidden<string,IngredientInfo>(pair.Key, pair.Value);
                    }

                    return infos;
                }

            }

            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public DebugViewRootHidden<int,Model>[] Models
            {
                get
                {
                    var infos = new DebugViewRootHidden<int, Model>[p.Models.Count];
                    int i = 0;
                    foreach (var pair in p.Models)
                    {
                        infos[i++] = new DebugViewRootHidden<int,Model>(pair.Key, pair.Value);
                    }

                    return infos;

                }
            }
        }
        #endregion
    }
}
