using UnityEngine;

/// <summary>
/// A path of cubic Bézier curves joined end to end, in the object's local space: points 0-3 are
/// the first curve, 3-6 the second and so on, so there are 3 * CurveCount + 1 points. GroupMover
/// walks units along it curve by curve.
/// </summary>
public class BezierSpline : MonoBehaviour
{
	[SerializeField]
	private Vector3[] points = new Vector3[]
	{
		new Vector3(1f, 0f, 0f),
		new Vector3(2f, 0f, 0f),
		new Vector3(3f, 0f, 0f),
		new Vector3(4f, 0f, 0f)
	};

	/// <summary>
	/// Steps used to measure a curve's length.
	/// </summary>
	private const int LENGTH_STEPS = 20;

	public int CurveCount
	{
		get { return points == null || points.Length < 4 ? 0 : (points.Length - 1) / 3; }
	}

	public int ControlPointCount
	{
		get { return points == null ? 0 : points.Length; }
	}

	public Vector3 GetControlPoint(int index)
	{
		return points[index];
	}

	public void SetControlPoint(int index, Vector3 point)
	{
		points[index] = point;
	}

	#region Points
	/// <summary>
	/// The world point at t along the whole spline, 0 the start and 1 the end; each curve takes an
	/// equal share of t.
	/// </summary>
	public Vector3 GetPoint(float t)
	{
		int curve;
		t = ToCurveTime(t, out curve);
		return GetPoint(curve, t);
	}

	/// <summary>
	/// The world point at t (0 to 1) along one curve.
	/// </summary>
	public Vector3 GetPoint(int curve, float t)
	{
		int i = ClampCurve(curve) * 3;
		return transform.TransformPoint(Bezier(points[i], points[i + 1], points[i + 2], points[i + 3], Mathf.Clamp01(t)));
	}

	/// <summary>
	/// The world direction of travel (length 1) at t along one curve.
	/// </summary>
	public Vector3 GetDirection(int curve, float t)
	{
		int i = ClampCurve(curve) * 3;
		Vector3 velocity = transform.TransformPoint(BezierDerivative(points[i], points[i + 1], points[i + 2], points[i + 3], Mathf.Clamp01(t))) - transform.position;
		return velocity.normalized;
	}

	public Vector3 GetDirection(float t)
	{
		int curve;
		t = ToCurveTime(t, out curve);
		return GetDirection(curve, t);
	}

	/// <summary>
	/// The length of one curve in world units, measured along LENGTH_STEPS straight pieces.
	/// </summary>
	public float GetCurveLength(int curve)
	{
		float length = 0f;
		Vector3 previous = GetPoint(curve, 0f);
		for (int step = 1; step <= LENGTH_STEPS; step++)
		{
			Vector3 point = GetPoint(curve, step / (float)LENGTH_STEPS);
			length += Vector3.Distance(previous, point);
			previous = point;
		}
		return length;
	}
	#endregion

	#region Maths
	private int ClampCurve(int curve)
	{
		return Mathf.Clamp(curve, 0, Mathf.Max(0, CurveCount - 1));
	}

	private float ToCurveTime(float t, out int curve)
	{
		if (t >= 1f)
		{
			curve = Mathf.Max(0, CurveCount - 1);
			return 1f;
		}
		t = Mathf.Clamp01(t) * CurveCount;
		curve = (int)t;
		return t - curve;
	}

	private static Vector3 Bezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float u = 1f - t;
		return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
	}

	private static Vector3 BezierDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float u = 1f - t;
		return 3f * u * u * (p1 - p0) + 6f * u * t * (p2 - p1) + 3f * t * t * (p3 - p2);
	}
	#endregion
}
