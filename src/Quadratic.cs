/*
 * Solves a x^2 + b x + c = 0, using Mathf.Approximately as the zero test. Solve yields both roots,
 * and SolveLowestPositiveValue picks the smallest non-negative one, or -1.
 */
using UnityEngine;

public static class Quadratic
{
    public static float SolveLowestPositiveValue(float a, float b, float c)
    {
        float result0;
        float result1;
        bool solved = Solve(a, b, c, out result0, out result1);
        if (!solved)
        {
            return -1.0f;
        }
        // A root approximately equal to zero returns 0 before the sign checks.
        if (Mathf.Approximately(result0, 0.0f))
        {
            return 0.0f;
        }
        if (Mathf.Approximately(result1, 0.0f))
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

    public static bool Solve(float a, float b, float c, out float result0, out float result1)
    {
        // A near-zero a turns the equation linear and gives the single root -c/b twice; if b is
        // also near zero, there is no solution.
        if (Mathf.Approximately(a, 0.0f))
        {
            if (Mathf.Approximately(b, 0.0f))
            {
                result0 = -1.0f;
                result1 = -1.0f;
                return false;
            }
            result0 = result1 = -c / b;
            return true;
        }

        float discriminant = b * b - 4.0f * a * c;
        // A near-zero discriminant gives a double root: (1, -2, 1) yields 1 for both.
        if (Mathf.Approximately(discriminant, 0.0f))
        {
            result0 = result1 = -b / (2.0f * a);
            return true;
        }
        if (discriminant < 0.0f)
        {
            result0 = -1.0f;
            result1 = -1.0f;
            return false;
        }
        discriminant = Mathf.Sqrt(discriminant);
        result0 = (-b + discriminant) / (2.0f * a);
        result1 = (-b - discriminant) / (2.0f * a);
        return true;
    }
}
