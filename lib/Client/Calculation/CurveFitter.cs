/*
 * Fits one of five curve models to paired x and y values, then evaluates or inverts the fitted
 * curve. Fit checks the point count, gets parameters in closed form for lines or by Nelder-Mead
 * minimization of the summed squared residuals for the other models, rejects non-finite results,
 * and then fills R², RMSE and the equation text. Evaluate and Inverse read the parameter array in
 * the order Fit stores it: index 0 is a, 1 is b, 2 is c, 3 is d and 4 is g. Nothing is shared
 * between calls.
 */
namespace Brimerel.MIP.UI.Client
{
    using System;
    using System.Globalization;
    using System.Linq;
    using Brimerel.MIP.Reader.Domain;
    using MathNet.Numerics;
    using MathNet.Numerics.LinearAlgebra;
    using MathNet.Numerics.Optimization;

    /// <summary>
    /// Fits the curve models of standard curve and dose response steps to points and reads values back from them.
    /// Models: linear y = a + b·x; four parameter logistic y = d + (a - d) / (1 + (x / c)^b);
    /// five parameter logistic y = d + (a - d) / (1 + (x / c)^b)^g; exponential y = a·e^(b·x);
    /// Michaelis-Menten y = a·x / (b + x).
    /// </summary>
    public static class CurveFitter
    {
        /// <summary>Fits the model; fixed asymptotes (a the lower, d the upper of the logistic models) are kept as given.</summary>
        /// <returns>The fit, or null when there are too few points or the fit does not converge.</returns>
        public static CurveFit Fit(CurveFitTypes type, double[] x, double[] y, bool throughOrigin, double? fixedLower, double? fixedUpper)
        {
            // Minimum point count: one for a line through the origin, two for a free line, four or
            // five for the logistic models, and two for every other type.
            var needed = type == CurveFitTypes.Linear ? (throughOrigin ? 1 : 2) : type == CurveFitTypes.FourPLogistic ? 4 : type == CurveFitTypes.FivePLogistic ? 5 : 2;
            // Each fixed asymptote removes one free logistic parameter; for example a 4PL with
            // both asymptotes fixed needs 4 - 2 = 2 points.
            needed -= type == CurveFitTypes.FourPLogistic || type == CurveFitTypes.FivePLogistic ? (fixedLower.HasValue ? 1 : 0) + (fixedUpper.HasValue ? 1 : 0) : 0;
            // Besides the count, at least two distinct x values are required (one when only one
            // point is needed), so points that all share one x are rejected before any fit.
            if (x.Length < needed || x.Distinct().Count() < Math.Min(needed, 2))
            {
                return null;
            }

            double[] parameters;
            switch (type)
            {
                case CurveFitTypes.Linear:
                    if (throughOrigin)
                    {
                        // The intercept is stored as 0 so Evaluate and Inverse treat the
                        // through-origin line like any other line.
                        parameters = new[] { 0d, MathNet.Numerics.Fit.LineThroughOrigin(x, y) };
                    }
                    else
                    {
                        // Fit.Line returns intercept then slope as Item1 and Item2, which matches
                        // the a, b order of the linear model.
                        var line = MathNet.Numerics.Fit.Line(x, y);
                        parameters = new[] { line.Item1, line.Item2 };
                    }

                    break;
                case CurveFitTypes.FourPLogistic:
                case CurveFitTypes.FivePLogistic:
                    parameters = FitLogistic(type, x, y, fixedLower, fixedUpper);
                    break;
                case CurveFitTypes.EXPONENTIAL:
                    parameters = FitExponential(x, y);
                    break;
                case CurveFitTypes.MICHAELIS:
                    // Michaelis-Menten starts from a at the largest y and b at the median x, then
                    // minimizes the sum of squared residuals.
                    parameters = Minimize(p => Enumerable.Range(0, x.Length).Sum(i => Square(y[i] - (p[0] * x[i] / (p[1] + x[i])))), new[] { y.Max(), Median(x) });
                    break;
                default:
                    return null;
            }

            // A minimization that gives up returns null, and NaN or infinite parameters from a
            // diverging fit are dropped the same way, so callers see null for every failure.
            if (parameters == null || parameters.Any(p => double.IsNaN(p) || double.IsInfinity(p)))
            {
                return null;
            }

            var fit = new CurveFit { FitType = type, Parameters = parameters };
            var mean = y.Average();
            var residual = Enumerable.Range(0, x.Length).Sum(i => Square(y[i] - Evaluate(fit, x[i])));
            var total = y.Sum(v => Square(v - mean));
            // R² = 1 - SSres / SStot; when all y are equal SStot is 0 and R² is reported as 1
            // instead of dividing by zero. Example: y = {1, 2, 3} gives SStot 2, so residuals
            // summing to 0.5 give R² 0.75.
            fit.RSquared = total > 0 ? 1 - (residual / total) : 1;
            // RMSE divides the residual sum by the number of points, not by the degrees of
            // freedom.
            fit.RMSE = Math.Sqrt(residual / x.Length);
            fit.EquationString = Equation(fit);
            return fit;
        }

        /// <summary>Returns the model value at x.</summary>
        public static double Evaluate(CurveFit fit, double x)
        {
            var p = fit.Parameters;
            switch (fit.FitType)
            {
                case CurveFitTypes.Linear:
                    return p[0] + (p[1] * x);
                case CurveFitTypes.FourPLogistic:
                    // At x = c the denominator is 2, so y is the midpoint (a + d) / 2; a negative
                    // x with a non-integer b gives NaN from Math.Pow.
                    return p[3] + ((p[0] - p[3]) / (1 + Math.Pow(x / p[2], p[1])));
                case CurveFitTypes.FivePLogistic:
                    // With g = 1 this reduces to the four parameter model.
                    return p[3] + ((p[0] - p[3]) / Math.Pow(1 + Math.Pow(x / p[2], p[1]), p[4]));
                case CurveFitTypes.EXPONENTIAL:
                    return p[0] * Math.Exp(p[1] * x);
                default:
                    // The default branch serves Michaelis-Menten and any other type; at x = b the
                    // value is a / 2.
                    return p[0] * x / (p[1] + x);
            }
        }

        /// <summary>Returns the x at which the model gives y (NaN where the curve never reaches it).</summary>
        public static double Inverse(CurveFit fit, double y)
        {
            var p = fit.Parameters;
            switch (fit.FitType)
            {
                case CurveFitTypes.Linear:
                    // A flat line has no inverse and gives NaN.
                    return p[1] != 0 ? (y - p[0]) / p[1] : double.NaN;
                case CurveFitTypes.FourPLogistic:
                    // Solves (a - d) / (y - d) - 1 = (x / c)^b for x. Example: a = 0, d = 2, c =
                    // 10, b = 1 and y = 1 give (-2 / -1) - 1 = 1, so x = 10. A y at or beyond an
                    // asymptote does not throw; it can give NaN, an infinity or a negative x.
                    return p[2] * Math.Pow(((p[0] - p[3]) / (y - p[3])) - 1, 1 / p[1]);
                case CurveFitTypes.FivePLogistic:
                    // Undoes the g exponent first, then solves as in the four parameter inverse.
                    return p[2] * Math.Pow(Math.Pow((p[0] - p[3]) / (y - p[3]), 1 / p[4]) - 1, 1 / p[1]);
                case CurveFitTypes.EXPONENTIAL:
                    // x = ln(y / a) / b; a y whose sign is opposite to a gives NaN from Math.Log.
                    return p[1] != 0 ? Math.Log(y / p[0]) / p[1] : double.NaN;
                default:
                    // x = b·y / (a - y); y equal to the plateau a has no solution and gives NaN.
                    return p[0] != y ? p[1] * y / (p[0] - y) : double.NaN;
            }
        }

        /// <summary>
        /// Parameters are written with five significant digits in the invariant culture, so the
        /// text uses a decimal point in any locale; the linear text puts the slope before the
        /// intercept.
        /// </summary>
        private static string Equation(CurveFit fit)
        {
            var p = fit.Parameters.Select(v => v.ToString("G5", CultureInfo.InvariantCulture)).ToArray();
            switch (fit.FitType)
            {
                case CurveFitTypes.Linear:
                    return string.Format("y = {0}x + {1}", p[1], p[0]);
                case CurveFitTypes.FourPLogistic:
                    return string.Format("y = {3} + ({0} - {3}) / (1 + (x / {2})^{1})", p[0], p[1], p[2], p[3]);
                case CurveFitTypes.FivePLogistic:
                    return string.Format("y = {3} + ({0} - {3}) / (1 + (x / {2})^{1})^{4}", p[0], p[1], p[2], p[3], p[4]);
                case CurveFitTypes.EXPONENTIAL:
                    return string.Format("y = {0}e^({1}x)", p[0], p[1]);
                default:
                    return string.Format("y = {0}x / ({1} + x)", p[0], p[1]);
            }
        }

        private static double[] FitLogistic(CurveFitTypes type, double[] x, double[] y, double? fixedLower, double? fixedUpper)
        {
            // Start values come from the points sorted by x: a from the y at the smallest x and d
            // from the y at the largest x, unless fixed.
            var order = Enumerable.Range(0, x.Length).OrderBy(i => x[i]).ToArray();
            var a0 = fixedLower ?? y[order.First()];
            var d0 = fixedUpper ?? y[order.Last()];
            var positive = x.Where(v => v > 0).ToArray();
            // c starts at the geometric mean of the positive x values, e.g. x = 1, 10, 100 give
            // 10; with no positive x it falls back to the median.
            var c0 = positive.Length > 0 ? Math.Exp(positive.Average(v => Math.Log(v))) : Median(x);
            var five = type == CurveFitTypes.FivePLogistic;

            // The free parameters are b, log c (c stays positive) and, where not fixed, a, d and g.
            Func<double[], double[]> expand = q =>
            {
                // k starts after b and log c and advances once per free asymptote, so g is read
                // from the next slot: for a 5PL with a fixed and d free, q = {b, log c, d, g}.
                var k = 2;
                var a = fixedLower ?? q[k++];
                var d = fixedUpper ?? q[k++];
                var g = five ? q[k] : 1;
                // The expanded array is in the a, b, c, d, g order that Evaluate reads.
                return five ? new[] { a, q[0], Math.Exp(q[1]), d, g } : new[] { a, q[0], Math.Exp(q[1]), d };
            };

            // The search starts at b = 1; a non-positive c0, possible from the median fallback, is
            // replaced by 1 because its log is undefined. The order of the values added below must
            // match the order expand reads them.
            var start = new System.Collections.Generic.List<double> { 1, Math.Log(c0 > 0 ? c0 : 1) };
            if (!fixedLower.HasValue)
            {
                start.Add(a0);
            }

            if (!fixedUpper.HasValue)
            {
                start.Add(d0);
            }

            if (five)
            {
                start.Add(1);
            }

            // One probe is reused and its Parameters replaced on each objective call, so the fit
            // is scored with the same model code as Evaluate.
            var probe = new CurveFit { FitType = type };
            var best = Minimize(
                q =>
                {
                    probe.Parameters = expand(q);
                    var sum = Enumerable.Range(0, x.Length).Sum(i => Square(y[i] - Evaluate(probe, x[i])));
                    // A NaN sum, e.g. from Math.Pow of a negative x / c, is scored as
                    // double.MaxValue so that point ranks as the worst rather than as NaN.
                    return double.IsNaN(sum) ? double.MaxValue : sum;
                },
                start.ToArray());
            return best != null ? expand(best) : null;
        }

        private static double[] FitExponential(double[] x, double[] y)
        {
            // Without all-positive y the search starts from a flat curve at the mean y, with b =
            // 0.
            double[] start = { y.Average(), 0 };
            if (y.All(v => v > 0))
            {
                // With all y positive, ln y = ln a + b·x is linear, so a line on ln y gives a =
                // e^intercept and b = slope; e.g. y = 2 and 2e at x = 0 and 1 give a = 2, b = 1.
                var line = MathNet.Numerics.Fit.Line(x, y.Select(v => Math.Log(v)).ToArray());
                start = new[] { Math.Exp(line.Item1), line.Item2 };
            }

            // The final parameters come from least squares on the original y, not from the
            // log-space line.
            return Minimize(p => Enumerable.Range(0, x.Length).Sum(i => Square(y[i] - (p[0] * Math.Exp(p[1] * x[i])))), start);
        }

        private static double[] Minimize(Func<double[], double> objective, double[] start)
        {
            var point = Vector<double>.Build.DenseOfArray(start);
            var function = ObjectiveFunction.Value(v => objective(v.ToArray()));
            try
            {
                // A second run from the first minimum gets the simplex out of a collapsed shape.
                for (var run = 0; run < 2; run++)
                {
                    // Each run has a convergence tolerance of 1e-10 and at most 50000 iterations,
                    // and MathNet throws MaximumIterationsException when either run hits that
                    // limit.
                    point = NelderMeadSimplex.Minimum(function, point, 1e-10, 50000).MinimizingPoint;
                }
            }
            catch (MaximumIterationsException)
            {
                // A run that does not converge makes the whole fit fail with null rather than
                // return a partial point.
                return null;
            }

            return point.ToArray();
        }

        private static double Median(double[] values)
        {
            var sorted = values.OrderBy(v => v).ToArray();
            // For an even count this takes the upper of the two middle values, e.g. {1, 2, 3, 4}
            // gives 3; an empty array gives 0.
            return sorted.Length == 0 ? 0 : sorted[sorted.Length / 2];
        }

        private static double Square(double v)
        {
            return v * v;
        }
    }
}
