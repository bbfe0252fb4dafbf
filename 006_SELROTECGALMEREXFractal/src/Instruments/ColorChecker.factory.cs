/*
 * Supplies the fixed data and factory behavior for a spectrophotometer type that measures at three
 * geometries: one 16-point wavelength range, three Geometry keys, a set of LCH weights and a set
 * of canned reflectance references. Every table is built through Create, which keys three values
 * by Geo25, Geo45 and Geo110 in that order, so each reference lists its three R spectra in that
 * same order. The static constructor registers the type under LongName, and it runs only after all
 * static field initializers have filled the tables. Instances hand the references dictionary to
 * the SpectrophotometerType base, either directly or while reading from a DecodeContext. The
 * overrides return the shared static tables, or wrap geometry collections in ColorChecker<T> for
 * new measurements and re-created collections.
 */
using System;
using System.Collections.Generic;
using SELROTEC.GALMEREX.Fractal.Data;
using SELROTEC.GALMEREX.Fractal.Exceptions;
using System.Collections.ObjectModel;

namespace SELROTEC.GALMEREX.Fractal.Instruments {
  /// <summary>
  /// Marked serializable so instances can go through .NET serialization. All of its data lives in
  /// static fields shared by every instance, so instances add no state beyond what the base
  /// constructors store.
  /// </summary>
  [Serializable]
  public class ColorCheckerFactory : SpectrophotometerType {

    /// <summary>
    /// A single name serves as the registration key in the static constructor and as the ToString
    /// result, so changing it changes both.
    /// </summary>
    public const    string LongName                           = "ColorChecker";

    #region Canned
    #region Geometries

    /// <summary>
    /// Static readonly fields are initialized in textual order, so Range and the three geometries
    /// must stay above every Create call below. If they moved lower, Create would key the tables
    /// with null geometries and every reference spectrum would receive a null range.
    /// The arrays hold 16 values from 400 to 700 nm, so the range is 16 points 20 nm apart. The
    /// geometries illuminate at 45 degrees and view at 20, 0 and 65 degrees (the last across the
    /// normal), giving the aspecular angles 25, 45 and 110 that lookups by AspecularAngle expect.
    /// The spot is not given (0).
    /// </summary>
    public static readonly Range Range                        = new Range(400, 16, 20);
    public static readonly Geometry Geo25                     = new Geometry(45, 20, 0, 0);
    public static readonly Geometry Geo45                     = new Geometry(45, 0, 0, 0);
    public static readonly Geometry Geo110                    = new Geometry(45, 65, 180, 0);

    /// <summary>
    /// The read-only wrapper lists the geometries in the same order as Create's parameters and as
    /// the three spectra of each reference. Callers can enumerate it but cannot add or remove
    /// geometries.
    /// </summary>
    public static readonly ReadOnlyCollection<Geometry> Geometries = new ReadOnlyCollection<Geometry>(new Geometry[] { Geo25, Geo45, Geo110 });

    #endregion
    #region LCH Weights

    /// <summary>
    /// Holds one LCHweights per geometry, in Create's order, so the 110-degree entry is the third
    /// argument. The Wade property returns this same shared object. Because it is initialized after
    /// Range and the geometries, its keys are already set when Create runs.
    /// </summary>
    public static readonly ColorChecker<LCHweights> Wade2005 = Create<LCHweights>(
        new LCHweights(1f, 0.30313588850174217, 3f, 1f), //G 25 degree illumination
        new LCHweights(1f, 0.2613240418118467, 3f, 1f), //G 45 degree illumination
        new LCHweights(1f, 0.4355400696864111, 2f, 3f)  //G 110 degree illumination
      );
    #endregion
    #region Black Reference

    #region Leneta Black

    /// <summary>
    /// T is inferred as R from the arguments, which gives the same result as the explicit
    /// Create&lt;R&gt; calls used for the other references. Each array has one entry per point of
    /// Range, so index i is 400 + 20·i nm; index 5, for example, is 500 nm.
    /// </summary>
    public static readonly ColorChecker<R> LenetaBlack = Create(
        new R(
              0
            , Range
            , new double[] {
                  0.015333333, 0.015433333, 0.015833333, 0.016, 0.015966667, 0.0161, 0.016033333, 0.016066667, 0.016133333, 0.015966667, 0.016066666, 0.0162, 0.016533333, 0.016933333, 0.017366667, 0.018066667 
                }
          )
        , new R(
              0
            , Range
            , new double[] {
                  0.0078, 0.008, 0.008133333, 0.008266667, 0.008166667, 0.008333333, 0.0083, 0.008, 0.007733333, 0.007766667, 0.007766667, 0.007766667, 0.008033333, 0.0085, 0.009, 0.009766667
              }
          )
        , new R(
              0
            , Range
            , new double[] {
                  0.0072, 0.007566667, 0.007666667, 0.0077, 0.007633333, 0.007633333, 0.007533333, 0.007166667, 0.006966667, 0.006666667 , 0.0067, 0.006733333, 0.0069, 0.007, 0.007433333, 0.008266667
               }
          )
      );
    #endregion
    #region Leneta White

    /// <summary>
    /// Built the same way as LenetaBlack. It is stored in references under the key "Leneta White",
    /// which is the name callers look it up by.
    /// </summary>
    public static readonly ColorChecker<R> LenetaWhite = Create<R>(
        new R(
              0
            , Range
            , new double[] {
                  0.644833349,0.714800008,0.754233348,0.779800008, 0.79746666,0.81096667,0.819400024,0.823400014,0.821700007,0.820833333,0.823466644,0.82850001,0.842366689,0.851933339,0.852266668,0.852666651
                }
          )
        , new R(
              0
            , Range
            , new double[] {
                  0.637699992,0.70653333,0.746766688,0.772633311,0.790199992,0.803966675, 0.81253334,0.816800003,0.814966685,0.813799998,0.816833344,0.82206665,0.835300013,0.845133362,0.84403333,0.844366684
              }
          )
        , new R(
              0,
              Range,
              new double[] {
                  0.639200007,0.710333354,0.749800008,0.774933345,0.791266658,0.804633331,0.813233337,0.817433345,0.817033335,0.81706665,0.820500005,0.826299973,0.84,0.8489667,0.849033356,0.849733327
              }
          )
      );
    #endregion
    #region Tin

    /// <summary>
    /// Besides its "Tin" entry in references, this is the object the Background override returns.
    /// Replacing it therefore changes the background for every instance at once.
    /// </summary>
    public static readonly ColorChecker<R> Tin = Create<R>(
        new R(
              0
            , Range
            , new double[] {
                0.458966675,0.802966665,0.853333333,0.847766647,0.840566661,0.834166641,0.824533335,0.813766683,0.804133352,0.793700002,0.783066686,0.771233317,0.761200002,0.749699987,0.736333313,0.722766673
                }
              )
        , new R(
              0
            , Range
            , new double[] {
                0.399166667,0.745833333,0.796466675,0.790666682,0.782933324,0.775766678,0.765633341,0.754399999,0.743899994,0.732299983,0.720866648,0.708666687,0.696833344,0.684133352,0.668733342,0.65403333 
              }
          )
        , new R(
              0
            , Range
            , new double[] {
                0.459233335,0.833866653,0.878299993,0.865166677, 0.85046669,0.838133341,0.823366674,0.807966665,0.794266663,0.779966685,0.765799993,0.751133347,0.737766673,0.722133331,0.704900004,0.687899984
              }
          )
      );

    #endregion
    #endregion
    #region X-Rite Passport Color References

    #region CBP-004
    /// <summary>
    /// The first of the CBP references. Its three spectra are keyed through Create to Geo25, Geo45
    /// and Geo110 in that order, and it is stored in references as "CBP-004".
    /// </summary>
    public static readonly ColorChecker<R> CBP004 = Create<R>(
        new R(
             0
           , Range
           , new double[] {
               0.3518,0.5256,0.5522,0.5592,0.5607,0.5644,0.568 ,0.5693,0.5702,0.5674,0.5643,0.5604,0.5562,0.5499,0.5418,0.5351
            }
          )

        , new R (
             0
           , Range
           , new double[] {
                0.3214,0.4946,0.5212,0.5284,0.5297,0.5336,0.5373,0.5396,0.5407,0.5385,0.5359,0.5327,0.5287,0.5226,0.5144,0.5077
             }
          )
        , new R(
             0
           , Range
           , new double[] {
               0.3625,0.533, 0.5538,0.5561,0.554,0.5553,0.5568,0.5574,0.5573,0.5542,0.5511,0.5473,0.5439,0.5378,0.5298,0.5233
             }
          )
     );
    #endregion
    #region CBP-006
    /// <summary>
    /// Stored in references as "CBP-006". Its first and third arrays are written on one line but
    /// still hold 16 values, one per Range point.
    /// </summary>
    public static readonly ColorChecker<R> CBP006 = Create<R>(
        new R(
              0
            , Range
            , new double[] {0.2837,0.4099,0.4297,0.434,0.4315,0.4319,0.4334,0.4326,0.43,0.4239,0.4175,0.4109,0.404,0.3955,0.3867,0.3789}
          )
        , new R(
              0
            , Range
            , new double[] {
                0.2724,0.3978,0.417,0.4212,0.4184,0.4184,0.4199,0.4195,0.4165,0.4109,0.4046,0.3983,0.3915,0.383,0.3745,0.3666
              }
          )
        , new R(
              0,
              Range,
              new double[] {0.3117,0.4342,0.4474,0.4469,0.4406,0.4386,0.4379,0.4354,0.4322,0.4254,0.4187,0.412,0.4053,0.3969,0.3881,0.3799}
          )
      );
    #endregion
    #region CBP-019
    /// <summary>
    /// Stored in references as "CBP-019". As with every reference, the second spectrum is the one
    /// Create keys to Geo45.
    /// </summary>
    public static readonly ColorChecker<R> CBP019 = Create<R>(
        new R(
               0
             , Range
             , new double[] {
                  0.0848, 0.096, 0.0968, 0.0971, 0.0962, 0.0962, 0.0964,  0.097, 0.0989, 0.0994, 0.0988, 0.0976, 0.0959, 0.0942, 0.092, 0.0906
             }
          )
        , new R(
              0
            , Range
            , new double[] {
                  0.0821, 0.0924,  0.093, 0.0928, 0.0919, 0.0917, 0.0917,  0.0924, 0.094, 0.0946, 0.094, 0.0927, 0.091, 0.0893, 0.0872, 0.086
            }
          )
        , new R(
              0,
              Range,
              new double[] {
                  0.1041, 0.1129, 0.1106, 0.1078, 0.1051, 0.1037, 0.1029, 0.1028, 0.104, 0.104, 0.1028, 0.1015, 0.0998, 0.0977, 0.0955, 0.094
             }
          )
        );
    #endregion
    #region CBP-020
    /// <summary>
    /// Stored in references as "CBP-020". Lookups by that string reach this object through the
    /// dictionary passed to the base constructor.
    /// </summary>
    public static readonly ColorChecker<R> CBP020 = Create<R>(
        new R(
             0
           , Range
           , new double[] {
                 0.0555,0.0587,0.0595,0.0593,0.0588,0.0584,0.0581,0.0576,0.0574,0.0563,0.0556,0.0547,0.0538,0.0524,0.0513,0.0507
            }
          )
        , new R(
              0
            , Range
            , new double[] {
                  0.0473,0.0507,0.0511,0.0508,0.0502,0.0496,0.0494,0.0489,0.0486,0.0477,0.0469,0.0463,0.0455,0.0442,0.0432,0.0429
          }
          )
        , new R(
              0
            , Range
            , new double[] {
                  0.0597,0.0621,0.0615,0.0602,0.0586,0.0575,0.0567,0.0557, 0.055,0.0539, 0.053, 0.052,0.0509,0.0496,0.0486,0.0484 
            }
          )
      );
    #endregion
    #region CBP-022
    /// <summary>
    /// Stored in references as "CBP-022". The three R objects share the one static Range instance,
    /// not three separate copies.
    /// </summary>
    public static readonly ColorChecker<R> CBP022 = Create<R>(
        new R(
              0
            , Range
            , new double[] {
                  0.1724, 0.2305, 0.2761, 0.3089, 0.3233, 0.3566, 0.418, 0.4884, 0.5304, 0.5356, 0.5209, 0.4971, 0.4797, 0.4678, 0.4673, 0.4709
            }
          )
        , new R(
              0
            , Range
            , new double[] {
                  0.1673, 0.2243, 0.2691, 0.3011, 0.3154, 0.3484, 0.4096,  0.48, 0.5219, 0.5273, 0.5124,  0.489, 0.4717, 0.4598, 0.4592, 0.4629
            }
          )
        , new R(
              0,
              Range,
              new double[] {
                  0.1988, 0.2541, 0.2948, 0.3238, 0.3352, 0.3662, 0.4253, 0.4932, 0.5334, 0.5376, 0.5227, 0.4996, 0.4828, 0.471, 0.4702, 0.4739
            }
          )
        );
    #endregion
    #region CBP-024
    /// <summary>
    /// Stored in references as "CBP-024". Swapping the order of its three R arguments would attach
    /// each spectrum to the wrong geometry, and nothing in Create would detect it.
    /// </summary>
    public static readonly ColorChecker<R> CBP024 = Create<R>(
        new R(
              0
            , Range
            , new double[] {
                    0.1213,   0.14, 0.1511, 0.1791, 0.2431, 0.3429,  0.416, 0.4616, 0.5269, 0.6066, 0.6544, 0.6643,  0.662, 0.6498, 0.6351, 0.6215
            }
          )
        , new R(
              0
            , Range
            , new double[] {
                  0.1088, 0.1272, 0.1378, 0.1652, 0.2289, 0.3281,  0.401, 0.4472, 0.5123, 0.5927, 0.6407, 0.6508, 0.6486, 0.6368, 0.6223, 0.6086
            }
          )
        , new R(
              0,
              Range,
              new double[] {
                  0.136, 0.1525, 0.1599, 0.1855, 0.2485, 0.3467,  0.418, 0.4619, 0.5249, 0.6022, 0.6486, 0.6584, 0.6561, 0.6441, 0.6295, 0.6161
             }
          )
        );
    #endregion
    #region CBP-025
    /// <summary>
    /// Stored in references as "CBP-025". Its third spectrum is keyed to Geo110, the geometry whose
    /// aspecular angle is 110.
    /// </summary>
    public static readonly ColorChecker<R> CBP025 = Create<R>(
        new R(
              0
            , Range
            , new double[] {
               0.1371, 0.1606, 0.1737,  0.207, 0.2876, 0.4255,  0.537, 0.5949, 0.6591, 0.7347, 0.7789, 0.7872, 0.7845,   0.77, 0.7526, 0.7366
              }
          )
        , new R(
              0
            , Range
            , new double[] {
                0.124, 0.1464, 0.1591, 0.1919, 0.2719, 0.4095, 0.5211, 0.5794, 0.6438, 0.7198, 0.7641, 0.7727, 0.7702, 0.7561, 0.7385, 0.7223
             }
          )
        , new R(
              0,
              Range,
              new double[] {
                  0.1524, 0.1730, 0.1819, 0.2127, 0.2915, 0.4270, 0.5354, 0.5909, 0.6526, 0.7251, 0.7677, 0.7763, 0.7738, 0.7598, 0.7423, 0.7268
            }
          )
      );
    #endregion
    #region CBP-026
    /// <summary>
    /// Stored in references as "CBP-026". It follows the same R(0, Range, values) pattern as every
    /// other reference.
    /// </summary>
    public static readonly ColorChecker<R> CBP026 = Create<R>(
        new R(
              0
            , Range
            , new double[] {
                0.0644, 0.0777, 0.1005, 0.1178, 0.1254, 0.1472, 0.1925, 0.2574, 0.3159, 0.3466, 0.3523, 0.3459, 0.3382, 0.3309, 0.3253, 0.3224
              }
          )
        , new R(
             0
            , Range
            , new double[] {
                0.0561, 0.0692, 0.0912, 0.1081, 0.1158, 0.1372, 0.1824, 0.2470, 0.3053, 0.3362, 0.3419, 0.3358, 0.3285, 0.3213, 0.3159, 0.3129
             }
          )
        , new R(
              0,
              Range,
              new double[] {
                  0.0678, 0.0805, 0.1026, 0.1192, 0.1260, 0.1474, 0.1926, 0.2571, 0.3148, 0.3449, 0.3506, 0.3447, 0.3376, 0.3305, 0.3249, 0.3220
            }
          )
      );
    #endregion
    #region CBP-029
    /// <summary>
    /// Stored in references as "CBP-029".
    /// </summary>
    public static readonly ColorChecker<R> CBP029 = Create<R>(
        new R(
               0
             , Range
             , new double[] {
                  0.0546, 0.0577, 0.0620, 0.0718, 0.0886, 0.1077, 0.1184, 0.1282, 0.1488, 0.1692, 0.1760, 0.1744, 0.1706, 0.1659, 0.1615, 0.1579
                }
          )
        , new R(
               0
             , Range
             , new double[] {
                0.0452, 0.0483, 0.0522, 0.0615, 0.0781, 0.0966, 0.1072, 0.1170, 0.1371, 0.1575, 0.1646, 0.1629, 0.1592, 0.1548, 0.1504, 0.1468
              }
          )
        , new R(
              0
            , Range
            , new double[] {
                0.0586, 0.0607, 0.0633, 0.0721, 0.0887, 0.1076, 0.1179, 0.1274, 0.1481, 0.1684, 0.1752, 0.1733, 0.1696, 0.1649, 0.1602, 0.1565
              }
          )
        );
    #endregion
    #region CBP-032
    /// <summary>
    /// Stored in references as "CBP-032".
    /// </summary>
    public static readonly ColorChecker<R> CBP032 = Create<R>(
        new R(
               0
             , Range
             , new double[] {
                 0.0577, 0.0550, 0.0518, 0.0487, 0.0469, 0.0441, 0.0435, 0.0466, 0.0618, 0.0806, 0.0867, 0.0851, 0.0822, 0.0788, 0.0762, 0.0740
                }
          )
        , new R(
               0
             , Range
             , new double[] {
                 0.0501, 0.0475, 0.0445, 0.0415, 0.0397, 0.0370, 0.0367, 0.0398, 0.0543, 0.0728, 0.0787, 0.0774, 0.0746, 0.0714, 0.0690, 0.0671 
             }
          )
        , new R(
              0
            , Range
            , new double[] {
                0.0594, 0.0557, 0.0513, 0.0475, 0.0451, 0.0422, 0.0414, 0.0443, 0.0596, 0.0787, 0.0848, 0.0832, 0.0804, 0.0770, 0.0746, 0.0726
              }
          )
        );
    #endregion
    #region CBP-034
    /// <summary>
    /// Stored in references as "CBP-034".
    /// </summary>
    public static readonly ColorChecker<R> CBP034 = Create<R>(
        new R(
              0
            , Range
            , new double[] {
                0.0229, 0.0196, 0.0155, 0.0123, 0.0118, 0.0127, 0.0135, 0.0136, 0.0137, 0.0174, 0.0280, 0.0342, 0.0349, 0.0337, 0.0325, 0.0318
              }
          )
        , new R(
              0
            , Range
            , new double[] {
                  0.0209, 0.0181, 0.0139, 0.0108, 0.0103, 0.0112, 0.0123, 0.0122, 0.0122, 0.0159, 0.0263, 0.0323, 0.0329, 0.0319, 0.0307, 0.0299
            }
          )
        , new R(
             0
           , Range
           , new double[] {
                0.0255, 0.0217, 0.0170, 0.0133, 0.0124, 0.0137, 0.0148, 0.0148, 0.0147, 0.0190, 0.0307, 0.0370, 0.0375, 0.0364, 0.0351, 0.0345
              }
          )
      );
    #endregion
    #region CBP-038
    /// <summary>
    /// Stored in references as "CBP-038".
    /// </summary>
    public static readonly ColorChecker<R> CBP038 = Create<R>(
        new R(
              0
            , Range
            , new double[] {
                0.1005, 0.0891, 0.0686, 0.0544, 0.0501, 0.0470, 0.0462, 0.0472, 0.0664, 0.1178, 0.2162, 0.2876, 0.3085, 0.3084, 0.3031, 0.2979
              }
          )
        , new R(
               0
            , Range
            , new double[] {
                  0.0910, 0.0796, 0.0596, 0.0460, 0.0419, 0.0391, 0.0383, 0.0395, 0.0582, 0.1083, 0.2057, 0.2769, 0.2976, 0.2976, 0.2920, 0.2869
                }
          )
        , new R(
                0
            , Range
            , new double[] {
                  0.1021, 0.0889, 0.0670, 0.0520, 0.0475, 0.0442, 0.0429, 0.0439, 0.0634, 0.1154, 0.2145, 0.2855, 0.3064, 0.3066, 0.3011, 0.2961
              }
          )
      );
    #endregion
    #region CBP-039
    /// <summary>
    /// Stored in references as "CBP-039".
    /// </summary>
    public static readonly ColorChecker<R> CBP039 = Create<R>(
        new R(
              0
            , Range
            , new double[] {  
                0.1185, 0.1149, 0.1038, 0.0951, 0.0884, 0.0845, 0.0816, 0.0804, 0.0784, 0.1190, 0.2997, 0.3809, 0.3854, 0.3780, 0.3687, 0.3605
                }
          )
        , new R(
              0
            , Range
            , new double[] {
                 0.0975, 0.0941, 0.0832, 0.0746, 0.0683, 0.0647, 0.0620, 0.0612, 0.0596, 0.0999, 0.2791, 0.3602, 0.3650, 0.3576, 0.3482, 0.3402
              }
          )
        , new R(
              0
            , Range
            , new double[] {
                  0.1203, 0.1144, 0.1001, 0.0891, 0.0810, 0.0760, 0.0721, 0.0707, 0.0687, 0.1100, 0.2928, 0.3738, 0.3786, 0.3712, 0.3617, 0.3537
             }
          )
      );
    #endregion
    #region CBP-046
    /// <summary>
    /// Stored in references as "CBP-046".
    /// </summary>
    public static readonly ColorChecker<R> CBP046 = Create<R>(
        new R(
              0
            , Range
            , new double[] {
                0.2798, 0.4196, 0.4480, 0.4498, 0.4257, 0.3858, 0.3255, 0.2546, 0.1944, 0.1571, 0.1500, 0.1558, 0.1811, 0.1998, 0.1924, 0.1926
              }
          )
        , new R (
              0
            , Range
            , new double[] {
                0.2774, 0.4155, 0.4435, 0.4449, 0.4208, 0.3805, 0.3201, 0.2492, 0.1889, 0.1521, 0.1451, 0.1509, 0.1759, 0.1946, 0.1875, 0.1876
              }
          )
        , new R(
              0
            , Range
            , new double[] {
                0.3113, 0.4464, 0.4687, 0.4662, 0.4393, 0.3974, 0.3356, 0.2633, 0.2019, 0.1637, 0.1561, 0.1619, 0.1875, 0.2063, 0.1990, 0.1992
              }
          )
      );
    #endregion
    #region CBP-048
    /// <summary>
    /// Stored in references as "CBP-048".
    /// </summary>
    public static readonly ColorChecker<R> CBP048 = Create<R>(
        new R(
              0
            , Range
            , new double[] {
                0.1940, 0.2598, 0.2750, 0.2750, 0.2555, 0.2184, 0.1739, 0.1358, 0.1019, 0.0802, 0.0762, 0.0772, 0.0912, 0.1073, 0.1066, 0.1073
              }
          )
        , new R(
               0
            , Range
            , new double[] {
                0.1901, 0.2550, 0.2701, 0.2695, 0.2499, 0.2125, 0.1682, 0.1304, 0.0966, 0.0754, 0.0715, 0.0726, 0.0865, 0.1022, 0.1013, 0.1024
                }
          )
        , new R(
              0
            , Range
            , new double[] {
                0.2190, 0.2825, 0.2937, 0.2899, 0.2677, 0.2284, 0.1820, 0.1422, 0.1068, 0.0840, 0.0798, 0.0806, 0.0947, 0.1112, 0.1103, 0.1113
             }
          )
      );
    #endregion
    #region CBP-049
    /// <summary>
    /// Stored in references as "CBP-049".
    /// </summary>
    public static readonly ColorChecker<R> CBP049 = Create<R>(
        new R(
              0
            , Range
            , new double[] {
                0.1131, 0.1270, 0.1271, 0.1218, 0.1114, 0.0985, 0.0811, 0.0626, 0.0491, 0.0411, 0.0405, 0.0421, 0.0485, 0.0529, 0.0505, 0.0505
              }
          )
        , new R(
              0
            , Range
            , new double[] {
                0.1088, 0.1220, 0.1219, 0.1166, 0.1063, 0.0934, 0.0765, 0.0584, 0.0452, 0.0375, 0.0371, 0.0387, 0.0449, 0.0491, 0.0468, 0.0470
              }
          )
        , new R(
              0
            , Range
            , new double[] {
                 0.1263, 0.1385, 0.1361, 0.1291, 0.1173, 0.1031, 0.0848, 0.0654, 0.0511, 0.0428, 0.0422, 0.0437, 0.0504, 0.0547, 0.0522, 0.0527
              }
          )
      );
    #endregion
    #region CBP-301
    /// <summary>
    /// Stored in references as "CBP-301".
    /// </summary>
    public static readonly ColorChecker<R> CBP301 = Create<R>(
        new R(
              0
            , Range
            , new double[] {
                 0.0912, 0.0817, 0.0681, 0.0581, 0.0532, 0.0456, 0.0423, 0.0436, 0.0656, 0.1520, 0.4217, 0.5994, 0.6337, 0.6272, 0.6134, 0.5997
              }
          )
        , new R(
              0
            , Range
            , new double[] {
                 0.0822, 0.0730, 0.0598, 0.0501, 0.0453, 0.0381, 0.0352, 0.0366, 0.0579, 0.1429, 0.4114, 0.5895, 0.6238, 0.6176, 0.6040, 0.5900
              }
          )
        , new R(
              0
            , Range
            , new double[] {
                  0.0918, 0.0812, 0.0667, 0.0560, 0.0507, 0.0428, 0.0393, 0.0404, 0.0623, 0.1485, 0.4142, 0.5872, 0.6205, 0.6146, 0.6014, 0.5880
            }
          )
      );
    #endregion
    #region CBP-302
    /// <summary>
    /// Stored in references as "CBP-302".
    /// </summary>
    public static readonly ColorChecker<R> CBP302 = Create<R>(
        new R(
              0
            , Range
            , new double[] {
                0.0754, 0.0689, 0.0620, 0.0568, 0.0533, 0.0513, 0.0498, 0.0499, 0.0510, 0.0817, 0.1908, 0.2244, 0.2199, 0.2115, 0.2033, 0.1973
              }
          )
        , new R(
              0
            , Range
            , new double[] {
                0.0584, 0.0523, 0.0459, 0.0412, 0.0380, 0.0362, 0.0351, 0.0354, 0.0366, 0.0665, 0.1739, 0.2075, 0.2032, 0.1949, 0.1872, 0.1809 
              }
          )
        , new R(
              0
            , Range
            , new double[] {
                  0.0709, 0.0631, 0.0549, 0.0488, 0.0445, 0.0420, 0.0404, 0.0405, 0.0417, 0.0728, 0.1828, 0.2161, 0.2115, 0.2030, 0.1952, 0.1891
              }
          )
      );
    #endregion
    #region CBP-303
    /// <summary>
    /// This is the last field the references dictionary reads. The dictionary has to stay textually
    /// below all the reference fields, because static initializers run in textual order and it
    /// would otherwise store null values.
    /// </summary>
    public static readonly ColorChecker<R> CBP303 = Create<R>(
        new R(
              0
            , Range
            , new double[] {
                 0.0870, 0.0953, 0.1001, 0.1071, 0.1132, 0.1199, 0.1281, 0.1468, 0.1986, 0.2800, 0.3353, 0.3505, 0.3521, 0.3500, 0.3473, 0.3454
                }
          )
        , new R(
              0
            , Range
            , new double[] {
                  0.0710, 0.0790, 0.0836, 0.0906, 0.0965, 0.1031, 0.1115, 0.1302, 0.1815, 0.2628, 0.3181, 0.3337, 0.3356, 0.3334, 0.3310, 0.3290
              }
          )
        , new R(
              0,
              Range,
              new double[] {
                  0.0906, 0.0970, 0.0994, 0.1051, 0.1098, 0.1156, 0.1235, 0.1423, 0.1942, 0.2757, 0.3305, 0.3458, 0.3476, 0.3452, 0.3424, 0.3406
                }
          )
      );
    #endregion
    #endregion
    #region Type References 

    //
    // Description:
    //  All of the canned type references
    //
    internal static readonly IDictionary<string, GeometriesBase<R>> references = new Dictionary<string, GeometriesBase<R>>() {
        { "Leneta Black", LenetaBlack },
        { "Leneta White", LenetaWhite},
        { "Tin", Tin },
        { "CBP-004", CBP004 },
        { "CBP-006", CBP006 },
        { "CBP-019", CBP019 },
        { "CBP-020", CBP020 },
        { "CBP-022", CBP022 },
        { "CBP-024", CBP024},
        { "CBP-025", CBP025},
        { "CBP-026", CBP026},
        { "CBP-029", CBP029},
        { "CBP-032", CBP032},
        { "CBP-034", CBP034},
        { "CBP-038", CBP038},
        { "CBP-039", CBP039},
        { "CBP-046", CBP046},
        { "CBP-048", CBP048},
        { "CBP-049", CBP049},
        { "CBP-301", CBP301},
        { "CBP-302", CBP302},
        { "CBP-303", CBP303}
      };
    #endregion
    #endregion
    #region Constructor

    /// <summary>
    /// C# runs the static field initializers before this body, so all the references already exist
    /// when registration happens. Registration runs once, the first time the type is used. If
    /// Register returns false, the FractalException escapes the static constructor as a
    /// TypeInitializationException, and the type can't be used afterwards.
    /// </summary>
    static ColorCheckerFactory() {
      if (!SpectrophotometerType.Register<ColorCheckerFactory>(LongName))
        throw new FractalException("Could not register: " + LongName);
    }

    /// <summary>
    /// Passes the shared references dictionary to the base, together with a
    /// ColorChecker&lt;Range&gt; that maps each of the three geometries to the same static Range.
    /// </summary>
    public ColorCheckerFactory() : base(references, Create<Range>(Range, Range, Range)) { }

    /// <summary>
    /// Used only by Decode when the stream holds a new factory rather than an index. Reading the
    /// data from the context is left to the base constructor, which also receives the canned
    /// references.
    /// </summary>
    protected ColorCheckerFactory(DecodeContext context) : base(context, references) { }

    #endregion
    #region Create Geometries

    /// <summary>
    /// The parameter names shadow the static Geometry fields. The class-qualified names select the
    /// static keys, while the bare names are the caller's T values. The collection is created with
    /// capacity 3 to match the three entries. Example: Create&lt;R&gt;(a, b, c) maps Geo25 to a,
    /// Geo45 to b and Geo110 to c.
    /// </summary>
    public static ColorChecker<T> Create<T>(T Geo25, T Geo45, T Geo110) {
      return new ColorChecker<T>(new Geometries<T>(3) {
        { ColorCheckerFactory.Geo25,  Geo25  }, 
        { ColorCheckerFactory.Geo45,  Geo45  },
        { ColorCheckerFactory.Geo110, Geo110 },
      });
    }
    #endregion
    #region Overrides

    /// <summary>
    /// Every instance returns the same static Range object: 16 points from 400 nm.
    /// </summary>
    public override Range GetRange() {
      return Range;
    }
    /// <summary>
    /// The geometries are wrapped in a ColorChecker&lt;R&gt; before being handed to
    /// ColorCheckerMeasurement. gloss and info default to null when the caller leaves them out.
    /// </summary>
    public override Data.Measurement CreateMeasurement(string name, string instrumentID, bool calibrated, GeometriesBase<R> geometries, GeometriesBase<float> gloss = null, InstrumentInfo info = null) {
      try {
        return new ColorCheckerMeasurement(name, instrumentID, calibrated, new ColorChecker<R>(geometries), gloss, info);
      } catch (Exception e) {
        // A failure with null geometries is reported as ArgumentNullException naming the
        // parameter, and the original exception is kept as the inner exception.
        if (geometries == null)
          throw new ArgumentNullException("geometries", e);
        // In every other case the caught exception propagates to the caller.
        throw e;
      }
    }
    /// <summary>
    /// The source must pass source.Is&lt;Range&gt;(this) before it is wrapped. If it does not, the
    /// method throws ArgumentException instead of building a ColorChecker&lt;T&gt;.
    /// </summary>
    public override GeometriesTyped<T> ReCreate<T>(GeometriesBase<T> source) {
      if (!source.Is<Range>(this))
        throw new ArgumentException("source is not a ColorChecker");
      return new ColorChecker<T>(source);
    }
    /// <summary>
    /// The gloss argument is ignored. The `as` cast returns the measurement itself when it is a
    /// ColorChecker&lt;R&gt;, and null for any other GeometriesTyped&lt;R&gt;.
    /// </summary>
    public override GeometriesTyped<R> Convert(GeometriesTyped<R> measurement, double gloss) {
      //no conversion. 
      return measurement as ColorChecker<R>;
    }
    /// <summary>
    /// Each get builds a new pair under the key "Wade(2005)", but its value is always the shared
    /// static Wade2005 object.
    /// </summary>
    public override KeyValuePair<string, GeometriesTyped<LCHweights>> Wade {
      get {
        return new KeyValuePair<string, GeometriesTyped<LCHweights>>("Wade(2005)", Wade2005);
      }
    }
    /// <summary>
    /// Returns the shared Tin reference, the same object that references stores under "Tin".
    /// </summary>
    public override GeometriesBase<R> Background => Tin;

    /// <summary>
    /// Returns LongName, the same string the static constructor registers.
    /// </summary>
    public override string ToString() {
      return LongName;
    }
    #endregion
    #region Decode

    /// <summary>
    /// The first Int32 in the stream chooses between two paths. A negative value means a new
    /// factory follows and is read by the protected constructor. A non-negative value indexes an
    /// object the context already holds; for example, 2 returns context[2]. The cast throws
    /// InvalidCastException if that entry is not a ColorCheckerFactory.
    /// </summary>
    public static ColorCheckerFactory Decode(DecodeContext context) {
      try {
        int index = context.ReadInt32();
        return index < 0 ? new ColorCheckerFactory(context) : (ColorCheckerFactory)context[index];
      } catch (Exception e) {
        // Whatever fails, a null context is reported as ArgumentNullException with the original
        // exception as its inner exception.
        if (context == null)
          throw new ArgumentNullException("context", e);
        // Any other failure, including a read error or a failed cast, propagates to the caller.
        throw e;
      }
    }
    #endregion
  }
}
