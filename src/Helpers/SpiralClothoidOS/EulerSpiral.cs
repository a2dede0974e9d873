/*
 * Computes points and headings along an Euler spiral, a curve whose curvature changes linearly
 * with arc length. CreateFromLengthAndCurvature stores that rate of change, and Calc then
 * evaluates each requested arc length in closed form from a start position, heading and curvature.
 * Positions are complex numbers, x real and y imaginary, taken from line, circular-arc or
 * Fresnel-integral formulas, with FresnelCS supplying the integrals.
 */
using System;
using System.Numerics;
using Rhino.Geometry;

namespace Roadrunner.Helpers.SpiralClothoidOS
{
    internal class EulerSpiral
    {
        /// <summary>
        /// Curvature change per unit arc length; e.g. length 100 from curvature 0 to 0.01 gives
        /// 0.0001.
        /// </summary>
        private readonly double _gamma;

        private EulerSpiral(double gamma)
        {
            _gamma = gamma;
        }

        public static EulerSpiral CreateFromLengthAndCurvature(double length, double curvStart, double curvEnd)
        {
            // A zero length gives rate 0 instead of dividing by zero, so Calc treats the curve as
            // a line or arc.
            if (length == 0.0) return new EulerSpiral(0.0);
            return new EulerSpiral((curvEnd - curvStart) / length);
        }

        /// <summary>
        /// kappa0 and theta0 are the start curvature and heading in radians; s holds arc lengths
        /// measured from x0, y0.
        /// </summary>
        public (double[] xCoords, double[] yCoords, double[] theta) Calc(double[] s, double x0, double y0,
            double kappa0, double theta0)
        {
            int n = s.Length;
            double[] xCoords = new double[n];
            double[] yCoords = new double[n];
            double[] theta = new double[n];
            var posture0 = new Complex(x0, y0);

            for (int i = 0; i < n; i++)
            {
                double singleS = s[i];
                Complex posture;

                if (_gamma == 0.0)
                {
                    // With constant curvature the curve is a line when kappa0 is 0, otherwise a
                    // circular arc: e.g. kappa0 = 0.01 and s = π/0.01 give sin 0 and 1 − cos = 2,
                    // a point 200 to the left, one diameter away.
                    if (kappa0 == 0.0)
                        posture = posture0 + Complex.FromPolarCoordinates(singleS, theta0);
                    else
                        posture = posture0 + Complex.Exp(new Complex(0, theta0)) / kappa0 *
                                           (Math.Sin(kappa0 * singleS) + new Complex(0, 1) * (1 - Math.Cos(kappa0 * singleS)));
                }
                else
                {
                    double sqrtPiGammaAbs = Math.Sqrt(Math.PI * Math.Abs(_gamma));
                    // Writing the heading as a constant plus (kappa0 + gamma·s)²/(2·gamma) turns
                    // the position integral into Fresnel integrals at this scaled argument.
                    double fresnelArgEnd = (kappa0 + _gamma * singleS) / sqrtPiGammaAbs;
                    double fresnelArgStart = kappa0 / sqrtPiGammaAbs;

                    Complex fresnelApprox = FresnelCS(fresnelArgEnd);
                    Complex fresnel0 = FresnelCS(fresnelArgStart);

                    // Scale sqrt(π/|gamma|) and rotation by theta0 − kappa0²/(2·gamma), the
                    // constant part of the heading.
                    Complex dev = Math.Sqrt(Math.PI / Math.Abs(_gamma)) * Complex.Exp(new Complex(0, theta0 - kappa0 * kappa0 / (2 * _gamma)));
                    // For negative gamma both the substitution and the sine term change sign,
                    // which together leave the sign only on the cosine difference.
                    Complex devFresnels = Math.Sign(_gamma) * (fresnelApprox.Real - fresnel0.Real) +
                                          new Complex(0, 1) * (fresnelApprox.Imaginary - fresnel0.Imaginary);

                    posture = posture0 + (dev * devFresnels);
                }

                xCoords[i] = posture.Real;
                yCoords[i] = posture.Imaginary;
                theta[i] = _gamma * singleS * singleS / 2 + kappa0 * singleS + theta0;
            }

            return (xCoords, yCoords, theta);
        }

        /// <summary>
        /// Returns C(t) + i·S(t), the Fresnel integrals of cos and sin of π·u²/2 from 0 to t.
        /// </summary>
        private static Complex FresnelCS(double t)
        {
            // Both integrals are odd functions, so negative arguments reuse the positive case.
            if (t < 0) return -FresnelCS(-t);
            // Small arguments use the power series, stopping after 40 terms or once both new terms
            // fall below 1e-15.
            if (t <= 1.5)
            {
                double t2 = t * t;
                double t3 = t2 * t;
                double piDiv2 = Math.PI / 2;
                double piDiv2Squared = piDiv2 * piDiv2;
                double C = t;
                double S = t3 * piDiv2 / 3.0;
                double carry1 = t;
                double carry2 = t3 * piDiv2;
                double t4 = t2 * t2;
                double k;
                for (int i = 1; i <= 40; i++)
                {
                    k = 2.0 * i;
                    carry1 *= -piDiv2Squared * t4 / k / (k - 1.0);
                    double carry1Div4k1 = carry1 / (4 * i + 1);
                    carry2 *= -piDiv2Squared * t4 / k / (k + 1.0);
                    double carry2Div4k3 = carry2 / (4 * i + 3);
                    C += carry1Div4k1;
                    S += carry2Div4k3;
                    if (Math.Abs(carry1Div4k1) < 1.0e-15 && Math.Abs(carry2Div4k3) < 1.0e-15) break;
                }

                return new Complex(C, S);
            }

            // Large arguments use the asymptotic expansion around the limit 0.5 that both
            // integrals approach.
            double tSquared = t * t;
            double halfPi = Math.PI / 2;
            double angle = halfPi * tSquared;
            double sinAngle = Math.Sin(angle);
            double cosAngle = Math.Cos(angle);
            double sumBase = Math.PI * Math.PI * tSquared * tSquared;
            double carry1e = 1 / (Math.PI * t);
            double carry2e = 1 / (Math.PI * Math.PI * tSquared * t);
            double cNext = carry1e;
            double sNext = carry2e;
            for (int i = 1; i <= 30; i++)
            {
                double cPrev = carry1e;
                double sPrev = carry2e;
                carry1e *= -(4 * i - 3) * (4 * i - 1) / sumBase;
                carry2e *= -(4 * i - 1) * (4 * i + 1) / sumBase;

                // The series is asymptotic: past its smallest term the terms grow, so it stops there.
                if (Math.Abs(carry1e) > Math.Abs(cPrev) || Math.Abs(carry2e) > Math.Abs(sPrev)) break;
                cNext = cNext + carry1e;
                sNext = sNext + carry2e;
            }

            double c = 0.5 + cNext * sinAngle - sNext * cosAngle;
            double s = 0.5 - cNext * cosAngle - sNext * sinAngle;

            return new Complex(c, s);
        }
    }
}
