/*
 * Quaternion blending helpers that work directly on the four components. Lerp blends them linearly
 * and does not normalize the result. Slerp blends along the arc and falls back to Lerp when the
 * inputs line up. Both can negate p first so the blend takes the shorter rotation.
 */
using UnityEngine;

public static class QuaternionExtension
{
    public static Quaternion Lerp(Quaternion p, Quaternion q, float t, bool shortWay)
    {
        float num;
        if (shortWay)
        {
            num = Quaternion.Dot(p, q);
            if (num < 0.0f)
            {
                // Negating p gives the same rotation with the opposite dot product, so the
                // recursive call blends the short way. For example, a dot of -0.5 becomes 0.5.
                return Lerp(ScalarMultiply(p, -1.0f), q, t, true);
            }
        }
        Quaternion quaternion = Quaternion.identity;
        quaternion.x = p.x*(1 - t) + q.x*t;
        quaternion.y = p.y*(1 - t) + q.y*t;
        quaternion.z = p.z*(1 - t) + q.z*t;
        quaternion.w = p.w*(1 - t) + q.w*t;

        return quaternion;
    }

    public static Quaternion Slerp(Quaternion p, Quaternion q, float t, bool shortWay)
    {
        float fCos = Quaternion.Dot(p, q);

        if (shortWay && fCos < 0.0f)
        {
            return Slerp(ScalarMultiply(p, -1.0f), q, t, true);
        }

        // At a dot of 1 the angle is zero and dividing by its sine would fail, so plain linear
        // blending is used instead.
        if (fCos >= 1.0f)
        {
            return Lerp(p, q, t, false);
        }

        float fAngle = Mathf.Acos(fCos);

        Quaternion pp = ScalarMultiply(p, Mathf.Sin((1.0f - t) * fAngle));
        Quaternion pq = ScalarMultiply(q, Mathf.Sin(t * fAngle));

        float sin = 1.0f / Mathf.Sin(fAngle);
        return ScalarMultiply(Add(pp, pq), sin);
    }

    public static Quaternion ScalarMultiply(Quaternion input, float scalar)
    {
        return new Quaternion(input.x * scalar, input.y * scalar, input.z * scalar, input.w * scalar);
    }

    public static Quaternion Add(Quaternion p, Quaternion q)
    {
        return new Quaternion(p.x + q.x, p.y + q.y, p.z + q.z, p.w + q.w);
    }
}
