/*
 * Draws a jittered line from a target to an origin with a LineRenderer. A coroutine started in
 * Start rebuilds the line's points every fInterval seconds. The object destroys itself once either
 * end is gone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class ConnectingParticleEffect : MonoBehaviour
{
	public Transform target = null;
	public Vector3 vTargetOffset = Vector3.zero;
	public Transform origin = null;
	public Vector3 vOriginOffset = Vector3.zero;
	public float fAvgSegmentSize = 0.2f;

	public float fVariation = 0.2f;
	public float fInterval = 0.1f;

	LineRenderer m_oLineRenderer;
	public LineRenderer oLineRenderer
	{
		get 
		{ 
			// Looked up on first access and cached after that.
			if (m_oLineRenderer == null)
			{
				m_oLineRenderer = GetComponent<LineRenderer>();
			}
			return m_oLineRenderer;
		}
    }

	// Use this for initialization
	void Start () {
		StartCoroutine(TickRepeater());
	}

	IEnumerator TickRepeater()
	{
		while (true)
		{
			Vector3[] points = CalculateNewPoints();
			oLineRenderer.positionCount = points.Length;
			oLineRenderer.SetPositions(points);
			// Created on each pass, so a change to fInterval takes effect at the next wait.
			WaitForSeconds CoroutineDelay = new WaitForSeconds(fInterval);
			yield return CoroutineDelay;
		}
	}

	public Vector3[] CalculateNewPoints()
	{
		// Unity's null check also covers destroyed transforms. The empty array leaves the line
		// with no points while the destroy completes.
		if (target == null || origin == null)
		{
			Destroy(gameObject);
			return new Vector3[0];
		}

		float fDist = Vector3.Distance(target.position + vTargetOffset, origin.position + vOriginOffset);
		Vector3 normalized = (target.position + vTargetOffset - (origin.position + vOriginOffset)).normalized;

		List<Vector3> points = new List<Vector3>();
        points.Add(target.position + vTargetOffset);
		fDist -= fAvgSegmentSize;
		// Steps from the target toward the origin in fAvgSegmentSize steps. Each point sits fDist
		// from the offset origin along the direction and is nudged by up to fVariation on each
		// axis. That gives about distance / fAvgSegmentSize inner points. The positive-size test
		// keeps a zero or negative size from looping forever.
		while (fDist > 0.0f && fAvgSegmentSize > 0.0f)
		{
			points.Add(origin.position + vOriginOffset + fDist * normalized + Vector3.up * Random.Range(-fVariation, fVariation) + Vector3.right * Random.Range(-fVariation, fVariation) + Vector3.forward * Random.Range(-fVariation, fVariation));
			fDist -= fAvgSegmentSize;
		}
		// The last point is the origin without vOriginOffset, unlike every point placed before it.
		points.Add(origin.position);

		return points.ToArray();
	}
}
