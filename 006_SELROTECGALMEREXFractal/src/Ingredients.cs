using System;
using System.Collections.Generic;

namespace SELROTEC.GALMEREX.Fractal
{
	/// <summary>
	/// An ordinally sorted set of distinct ingredient names of one <see cref="Product"/>. A
	/// <see cref="Mixture"/> keeps its concentrations in the same order, so an index here is an
	/// index into its concentrations.
	/// </summary>
	public class Ingredients : IStreamable, IBaseIngredientProvider
	{
		private readonly string[] names;

		/// <summary>Gets the product the names belong to.</summary>
		public Product Product { get; private set; }

		/// <summary>
		/// Gets the XOR of the names' hash codes. String hashes are randomised per process, so this
		/// value is never written to a stream; it is recomputed when decoding.
		/// </summary>
		public int HashCode { get; private set; }

		/// <summary>Creates an empty set.</summary>
		public Ingredients(Product product)
			: this(product, 0, false, false, false, new string[0])
		{ }

		/// <summary>Creates a set of the given names, sorted ordinally, without nulls and duplicates.</summary>
		public Ingredients(Product product, params string[] ingredients)
			: this(product, Hash(ingredients), true, true, false, ingredients)
		{ }

		/// <summary>Creates a set of the given names, sorted ordinally, without nulls and duplicates.</summary>
		public Ingredients(Product product, IEnumerable<string> ingredients)
			: this(product, new List<string>(ingredients).ToArray())
		{ }

		/// <summary>Creates a set of the given names with a precomputed XOR hash of the names.</summary>
		public Ingredients(Product product, string[] ingredients, int hash)
			: this(product, hash, true, true, false, ingredients)
		{ }

		/// <summary>
		/// Creates a set of names.
		/// </summary>
		/// <param name="product">Product the names belong to.</param>
		/// <param name="hash">XOR of the names' hash codes.</param>
		/// <param name="copy">Copy the array instead of keeping it.</param>
		/// <param name="sort">Sort ordinally and drop nulls and duplicates; without it the names must already be so.</param>
		/// <param name="verify">Reject names the product does not define.</param>
		/// <param name="ingredients">The names.</param>
		public Ingredients(Product product, int hash, bool copy, bool sort, bool verify, params string[] ingredients)
		{
			if (product == null) throw new ArgumentNullException("product");
			if (ingredients == null) throw new ArgumentNullException("ingredients");
			Product = product;
			names = copy || sort ? (string[])ingredients.Clone() : ingredients;
			HashCode = hash;
			if (sort)
			{
				Array.Sort(names, StringComparer.Ordinal);
				int n = 0;
				for (int i = 0; i < names.Length; i++)
					if (names[i] != null && (n == 0 || names[n - 1] != names[i]))
						names[n++] = names[i];
				if (n != names.Length)
				{
					// A dropped duplicate cancelled its own hash in the caller's XOR.
					Array.Resize(ref names, n);
					HashCode = Hash(names);
				}
			}
			if (verify)
				foreach (var name in names)
					if (!product.Contains(name))
						throw new ArgumentException("Product does not define ingredient " + name + ".", "ingredients");
		}

		private static int Hash(string[] ingredients)
		{
			int hash = 0;
			if (ingredients != null)
				foreach (var name in ingredients)
					if (name != null)
						hash ^= name.GetHashCode();
			return hash;
		}

		/// <summary>Gets the number of names.</summary>
		public int Count { get { return names.Length; } }

		/// <summary>Gets the name at the index.</summary>
		public string this[int index] { get { return names[index]; } }

		/// <summary>
		/// Gets the index of the name, or the bitwise complement of the index where it would be
		/// inserted when absent.
		/// </summary>
		public int this[string ingredient] { get { return Array.BinarySearch(names, ingredient, StringComparer.Ordinal); } }

		/// <summary>Counts the names two sets share.</summary>
		public static int Matching(Ingredients a, Ingredients b)
		{
			int count = 0;
			for (int i = 0, j = 0; i < a.names.Length && j < b.names.Length;)
			{
				int c = string.CompareOrdinal(a.names[i], b.names[j]);
				if (c < 0) i++;
				else if (c > 0) j++;
				else { count++; i++; j++; }
			}
			return count;
		}

		/// <summary>Gets the names this set shares with the other, in order.</summary>
		public IEnumerable<string> GetMatching(Ingredients other)
		{
			if (other == null) throw new ArgumentNullException("other");
			for (int i = 0, j = 0; i < names.Length && j < other.names.Length;)
			{
				int c = string.CompareOrdinal(names[i], other.names[j]);
				if (c < 0) i++;
				else if (c > 0) j++;
				else { yield return names[i]; i++; j++; }
			}
		}

		public bool Contains(string ingredient)
		{
			if (ingredient == null) throw new ArgumentNullException("ingredient");
			return this[ingredient] >= 0;
		}

		/// <summary>Tests whether every name of the other set is in this one.</summary>
		public bool Contains(Ingredients other)
		{
			if (other == null) throw new ArgumentNullException("other");
			return Matching(this, other) == other.Count;
		}

		public IEnumerable<string> GetIngredients()
		{
			return (IEnumerable<string>)names.Clone();
		}

		/// <summary>Gets the names whose product ingredient type has any of the given type bits.</summary>
		public IEnumerable<string> GetIngredients(IngredientType types)
		{
			return Product.GetIngredients(names, true, types);
		}

		/// <summary>Returns a set with the name added.</summary>
		public static Ingredients operator +(Ingredients ingredients, string ingredient)
		{
			if (ingredient == null) throw new ArgumentNullException("ingredient");
			int i = ingredients[ingredient];
			if (i >= 0) return ingredients;
			i = ~i;
			var list = new string[ingredients.names.Length + 1];
			Array.Copy(ingredients.names, 0, list, 0, i);
			list[i] = ingredient;
			Array.Copy(ingredients.names, i, list, i + 1, ingredients.names.Length - i);
			return new Ingredients(ingredients.Product, ingredients.HashCode ^ ingredient.GetHashCode(), false, false, false, list);
		}

		/// <summary>Equal when of the same product and with the same names.</summary>
		public override bool Equals(object obj)
		{
			var other = obj as Ingredients;
			if (ReferenceEquals(other, this)) return true;
			if (other == null || other.HashCode != HashCode || other.names.Length != names.Length || !ReferenceEquals(other.Product, Product))
				return false;
			for (int i = 0; i < names.Length; i++)
				if (!string.Equals(names[i], other.names[i], StringComparison.Ordinal))
					return false;
			return true;
		}

		public override int GetHashCode()
		{
			return HashCode;
		}

		public override string ToString()
		{
			return string.Join(", ", names);
		}

		#region IStreamable
		protected Ingredients(DecodeContext context)
		{
			// Registered first, so a back-reference met while decoding the product resolves here.
			context.Add(this);
			int version = context.ReadInt32();
			if (version != 0)
				throw new StreamableException("Version " + version + " of " + GetType().Name + " cannot be un-streamed.");
			Product = context.Decode<Product>();
			names = new string[context.ReadInt32()];
			for (int i = 0; i < names.Length; i++)
				names[i] = context.ReadString();
			HashCode = Hash(names);
		}

		public static Ingredients Decode(DecodeContext context)
		{
			try
			{
				// A negative index marks a new object; otherwise it refers to one already decoded.
				int index = context.ReadInt32();
				return index < 0 ? new Ingredients(context) : (Ingredients)context[index];
			}
			catch (Exception e)
			{
				if (context == null) throw new ArgumentNullException("context", e);
				throw;
			}
		}

		public bool Encode(EncodeContext context)
		{
			try
			{
				int index = context[this];
				context.Write(index);
				if (index < 0)
				{
					context.Add(this);
					context.Write(0); // version
					context.Encode(Product);
					context.Write(names.Length);
					foreach (var name in names)
						context.Write(name);
				}
				return index >= 0;
			}
			catch (Exception e)
			{
				if (context == null) throw new ArgumentNullException("context", e);
				throw;
			}
		}
		#endregion
	}
}
