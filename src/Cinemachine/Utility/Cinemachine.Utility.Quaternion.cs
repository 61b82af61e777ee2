using UnityEngine;

namespace Cinemachine.Utility
{
    /// <summary>Quaternion extension methods.</summary>
    public static class UnityQuaternionExtensions
    {
        /// <summary>
        /// Blends qA to qB by lerping each Euler angle in a frame built from qA's forward flattened
        /// onto up. This keeps the blend from adding roll about up. If either forward is parallel
        /// to up, it falls back to a plain slerp.
        /// </summary>
        public static Quaternion SlerpWithReferenceUp(
            Quaternion qA, Quaternion qB, float t, Vector3 up)
        {
            // If either projected forward is near zero, we'll skip the fancy stuff and
            // just slerp.
            Vector3 rayA = qA * Vector3.forward;
            Vector3 rayB = qB * Vector3.forward;
            rayA = rayA.ProjectOntoPlane(up);
            rayB = rayB.ProjectOntoPlane(up);
            if (rayA.AlmostZero() || rayB.AlmostZero())
                return Quaternion.Slerp(qA, qB, t);

            // Work with the projected forwards
            Quaternion qm = Quaternion.LookRotation(rayA, up);
            // Both rotations are expressed relative to qm, so their Euler angles start near qA.
            // LerpAngle then takes the shorter way round on each axis.
            Quaternion q1 = Quaternion.Inverse(qm) * qA;
            Quaternion q2 = Quaternion.Inverse(qm) * qB;

            // Minimize rotation angle.
            Vector3 euler1 = q1.eulerAngles;
            Vector3 euler2 = q2.eulerAngles; 
            Quaternion q = qm * Quaternion.Euler(
                Mathf.LerpAngle(euler1.x, euler2.x, t),
                Mathf.LerpAngle(euler1.y, euler2.y, t),
                Mathf.LerpAngle(euler1.z, euler2.z, t));
            return q;
        }

        public static Quaternion Normalized(this Quaternion q)
        {
            Vector4 v = new Vector4(q.x, q.y, q.z, q.w).normalized;
            return new Quaternion(v.x, v.y, v.z, v.w);
        }

        /// <summary>Decompose a rotation in a worldUp reference frame.</summary>
        /// <param name="orient">The orientation to be decomposed.</param>
        /// <param name="lookAtDir">The direction to be transformed</param>
        /// <param name="worldUp">The coordinate system to use</param>
        /// <returns>Rotation where x is the vertical (up/down) angle,
        /// and y is the planar angle.</returns>
        public static Vector2 GetCameraRotationToTarget(
            this Quaternion orient, Vector3 lookAtDir, Vector3 worldUp)
        {
            // A zero direction has no angles, so both come back as zero.
            if (lookAtDir.AlmostZero())
                return Vector2.zero;

            Quaternion q = Quaternion.Inverse(orient);     // transform to local space
            Vector3 up = q * worldUp;
            Vector3 fwd = q * lookAtDir;

            // Planar angle from the reference axis to fwd
            float lat = 0;
            // If fwd is parallel to up, there is no planar angle and lat stays 0.
            Vector3 axis = fwd.ProjectOntoPlane(up);
            if (!axis.AlmostZero())
            {
                Vector3 refAxis = Vector3.forward.ProjectOntoPlane(up);
                if (refAxis.AlmostZero())
                {
                    // If the reference axis and the worldUp are aligned, we need
                    // another degree of freedom.  Do this by taking local down
                    // or local up
                    if (Vector3.Dot(refAxis, up) > 0)
                        refAxis = Vector3.down.ProjectOntoPlane(up);
                    else
                        refAxis = Vector3.up.ProjectOntoPlane(up);
                }
                // Signed about up, so lat lies in (-180, 180].
                lat = refAxis.SignedAngle(axis, up);
            }
            q = Quaternion.AngleAxis(lat, up);
            // The vertical angle is measured after undoing lat, about the rotated right axis. The
            // result is (vertical, planar).
            float lng = (q * Vector3.forward).SignedAngle(fwd, q * Vector3.right);
            return new Vector2(lng, lat);
        }

        /// <summary>Apply a rotation in a worldUp reference frame</summary>
        public static Quaternion ApplyCameraRotation(
            this Quaternion orient, Vector2 rot, Vector3 worldUp)
        {
            // Pitch is applied in local space
            Quaternion R = Quaternion.AngleAxis(rot.x, Vector3.right);

            // Then yaw around worldUp
            return Quaternion.AngleAxis(rot.y, worldUp) * orient * R;
        }
    }
}
