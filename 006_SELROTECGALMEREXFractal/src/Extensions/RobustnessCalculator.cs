/*
 * Estimates how much a predicted colour is expected to shift under random dosing errors in the
 * ingredient concentrations, in two ways. The array-only Calculate propagates a diagonal dosing
 * covariance analytically through the model's reflectance gradient, the CMF weighting, the
 * cube-root Lab transform, a Lab-to-LCh Jacobian and CMC scaling, giving a bias-corrected colour
 * difference per geometry. The other Calculate perturbs each ingredient up and down, re-predicts,
 * and sums the mean differences under the chosen metric. Both use the ranged CMFs, dosing
 * deviations and optional set fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELROTEC.GALMEREX.Fractal.Interfaces;

namespace SELROTEC.GALMEREX.Fractal.Extensions
{
    public class RobustnessCalculator
    {
        /// <summary>
        /// Maps the cube roots (X/Xw, Y/Yw, Z/Zw)^(1/3) to (L*+16, a*, b*): 116·Y, 500·(X−Y) and
        /// 200·(Y−Z). The 16 is subtracted separately after the product.
        /// </summary>
        static readonly double[,] __FT2Lab = new [,] { { 0.0, 116.0, 0.0 }, { 500.0, -500.0, 0.0 }, { 0.0, 200.0, -200.0 } };
        const double __oneThird = 1.0 / 3.0;

        private readonly Duncan _model;
        private readonly CMF _cmf;
        private readonly Ingredients _toners;
        private readonly GeometriesBase<LCHweights> _lchWeights;
        private readonly double _dosageStDev;
        private readonly double _relDosageStDev;
        private readonly HashSet<string> _optionals;
        private readonly Matrix weights;
        /// <summary>
        /// Cached white^(−1/3) per channel, so multiplying by a cube-rooted tristimulus value gives
        /// (T/Twhite)^(1/3) without dividing in the loop.
        /// </summary>
        private readonly double _Twhite_1_3_X, _Twhite_1_3_Y, _Twhite_1_3_Z;

        /// <summary>
        /// The model must be a Duncan. Otherwise the `as` cast leaves _model null and its first use
        /// in this constructor throws.
        /// </summary>
        public RobustnessCalculator(Model model, CMF cmf, Ingredients toners, GeometriesBase<LCHweights> lchWeights, double dosageStDev = 0.0616, double relDosageStDev = 0.02, HashSet<string> optionals = null)
        {
            _model = model as Duncan;
            _toners = toners;
            _lchWeights = lchWeights;
            _dosageStDev = dosageStDev;
            _relDosageStDev = relDosageStDev;
            _optionals = optionals ?? new HashSet<string>();

            // Trimming the CMFs to the instrument's wavelength range makes the weight rows the
            // same length as each predicted spectrum.
            _cmf = cmf.GetRanged(_model.Instrument.GetRange());
            Spectrum[] rangedCMFs = (Spectrum[])_cmf;
            // Weight matrix of three rows (x̄, ȳ, z̄) by range columns. Multiplying it by a
            // spectrum gives X, Y, Z.
            weights = new Matrix(new[] { (double[])rangedCMFs[0], (double[])rangedCMFs[1], (double[])rangedCMFs[2] });
            _Twhite_1_3_X = Math.Pow(_cmf.White.X, -__oneThird);
            _Twhite_1_3_Y = Math.Pow(_cmf.White.Y, -__oneThird);
            _Twhite_1_3_Z = Math.Pow(_cmf.White.Z, -__oneThird);
        }

        public Geometries<double> Calculate(double[] concentrations)
        {
            Mixture mixture = new Mixture(_toners, concentrations, Model.Units.Gravimetric);
            // Reflectance derivatives per ingredient name, each holding one spectrum per geometry.
            // They fill the Jacobian columns in the list's key order.
            SortedList<string, GeometriesBase<Spectrum>> gradient = _model.PredictGradient(mixture, null, null);
            GeometriesBase<R> R = _model.Predict(mixture, null, null);
            int range = _model.Instrument.GetRange().Count;
            // Rd is the range × ingredient Jacobian of reflectance. Rd and Ss are allocated once
            // and overwritten for each geometry.
            var Rd = new Matrix(range, concentrations.Length);
            var Ss = new Vector(range);
            Geometries<double> dEcmcs = new Geometries<double>(R.Count);
            foreach (KeyValuePair<Geometry, R> geometry in R)
            {
                int k = 0;
                foreach (double Sj in geometry.Value)
                    Ss[k++] = Sj;
                int i = 0;
                foreach (KeyValuePair<string, GeometriesBase<Spectrum>> referent in gradient)
                {
                    int j = 0;
                    foreach (double Ro in referent.Value[geometry.Key])
                    {
                        Rd[j++, i] = Ro;
                    }
                    i++;
                }
                var covDoserVariance = new Matrix(concentrations.Length, concentrations.Length);
                var doserStDevs = new Vector(concentrations.Length);
                for (int n = 0; n < concentrations.Length; n++)
                {
                    // The first ingredient and any optional one get no absolute term, only the
                    // relative one. For example, a concentration of 10 with the defaults gives
                    // 0.0616 + 10·0.02 = 0.2616 and a variance of about 0.0684.
                    double weight = n == 0 || _optionals.Contains(_toners[n]) ? 0 : _dosageStDev;
                    doserStDevs[n] = weight + concentrations[n] * _relDosageStDev;
                    covDoserVariance[n, n] = doserStDevs[n] * doserStDevs[n];
                }

                // propagation of error
                // scaled in overall sensitivity

                Matrix covRefVars = QMatrixDotMatrixTSymm(QMatrixDotDiagMatrix(Rd, covDoserVariance), Rd);

                // Ts holds tristimulus values and covTs = W·covR·Wᵀ is their 3×3 covariance. The
                // cube root below is applied only after covTs is formed, because the covariance
                // needs the linear values.
                double[] Ts = (double[])weights.Multiply(Ss);
                double[,] covTs = (double[,])QMatrixDotMatrixTSymm(weights.Multiply(covRefVars), weights);
                for (int j = 0; j < 3; j++)
                    Ts[j] = Math.Pow(Ts[j], __oneThird);
                // Diagonal derivative of Ts^(1/3)·white^(−1/3) with respect to T. Ts already holds
                // T^(1/3), so Ts² equals T^(2/3), giving (1/3)·white^(−1/3)/T^(2/3).
                double[,] JacobianLab_Ts = new double[3, 3];
                //JacobianOfLandC*diag([1/3*Twhite(1)/Ts(1)^2 1/3*Twhite(2)/Ts(2)^2 1/3*Twhite(3)/Ts(3)^2])

                JacobianLab_Ts[0, 0] = __oneThird * _Twhite_1_3_X / (Ts[0] * Ts[0]);
                JacobianLab_Ts[1, 1] = __oneThird * _Twhite_1_3_Y / (Ts[1] * Ts[1]);
                JacobianLab_Ts[2, 2] = __oneThird * _Twhite_1_3_Z / (Ts[2] * Ts[2]);

                // Covariance of the white-normalised cube roots that feed the Lab matrix.
                double[,] cov_Ts = jacobianSigmaJacobianT(JacobianLab_Ts, covTs);
                var Tw = new Vector(new[] { Ts[0] * _Twhite_1_3_X, Ts[1] * _Twhite_1_3_Y, Ts[2] * _Twhite_1_3_Z });
                // Lab = __FT2Lab · Tw, followed by the −16 offset on L.
                double[] Lab = new double[] { __FT2Lab[0, 0] * Tw[0] + __FT2Lab[0, 1] * Tw[1] + __FT2Lab[0, 2] * Tw[2],
                    __FT2Lab[1, 0] * Tw[0] + __FT2Lab[1, 1] * Tw[1] + __FT2Lab[1, 2] * Tw[2],
                    __FT2Lab[2, 0] * Tw[0] + __FT2Lab[2, 1] * Tw[1] + __FT2Lab[2, 2] * Tw[2]
                };
                Lab[0] = Lab[0] - 16.0;
                // The constant −16 does not change the covariance, so the linear map alone
                // propagates it.
                double[,] covLab = jacobianSigmaJacobianT(__FT2Lab, cov_Ts);


                double[,] jacobian_LabToLCH = new double[3, 3];
                // wSharp is the chroma C* = √(a²+b²).
                double wSharp = Math.Sqrt(Lab[1] * Lab[1] + Lab[2] * Lab[2]);
                jacobian_LabToLCH[0, 0] = 1.0;
                //From wikipedia. There is a bug in CIE publication (the '-' is not there). This is Jacobian matrix.
                if (wSharp != 0.0)
                {
                    // The C row is (a/C, b/C). The hue row (−b/C, a/C) is C·dh, so the hue term is
                    // in the same units as chroma.
                    jacobian_LabToLCH[1, 1] = Lab[1] / wSharp;
                    jacobian_LabToLCH[1, 2] = Lab[2] / wSharp;
                    jacobian_LabToLCH[2, 1] = -Lab[2] / wSharp;
                    jacobian_LabToLCH[2, 2] = Lab[1] / wSharp;
                }
                else
                {
                    // At zero chroma, identity rows avoid dividing by zero and pass a and b
                    // straight through.
                    jacobian_LabToLCH[1, 1] = 1;
                    jacobian_LabToLCH[2, 2] = 1;
                }
                double[,] covLCH = jacobianSigmaJacobianT(jacobian_LabToLCH, covLab);
                var scaling = new CmcScaling(Lab[0], Lab[1], Lab[2], wSharp);

                var weightsPerGeometry = _lchWeights[geometry.Key];
                // Diagonal whitening by 1/(weight·S) for L, C and H. Each geometry's LCH weights
                // and the CMC factors from this colour set the scale.
                double[,] cov_SeT__WsSn = new double[,] {
                    { 1.0/(weightsPerGeometry.l * scaling.Sl), 0.0                               , 0.0                               },
                    { 0.0                               , 1.0/(weightsPerGeometry.c * scaling.Sc), 0.0                         },
                    { 0.0                               , 0.0                               , 1.0/(weightsPerGeometry.h * scaling.Sh) }
                };
                double[,] total_SD = jacobianSigmaJacobianT(cov_SeT__WsSn, covLCH);
                // The trace is the expected squared CMC difference, E[ΔE²].
                double traceCovariance = total_SD[0, 0] + total_SD[1, 1] + total_SD[2, 2];//trace = dE_CMC^2
                if (traceCovariance > 0.0)
                {
                    // Taking √E[ΔE²] overestimates E[ΔE]. The correction subtracts
                    // Var(ΔE²)/(8·E^(3/2)), where Var = 2·Σσᵢᵢ² + 4·Σᵢ<ⱼσᵢⱼ². For example,
                    // diag(1,0,0) gives a trace of 1, a bias of 2 and a result of 1 − 2/8 = 0.75.
                    double biasDeltaE = 2.0 * (total_SD[0, 0] * total_SD[0, 0] + total_SD[1, 1] * total_SD[1, 1] + total_SD[2, 2] * total_SD[2, 2]) +
                                4.0 * (total_SD[0, 1] * total_SD[0, 1] + total_SD[1, 2] * total_SD[1, 2] + total_SD[0, 2] * total_SD[0, 2]); //from Eq. 20 from CIE-Research Note 194
                    double dec_del_E = Math.Sqrt(traceCovariance);
                    dEcmcs.Add(geometry.Key, dec_del_E - biasDeltaE / (8.0 * dec_del_E * dec_del_E * dec_del_E));
                    // Skips the zero/NaN branch below.
                    continue;
                }
                // A trace of exactly zero gives 0. A negative or NaN trace fails both tests and
                // yields NaN.
                if (traceCovariance == 0.0)
                    dEcmcs.Add(geometry.Key, 0.0);
                else
                    dEcmcs.Add(geometry.Key, double.NaN);
            }
            return dEcmcs;
        }

        /// <summary>
        /// Returns J·Σ·Jᵀ for 3×3 inputs. The first pass stores J·Σᵀ row by row in a flat buffer,
        /// which equals J·Σ only when Σ is symmetric. The second pass computes only j ≥ i and
        /// mirrors, so the result is always symmetric.
        /// </summary>
        private double[,] jacobianSigmaJacobianT(double[,] jacobian, double[,] sigma)
        {
            var buff = new double[9];//don't create matrix, create buffer
            int i = 0, jc = 0;
            for (; i < 3; i++)
                for (int j = 0; j < 3; j++, jc++)
                    buff[jc] = jacobian[i, 0] * sigma[j, 0] + jacobian[i, 1] * sigma[j, 1] + jacobian[i, 2] * sigma[j, 2];
            var jacBufferResult = new Matrix(3, 3);
            jc = 0;
            for (i = 0; i < 3; jc += 3, i++)
            {
                for (int j = i; j < 3; j++)
                    jacBufferResult[i, j] = jacBufferResult[j, i] = buff[jc] * jacobian[j, 0] + buff[jc + 1] * jacobian[j, 1] + buff[jc + 2] * jacobian[j, 2];
            }
            return (double[,])jacBufferResult;
        }

        /// <summary>
        /// Finite-difference variant. For each ingredient, re-predicts the mixture with its dose
        /// raised and lowered and compares both against the unperturbed Lab. Background and
        /// thickness are passed to every prediction.
        /// </summary>
        public double Calculate(double[] concentrations, RobustnessMethod method, GeometriesBase<R> background = null, float? thickness = null)
        {
            var mixture = new Mixture(_toners, concentrations, Model.Units.Gravimetric);
            var Rs = _model.Predict(mixture, background, thickness).XYZ(_cmf);
            var Lab = Rs.Lab();
            double sum = 0.0;
            int k = 0;
            foreach (Toner ink in mixture)
            {
                Mixture mixtureMinus, mixturePlus;
                // The first ingredient and optional ones step by a relative amount only:
                // concentration·_relDosageStDev.
                if (k == 0 || _optionals.Contains(ink.Name))
                {
                    var inc = new Toner(_model.Product, ink.Name, ink.Concentration * _relDosageStDev);
                    mixturePlus = mixture + inc;
                    mixtureMinus = mixture - inc;
                }
                else
                {
                    double plusSigma = _dosageStDev + ink.Concentration * _relDosageStDev;
                    var incSigma = new Toner(_model.Product, ink.Name, plusSigma);
                    mixturePlus = mixture + incSigma;
                    double minusSigma_buf = plusSigma;
                    // The downward step is capped at the concentration so it cannot go negative.
                    // For example, c = 0.05 gives an upward step of 0.0616 + 0.001 = 0.0626, and
                    // the downward step is capped to 0.05, taking the ingredient to zero.
                    double minusSigma = (minusSigma_buf > ink.Concentration) ? ink.Concentration : minusSigma_buf;
                    var decSigma = new Toner(_model.Product, ink.Name, minusSigma);
                    mixtureMinus = mixture - decSigma;
                }
                double dEcmc_plus = Delta(_model.Predict(mixturePlus, background, thickness).XYZ(_cmf).Lab(), Lab, _lchWeights, method);
                double dEcmc_minus = Delta(_model.Predict(mixtureMinus, background, thickness).XYZ(_cmf).Lab(), Lab, _lchWeights, method);
                // Averages the up and down differences and accumulates them over all ingredients,
                // so the result grows with the number of ingredients.
                sum += (dEcmc_plus + dEcmc_minus) / 2;
                k++;
            }
            return sum;
        }

        /// <summary>
        /// A plain matrix product. The diagonal shape of matrix2 is not exploited.
        /// </summary>
        private static Matrix QMatrixDotDiagMatrix(Matrix matrix1, Matrix matrix2)
        {
            return matrix1 * matrix2;
        }

        /// <summary>
        /// Returns matrix1·matrix2ᵀ (rownum × rownum), computing only j ≥ i and mirroring. It is
        /// correct only when that product is symmetric, as with (Rd·C)·Rdᵀ for diagonal C. matrix2
        /// needs at least matrix1.Rows rows.
        /// </summary>
        private static Matrix QMatrixDotMatrixTSymm(Matrix matrix1, Matrix matrix2)
        {
            var rownum = matrix1.Rows;
            var colmatrix2 = matrix2.Columns;
            var result = new Matrix(rownum, rownum);
            for (var i = 0; i < rownum; i++)
            {
                for(int j = i; j < rownum; j++)
                {
                    var elm = default(double);
                    for (int k = 0; k < colmatrix2; k++)
                    {
                        elm += matrix1[i, k] * matrix2[j, k];
                    }
                    result[j, i] = result[i, j] = elm;
                }
            }
            return result;
        }

        /// <summary>
        /// Writes matrix1·matrix2ᵀ for 3×3 inputs into dotproduct, overwriting all nine entries.
        /// </summary>
        private static void mult3x3(Matrix matrix1, Matrix matrix2, Matrix dotproduct)
        {
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    dotproduct[i, j] = matrix1[i, 0] * matrix2[j, 0] + matrix1[i, 1] * matrix2[j, 1] + matrix1[i, 2] * matrix2[j, 2];
                }
            }
        }

        /// <summary>
        /// Sums per-geometry differences over the geometries of lchWeights, so sample and refence
        /// must contain each of them. dE2000 uses the weights inside the formula. dEab multiplies
        /// by each weight's w. dEcmc delegates to Wade. Any other method throws.
        /// </summary>
        private static double Delta(GeometriesBase<Lab> sample, GeometriesBase<Lab> refence, GeometriesBase<LCHweights> lchWeights, RobustnessMethod method)
        {
            switch (method)
            {
                case RobustnessMethod.dE2000:
                    return lchWeights.Select(l => new Compair<Lab>(sample[l.Key], refence[l.Key]).dE2000(l.Value)).Sum();
                case RobustnessMethod.dEab:
                    return lchWeights.Select(l => l.Value.w * new Compair<Lab>(sample[l.Key], refence[l.Key]).dEab()).Sum();
                case RobustnessMethod.dEcmc:
                    return sample.Wade(refence, lchWeights);
                default:
                    throw new ArgumentException($"Invalid method: {method}", "method");
            }
        }
    }
}
