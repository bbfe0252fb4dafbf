/*
 * Converts collections of color values into other color representations by reading a conversion
 * property, or calling a conversion method, on each element. There are two parallel sets of
 * extension methods. The GeometriesBase overloads build a new Geometries collection that keeps
 * each source key and stores the converted value under it. The IList overloads fill an array index
 * for index, and turn a failure on a null list into an ArgumentNullException. Every call allocates
 * a fresh result and keeps no state, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELROTEC.GALMEREX.Fractal.Extensions
{
    /// <summary>
    /// Every method here is a static extension method. The result size is always taken from the
    /// source Count, so an empty source gives an empty result rather than null.
    /// </summary>
    public static class ConversionExtensions
    {

        /// <summary>
        /// Each key is passed as the geometry argument of R.XYZ together with the shared cmf, so
        /// each value is converted under the geometry it is stored under. The list overload instead
        /// uses one geometry for every element.
        /// </summary>
        public static GeometriesBase<XYZ> XYZ(this GeometriesBase<R> r, CMF cmf)
        {
            // The result is presized to the source count; the loop adds exactly one entry per
            // source entry.
            var XYZs = new Geometries<XYZ>(r.Count);
            foreach (var item in r)
                XYZs.Add(item.Key, item.Value.XYZ(item.Key, cmf));

            return XYZs;
        }

        /// <summary>
        /// The conversion itself is the HSI property on Coordinate; this loop only copies keys
        /// across. There is no null handling here: a null items fails with NullReferenceException
        /// at items.Count, unlike the IList overloads, which wrap it.
        /// </summary>
        public static GeometriesBase<HSI> HSI<T>(this GeometriesBase<T> items) where T : Coordinate
        {
            var hsis = new Geometries<HSI>(items.Count);

            foreach (var item in items)
                hsis.Add(item.Key, item.Value.HSI);

            return hsis;
        }

        /// <summary>
        /// Same key-preserving pattern as HSI, reading the HSL property of each value.
        /// </summary>
        public static GeometriesBase<HSL> HSL<T>(this GeometriesBase<T> items) where T : Coordinate
        {
            var hsls = new Geometries<HSL>(items.Count);

            foreach (var item in items)
                hsls.Add(item.Key, item.Value.HSL);

            return hsls;
        }

        /// <summary>
        /// Same key-preserving pattern, reading the HSV property of each value.
        /// </summary>
        public static GeometriesBase<HSV> HSV<T>(this GeometriesBase<T> items) where T : Coordinate
        {
            var hsvs = new Geometries<HSV>(items.Count);

            foreach (var item in items)
                hsvs.Add(item.Key, item.Value.HSV);

            return hsvs;
        }

        /// <summary>
        /// Same key-preserving pattern, reading the Lab property of each value.
        /// </summary>
        public static GeometriesBase<Lab> Lab<T>(this GeometriesBase<T> items) where T : Coordinate
        {
            var labs = new Geometries<Lab>(items.Count);

            foreach (var item in items)
                labs.Add(item.Key, item.Value.Lab);

            return labs;
        }

        /// <summary>
        /// The method is named Lab2000 but reads the Lab00 property and returns Lab00 values; the
        /// IList counterpart is named Lab00.
        /// </summary>
        public static GeometriesBase<Lab00> Lab2000<T>(this GeometriesBase<T> items) where T : Coordinate
        {
            var labs = new Geometries<Lab00>(items.Count);

            foreach (var item in items)
                labs.Add(item.Key, item.Value.Lab00);

            return labs;
        }

        /// <summary>
        /// Same key-preserving pattern, reading the Lab9 property of each value.
        /// </summary>
        public static GeometriesBase<Lab9> Lab9<T>(this GeometriesBase<T> items) where T : Coordinate
        {
            var labs = new Geometries<Lab9>(items.Count);

            foreach (var item in items)
                labs.Add(item.Key, item.Value.Lab9);

            return labs;
        }

        /// <summary>
        /// Same key-preserving pattern, reading the LCh property of each value.
        /// </summary>
        public static GeometriesBase<LCh> LCh<T>(this GeometriesBase<T> items) where T : Coordinate
        {
            var lchs = new Geometries<LCh>(items.Count);

            foreach (var item in items)
                lchs.Add(item.Key, item.Value.LCh);

            return lchs;
        }

        /// <summary>
        /// Same key-preserving pattern, reading the Luv property of each value.
        /// </summary>
        public static GeometriesBase<Luv> Luv<T>(this GeometriesBase<T> items) where T : Coordinate
        {
            var luvs = new Geometries<Luv>(items.Count);

            foreach (var item in items)
                luvs.Add(item.Key, item.Value.Luv);

            return luvs;
        }

        /// <summary>
        /// Same key-preserving pattern, reading the Lxy property of each value.
        /// </summary>
        public static GeometriesBase<Lxy> Lxy<T>(this GeometriesBase<T> items) where T : Coordinate
        {
            var lxys = new Geometries<Lxy>(items.Count);

            foreach (var item in items)
                lxys.Add(item.Key, item.Value.Lxy);

            return lxys;
        }

        /// <summary>
        /// Same key-preserving pattern, reading the RGB property of each value.
        /// </summary>
        public static GeometriesBase<RGB> RGB<T>(this GeometriesBase<T> items) where T : Coordinate
        {
            var rgbs = new Geometries<RGB>(items.Count);

            foreach (var item in items)
                rgbs.Add(item.Key, item.Value.RGB);

            return rgbs;
        }

        /// <summary>
        /// This overload takes no CMF, so it differs from the R overload above. It reads the
        /// parameterless XYZ property of a Coordinate, and C# chooses between the two overloads by
        /// the source element type.
        /// </summary>
        public static GeometriesBase<XYZ> XYZ<T>(this GeometriesBase<T> items) where T : Coordinate
        {
            var XYZs = new Geometries<XYZ>(items.Count);

            foreach (var item in items)
                XYZs.Add(item.Key, item.Value.XYZ);

            return XYZs;
        }

        public static GeometriesBase<Yuv> Yuv<T>(this GeometriesBase<T> items) where T : Coordinate
        {
            var yuvs = new Geometries<Yuv>(items.Count);

            foreach (var item in items)
                yuvs.Add(item.Key, item.Value.Yuv);

            return yuvs;
        }

        public static GeometriesBase<Yxy> Yxy<T>(this GeometriesBase<T> items) where T : Coordinate
        {
            var yxys = new Geometries<Yxy>(items.Count);

            foreach (var item in items)
                yxys.Add(item.Key, item.Value.Yxy);

            return yxys;
        }

        /// <summary>
        /// Same key-preserving pattern, reading the UVW property of each value.
        /// </summary>
        public static GeometriesBase<UVW> UVW<T>(this GeometriesBase<T> items) where T : Coordinate
        {
            var yxys = new Geometries<UVW>(items.Count);

            foreach (var item in items)
                yxys.Add(item.Key, item.Value.UVW);

            return yxys;
        }

        /// <summary>
        /// Unlike the other conversions, this one yields strings: each entry holds the ACC property
        /// of its value under the same key.
        /// </summary>
        public static GeometriesBase<String> ACC<T>(this GeometriesBase<T> items) where T : Coordinate
        {
            var accs = new Geometries<String>(items.Count);

            foreach (var item in items)
                accs.Add(item.Key, item.Value.ACC);

            return accs;
        }

        /// <summary>
        /// Applies one geo and one cmf to every element, so array slot i holds the result for r[i].
        /// For example, a three-element list gives a three-element array in the same order.
        /// </summary>
        public static XYZ[] XYZ(this IList<R> r, Geometry geo, CMF cmf)
        {
            try
            {
                // For an empty list this allocates a zero-length array and the loop body never
                // runs.
                var XYZs = new XYZ[r.Count];

                for (int i = 0; i < r.Count; i++)
                    XYZs[i] = r[i].XYZ(geo, cmf);

                return XYZs;
            }
            catch (Exception ex)
            {
                // A null list makes r.Count throw before anything else runs. This check turns that
                // into ArgumentNullException with the original exception as inner. A null element,
                // or a failure inside R.XYZ, reaches the else branch because r itself is not null,
                // and is thrown again unchanged in type.
                if (r == null) throw new ArgumentNullException(nameof(r), ex);
                else throw ex;
            }
        }

        /// <summary>
        /// This is the array form of the HSI conversion. It uses the same try/catch shape as every
        /// IList overload below: the catch only relabels the case where the list itself is null.
        /// </summary>
        public static HSI[] HSI<T>(this IList<T> items) where T : Coordinate
        {
            try
            {
                // The array length is fixed from Count before the loop, so index i of the result
                // always matches index i of the source.
                var hsis = new HSI[items.Count];


                for (int i = 0; i < items.Count; i++)
                    hsis[i] = items[i].HSI;

                return hsis;
            }
            catch (Exception ex)
            {
                // A null element makes items[i].HSI throw inside the loop. Since items is not
                // null, that exception takes the else branch rather than becoming
                // ArgumentNullException.
                if (items == null) throw new ArgumentNullException(nameof(items), ex);
                else throw ex;
            }
        }

        /// <summary>
        /// This is the array form of HSL, with the same null-list handling as HSI.
        /// </summary>
        public static HSL[] HSL<T>(this IList<T> items) where T : Coordinate
        {
            try
            {
                var hsls = new HSL[items.Count];


                for (int i = 0; i < items.Count; i++)
                    hsls[i] = items[i].HSL;

                return hsls;
            }
            catch (Exception ex)
            {
                if (items == null) throw new ArgumentNullException(nameof(items), ex);
                else throw ex;
            }
        }

        /// <summary>
        /// This is the array form of HSV, with the same null-list handling.
        /// </summary>
        public static HSV[] HSV<T>(this IList<T> items) where T : Coordinate
        {
            try
            {
                var hsvs = new HSV[items.Count];

                for (int i = 0; i < items.Count; i++)
                    hsvs[i] = items[i].HSV;


                return hsvs;
            }
            catch (Exception ex)
            {
                if (items == null) throw new ArgumentNullException(nameof(items), ex);
                else throw ex;
            }
        }

        /// <summary>
        /// This is the array form of Lab, with the same null-list handling.
        /// </summary>
        public static Lab[] Lab<T>(this IList<T> items) where T : Coordinate
        {
            try
            {
                var labs = new Lab[items.Count];


                for (int i = 0; i < items.Count; i++)
                    labs[i] = items[i].Lab;

                return labs;
            }
            catch (Exception ex)
            {
                if (items == null) throw new ArgumentNullException(nameof(items), ex);
                else throw ex;
            }
        }

        /// <summary>
        /// This is the array form of Lab00; its keyed counterpart is named Lab2000.
        /// </summary>
        public static Lab00[] Lab00<T>(this IList<T> items) where T : Coordinate
        {
            try
            {
                var labs = new Lab00[items.Count];


                for (int i = 0; i < items.Count; i++)
                    labs[i] = items[i].Lab00;

                return labs;
            }
            catch (Exception ex)
            {
                if (items == null) throw new ArgumentNullException(nameof(items), ex);
                else throw ex;
            }
        }

        /// <summary>
        /// This is the array form of Lab9, with the same null-list handling.
        /// </summary>
        public static Lab9[] Lab9<T>(this IList<T> items) where T : Coordinate
        {
            try
            {
                var labs = new Lab9[items.Count];


                for (int i = 0; i < items.Count; i++)
                    labs[i] = items[i].Lab9;

                return labs;
            }
            catch (Exception ex)
            {
                if (items == null) throw new ArgumentNullException(nameof(items), ex);
                else throw ex;
            }
        }

        /// <summary>
        /// This is the array form of LCh, with the same null-list handling.
        /// </summary>
        public static LCh[] LCh<T>(this IList<T> items) where T : Coordinate
        {
            try
            {
                var lchs = new LCh[items.Count];

                for (int i = 0; i < items.Count; i++)
                    lchs[i] = items[i].LCh;

                return lchs;
            }
            catch (Exception ex)
            {
                if (items == null) throw new ArgumentNullException(nameof(items), ex);
                else throw ex;
            }
        }

        /// <summary>
        /// This is the array form of Luv, with the same null-list handling.
        /// </summary>
        public static Luv[] Luv<T>(this IList<T> items) where T : Coordinate
        {
            try
            {
                var luvs = new Luv[items.Count];

                for (int i = 0; i < items.Count; i++)
                    luvs[i] = items[i].Luv;

                return luvs;
            }
            catch (Exception ex)
            {
                if (items == null) throw new ArgumentNullException(nameof(items), ex);
                else throw ex;
            }
        }

        /// <summary>
        /// This is the array form of Lxy, with the same null-list handling.
        /// </summary>
        public static Lxy[] Lxy<T>(this IList<T> items) where T : Coordinate
        {
            try
            {
                var lxys = new Lxy[items.Count];

                for (int i = 0; i < items.Count; i++)
                    lxys[i] = items[i].Lxy;

                return lxys;
            }
            catch (Exception ex)
            {
                if (items == null) throw new ArgumentNullException(nameof(items), ex);
                else throw ex;
            }
        }

        /// <summary>
        /// This is the array form of RGB, with the same null-list handling.
        /// </summary>
        public static RGB[] RGB<T>(this IList<T> items) where T : Coordinate
        {
            try
            {
                var rgbs = new RGB[items.Count];

                for (int i = 0; i < items.Count; i++)
                    rgbs[i] = items[i].RGB;

                return rgbs;
            }
            catch (Exception ex)
            {
                if (items == null) throw new ArgumentNullException(nameof(items), ex);
                else throw ex;
            }
        }

        /// <summary>
        /// This reads the parameterless XYZ property, unlike the R overload that takes a geometry
        /// and a cmf.
        /// </summary>
        public static XYZ[] XYZ<T>(this IList<T> items) where T : Coordinate
        {
            try
            {
                var XYZs = new XYZ[items.Count];

                for (int i = 0; i < items.Count; i++)
                    XYZs[i] = items[i].XYZ;

                return XYZs;
            }
            catch (Exception ex)
            {
                if (items == null) throw new ArgumentNullException(nameof(items), ex);
                else throw ex;
            }
        }

        /// <summary>
        /// This is the array form of Yuv, with the same null-list handling.
        /// </summary>
        public static Yuv[] Yuv<T>(this IList<T> items) where T : Coordinate
        {
            try
            {
                var yuvs = new Yuv[items.Count];

                for (int i = 0; i < items.Count; i++)
                    yuvs[i] = items[i].Yuv;

                return yuvs;
            }
            catch (Exception ex)
            {
                if (items == null) throw new ArgumentNullException(nameof(items), ex);
                else throw ex;
            }
        }

        /// <summary>
        /// This is the array form of Yxy, with the same null-list handling.
        /// </summary>
        public static Yxy[] Yxy<T>(this IList<T> items) where T : Coordinate
        {
            try
            {
                var yxys = new Yxy[items.Count];

                for (int i = 0; i < items.Count; i++)
                    yxys[i] = items[i].Yxy;

                return yxys;
            }
            catch (Exception ex)
            {
                if (items == null) throw new ArgumentNullException(nameof(items), ex);
                else throw ex;
            }
        }

        /// <summary>
        /// This is the array form of UVW, with the same null-list handling.
        /// </summary>
        public static UVW[] UVW<T>(this IList<T> items) where T : Coordinate
        {
            try
            {
                var yxys = new UVW[items.Count];

                for (int i = 0; i < items.Count; i++)
                    yxys[i] = items[i].UVW;

                return yxys;
            }
            catch (Exception ex)
            {
                if (items == null) throw new ArgumentNullException(nameof(items), ex);
                else throw ex;
            }
        }

        /// <summary>
        /// This returns the ACC string of each element by position, with the same null-list
        /// handling as the other array conversions.
        /// </summary>
        public static String[] ACC<T>(this IList<T> items) where T : Coordinate
        {
            try
            {
                var yxys = new String[items.Count];

                for (int i = 0; i < items.Count; i++)
                    yxys[i] = items[i].ACC;

                return yxys;
            }
            catch (Exception ex)
            {
                if (items == null) throw new ArgumentNullException(nameof(items), ex);
                else throw ex;
            }
        }
    }
}
