/*
 * Orders toners for a product: the highest-concentration toner goes first, then the rest by the
 * product's ingredient sequence number and after that by ascending concentration. Overloads for
 * Fractal toners, mixtures and layers all feed into the IToner version, which is an iterator, so
 * nothing runs until the result is enumerated.
 */
namespace SELROTEC.GALMEREX.Fractal.Extensions
{
    using System.Collections.Generic;
    using System.Linq;
    using SELROTEC.GALMEREX.Fractal.Data;

    public static class TonerSortingExtensions
    {
        public static IEnumerable<IToner> SortToners(this IEnumerable<IToner> unsorted, Product product)
        {
            var unsortedList = unsorted.ToList();

            // An empty input makes First throw InvalidOperationException when enumeration starts;
            // if concentrations tie, the first such toner in input order is taken.
            var max = unsortedList.OrderByDescending(c => c.Concentration).First();
            yield return max;

            // Removal is by name, so any other entry sharing the leading toner's name is also
            // dropped. Example: A 0.5, B 0.3 with sequence 2, C 0.2 with sequence 1 gives A, C, B.
            foreach (var toner in unsortedList
                .Where(c => !c.Name.Equals(max.Name))
                .OrderBy(c => c.GetSequenceNumber(product))
                .ThenBy(c => c.Concentration))
            {
                yield return toner;
            }
        }

        public static IEnumerable<IToner> SortToners(this IEnumerable<SELROTEC.GALMEREX.Fractal.Toner> unsorted, Product product)
        {
            // Copies each name and concentration into a Data Toner so the IToner overload can sort
            // the sequence.
            return unsorted
                .Select(t => new Toner(t.Name, t.Concentration))
                .ToList<IToner>()
                .SortToners(product);
        }

        public static IEnumerable<IToner> SortToners(this Mixture unsorted)
        {
            var product = unsorted.Ingredients.Product;
            return unsorted.SortToners(product);
        }

        public static IEnumerable<IToner> SortToners(this ILayer unsorted, Product product)
        {
            return unsorted.Toners.SortToners(product);
        }

        private static uint GetSequenceNumber(this IToner toner, Product product)
        {
            // Toners that are not in the product, or any toner when the product is null, get
            // sequence 0 and so come right after the leading toner.
            if (product != null && product.Contains(toner.Name))
            {
                return product.GetIngredient(toner.Name).SequenceNumber;
            }

            return 0;
        }
    }
}
