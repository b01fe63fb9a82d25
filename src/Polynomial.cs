/*
 * Finds the smallest non-negative real root of polynomials up to degree four in float math; a
 * negative result (usually -1) means no usable root. SolveQuartic depresses the quartic and takes
 * a root of its resolvent cubic from SolveCubic. It then factors the quartic into two quadratics,
 * which the out-parameter SolveQuadratic solves. Each solver falls back to the next lower degree
 * when its leading coefficient is tiny compared with the following ones.
 */
using UnityEngine;

public static class Polynomial
{
    /// <summary>
    /// Serves both as the ratio threshold for dropping a degree and as the tolerance for treating a
    /// root as zero or positive.
    /// </summary>
    public const float lowFloatValue = 0.0001f;

    public static float SolveQuartic(float a, float b, float c, float d, float e)
    {
        // A zero b makes a / b infinite, or NaN when a is also zero; either fails the test, so
        // that coefficient alone does not trigger the drop. For example, a = 0.00001 and b = 1
        // give 0.00001 < 0.0001, so the cubic is solved instead.
        if (Mathf.Abs(a / b) < lowFloatValue ||
            Mathf.Abs(a / c) < lowFloatValue ||
            Mathf.Abs(a / d) < lowFloatValue)
        {
            return SolveCubic(b, c, d, e);
        }

        // Normalizing to a monic quartic and substituting x = y - b/4 gives the depressed form y^4
        // + p y^2 + q y + r with the p, q and r computed below.
        float bElement = b / a;
        float cElement = c / a;
        float dElement = d / a;
        float eElement = e / a;
        float bElementSqr = bElement * bElement;
        float p = -3.0f * bElementSqr * 0.125f + cElement;
        float q = bElementSqr * bElement * 0.125f - bElement * cElement * 0.5f + dElement;
        float r = -3.0f * bElementSqr * bElementSqr / 256.0f + cElement * bElementSqr / 16.0f - bElement * dElement * 0.25f + eElement;
        // Writing y^4 + p y^2 + q y + r as (y^2 + u y + w)(y^2 - u y + t) requires p = w + t -
        // u^2, q = u(t - w) and r = w t. Setting z = u^2 leads to this resolvent cubic, z^3 + 2p
        // z^2 + (p^2 - 4r) z - q^2 = 0.
        float z = SolveCubic(1.0f, p + p, p * p - 4.0f * r, -q * q);
        // A z near zero or below it leaves u at zero, where q / u cannot be used, so the quartic is
        // treated as biquadratic: w and t then satisfy w + t = p and w t = r.
        float u, w, t;
        if (z < lowFloatValue)
        {
            if (!SolveQuadratic(1.0f, -p, r, out w, out t))
            {
                return -1.0f;
            }
            u = 0.0f;
        }
        else
        {
            u = Mathf.Sqrt(z);
            // From w + t = p + z and t - w = q / u.
            w = (p + z - q / u) * 0.5f;
            t = (p + z + q / u) * 0.5f;
        }
        float v = -u;
        float subresult0, subresult1;
        float result0 = -1.0f;
        float result1 = -1.0f;
        float bOverFour = bElement / 4.0f;
        // Each factor's roots are shifted back by -b/4 to give roots of the original x.
        if (SolveQuadratic(1.0f, u, w, out subresult0, out subresult1))
        {
            subresult0 -= bOverFour;
            subresult1 -= bOverFour;
            // Keeps the smaller non-negative root of the pair. If subresult0 is negative,
            // subresult1 is taken even when it is negative too, and the later checks then read it
            // as no root.
            if (subresult0 < 0.0f)
            {
                result0 = subresult1;
            }
            else
            {
                if (subresult1 < 0.0f)
                {
                    result0 = subresult0;
                }
                else
                {
                    result0 = Mathf.Min(subresult0, subresult1);
                }
            }
        }
        if (SolveQuadratic(1.0f, v, t, out subresult0, out subresult1))
        {
            subresult0 -= bOverFour;
            subresult1 -= bOverFour;
            if (subresult0 < 0.0f)
            {
                result1 = subresult1;
            }
            else
            {
                if (subresult1 < 0.0f)
                {
                    result1 = subresult0;
                }
                else
                {
                    result1 = Mathf.Min(subresult0, subresult1);
                }
            }
        }

        // The two factors' candidates are combined in the same way, so the overall result is the
        // smallest non-negative root found, or negative.
        if (result0 < 0.0f)
        {
            return result1;
        }
        if (result1 < 0.0f)
        {
            return result0;
        }
        return Mathf.Min(result0, result1);
    }

    public static float SolveCubic(float a, float b, float c, float d)
    {
        if (Mathf.Abs(a / b) < lowFloatValue)
        {
            return SolveQuadratic(b, c, d);
        }
        float result;

        float bElement = b / a;
        float cElement = c / a;
        float dElement = d / a;
        // mShift and nShift are the Q and R of the trigonometric form of the cubic solution,
        // computed from the monic coefficients.
        float mShift = (bElement * bElement - cElement * 3.0f) / 9.0f;
        float mShiftCubed = mShift * mShift * mShift;
        float nShift= (2.0f * bElement * bElement * bElement - 9.0f * bElement * cElement + 27.0f * dElement) / 54.0f;
        float nShiftSqr = nShift * nShift;
        // R^2 < Q^3 means three distinct real roots, which are found with the cosine formula;
        // otherwise there is one real root, found by Cardano's form below.
        if (nShiftSqr < mShiftCubed)
        {
            float theta = Mathf.Acos(nShift / Mathf.Sqrt(mShiftCubed));
            float subresultConvergence = -2.0f * Mathf.Sqrt(mShift);
            float subresult2 = subresultConvergence;
            float subresult1 = subresultConvergence;
            float subresult0 = subresultConvergence;
            subresult0 *= Mathf.Cos(theta / 3.0f);
            subresult1 *= Mathf.Cos((theta + 2.0f * Mathf.PI) / 3.0f);
            subresult2 *= Mathf.Cos((theta - 2.0f * Mathf.PI) / 3.0f);
            subresult0 -= bElement / 3.0f;
            subresult1 -= bElement / 3.0f;
            subresult2 -= bElement / 3.0f;

            // Only roots above lowFloatValue count; the smallest of them is returned, or -1 if
            // none qualifies.
            result = -1.0f;
            if (subresult0 > lowFloatValue)
            {
                result = subresult0;
            }
            if (subresult1 > lowFloatValue)
            {
                if (subresult1 < result || result < 0.0f)
                {
                    result = subresult1;
                }
            }
            if (subresult2 > lowFloatValue)
            {
                if (subresult2 < result || result < 0.0f)
                {
                    result = subresult2;
                }
            }
            return result;
        }

        // e is -sign(R) times the cube root of |R| + sqrt(R^2 - Q^3), and the root is e + Q/e -
        // b/3. This root is returned even when it is negative.
        float e = -Mathf.Pow(Mathf.Abs(nShift) + Mathf.Sqrt(nShiftSqr - mShiftCubed), 0.333333333f);
        float f = 0.0f;
        if (e != 0.0f)
        {
            if (nShift < 0.0f)
            {
                e = -e;
            }
            f = e + mShift / e;
        }
        f -= bElement / 3.0f;
        return f;
    }

    /// <summary>
    /// Returns the smallest non-negative root. A tiny a, or an a that is tiny relative to b, turns
    /// the equation linear, giving -c/b, which is returned even when negative. For example, (1, -3,
    /// 2) has discriminant 1 and roots 2 and 1, so it returns 1.
    /// </summary>
    public static float SolveQuadratic(float a, float b, float c)
    {
        float aAbs = Mathf.Abs(a);
        float bAbs = Mathf.Abs(b);
        if (aAbs < lowFloatValue || (bAbs > lowFloatValue && aAbs / bAbs < lowFloatValue))
        {
            if (bAbs < lowFloatValue)
            {
                return -1.0f;
            }
            return -c / b;
        }

        float discriminant = b * b - 4.0f * a * c;
        if (discriminant < 0.0f)
        {
            return -1.0f;
        }
        float sqrtDiscriminant = Mathf.Sqrt(discriminant);
        float twoA = 2.0f * a;
        float result0 = (-b + sqrtDiscriminant) / twoA;
        float result1 = (-b - sqrtDiscriminant) / twoA;
        // A root within lowFloatValue of zero returns 0 before any sign test.
        if (Mathf.Abs(result0) < lowFloatValue)
        {
            return 0.0f;
        }
        if (Mathf.Abs(result1) < lowFloatValue)
        {
            return 0.0f;
        }
        if (result0 < 0.0f)
        {
            return result1 < 0.0f ? -1.0f : result1;
        }
        if (result1 < 0.0f)
        {
            return result0;
        }
        return Mathf.Min(result0, result1);
    }

    /// <summary>
    /// Returns both roots in the order +sqrt then -sqrt, without filtering by sign. The bool is
    /// false only for a degenerate linear case or a negative discriminant.
    /// </summary>
    public static bool SolveQuadratic(float a, float b, float c, out float r1, out float r2)
    {
        float aAbs = Mathf.Abs(a);
        float bAbs = Mathf.Abs(b);
        if (aAbs < lowFloatValue || (bAbs > lowFloatValue && aAbs / bAbs < lowFloatValue))
        {
            if (bAbs < lowFloatValue)
            {
                r1 = -1.0f;
                r2 = -1.0f;
                return false;
            }
            r1 = r2 = -c / b;
            return true;
        }

        float discriminant = b * b - 4.0f * a * c;
        if (discriminant < 0.0f)
        {
            r1 = -1.0f;
            r2 = -1.0f;
            return false;
        }
        float sqrtDiscriminant = Mathf.Sqrt(discriminant);
        float twoA = 2.0f * a;
        r1 = (-b + sqrtDiscriminant) / twoA;
        r2 = (-b - sqrtDiscriminant) / twoA;

        return true;
    }
}
