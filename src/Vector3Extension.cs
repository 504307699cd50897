/*
 * Gives a triangle's unnormalized normal as the cross of v0−v1 and v0−v2.
 */
using UnityEngine;

public static class Vector3Extension
{
    public static Vector3 TriangleNormal(this Vector3 v0,Vector3 v1,Vector3 v2)
    {
        Vector3 ab = v0 - v1;
        Vector3 ac = v0 - v2;
        return Vector3.Cross(ab, ac);
    }
}
