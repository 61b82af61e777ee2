using UnityEngine;


public struct Circle {
	public Vector2 vCenterpoint;
	public float fRadius;

	public bool Contains(Vector2 point) {
		// Strict comparison, so boundary points are outside.
		return Vector2.Distance(point, vCenterpoint) < fRadius;
	}

	
}

public static class MathExt {

	public static RaycastHit[] raycastHits = new RaycastHit[80];
	public static Collider[] colliderHits = new Collider[80];

	//Adapted from http://stackoverflow.com/questions/401847/circle-rectangle-collision-detection-intersection
	public static float DistanceCircleWithRectangle (Vector2 circleCenter, float circleRadius, Vector2 rectangleCenter, float rectangleWidth, float rectangleHeight) {
        // Clamping at 0 means an axis on which the center lies within the rectangle adds no
        // distance.
        float cdistx = Mathf.Max(Mathf.Abs(circleCenter.x - rectangleCenter.x) - rectangleWidth / 2, 0);
        float cdisty = Mathf.Max(Mathf.Abs(circleCenter.y - rectangleCenter.y) - rectangleHeight / 2, 0);
		// Returns sqrt(d^2 - r^2), where d is the gap from the circle center to the rectangle, not
		// d - r. E.g. d = 5 and r = 3 give 4. It is 0 whenever d <= r.
		float val = (cdistx*cdistx + cdisty*cdisty) - circleRadius*circleRadius;

		//Either the circle is inside the rectangle and we want 0 or the point is outside and we want a really small positive number
		if (val > 0) {
			return Mathf.Sqrt(val);
		}
		return 0;
	}

	public static bool IsPointInDistanceToRectangle (Vector2 point, Vector2 rectangleCenter, float rectangleWidth, float rectangleHeight, float distance) {
        float cdistx = Mathf.Max(Mathf.Abs(point.x - rectangleCenter.x) - rectangleWidth / 2, 0);
        float cdisty = Mathf.Max(Mathf.Abs(point.y - rectangleCenter.y) - rectangleHeight / 2, 0);
		// Compares squares to avoid a root; a point exactly at distance counts.
		return cdistx*cdistx + cdisty*cdisty <= distance*distance;
	}

	/** Distance from \a point to a rectangle. Zero if \a point is inside the rectangle. */
	public static float DistancePointWithRectangle (Vector2 point, Vector2 rectangleCenter, float rectangleWidth, float rectangleHeight) {
        float cdistx = Mathf.Max( Mathf.Abs(point.x - rectangleCenter.x) - rectangleWidth/2, 0);
        float cdisty = Mathf.Max( Mathf.Abs(point.y - rectangleCenter.y) - rectangleHeight/2, 0);
		return Mathf.Sqrt(cdistx*cdistx + cdisty*cdisty);
	}

	/** Returns the closest point on the circle. If the \a linePoint1 is the center of the circle, any point on the circle border may be returned. The point returned is on the border of the circle.*/
	public static Vector2 ForcedIntersectionLineCircle (Vector2 linePoint1, Vector2 linePoint2, Vector2 circleMid, float radius) {
		Vector2 ab = (linePoint2 - linePoint1);
		float magn = ab.sqrMagnitude;
		// 2D cross product of the endpoints relative to circleMid; sqr below is the line-circle
		// discriminant. linePoint1 and linePoint2 must differ, or magn is zero.
		float cross = (linePoint1.x - circleMid.x) * (linePoint2.y - circleMid.y) - (linePoint2.x - circleMid.x) * (linePoint1.y - circleMid.y);

		float sqr = radius*radius*magn - cross*cross;

		float x1, y1;

		// A missed line would give NaN; clamping returns the foot of the perpendicular from
		// circleMid instead.
		if (sqr <= 0) {
			//Line is tangent to the circle
			sqr = 0;
		}

		float sqrt = Mathf.Sqrt(sqr);
		// Mathf.Sign picks which of the two intersections is returned. It gives 1 for zero, so a
		// horizontal line takes the +x one.
		x1 = (cross * ab.y + Mathf.Sign(ab.y) * ab.x * sqrt)/(magn)+circleMid.x;
		y1 = (-cross * ab.x + Mathf.Abs(ab.y) * sqrt)/(magn)+circleMid.y;

		return new Vector2(x1, y1);
	}

	/** Returns the squared distance from \a p to \a proj where \a proj is the closest point on the line through \a a and \a b with the restriction that proj must lie between \a a and \a b */
	public static float ClosestSqrDistanceLinePieceToPoint (Vector2 a, Vector2 b, Vector2 p) {
		var ln = a-b;
		var l = ln.sqrMagnitude;

		// A degenerate segment reduces to the distance to a.
		if (l == 0.0) {
			var pa = p-a;
			return pa.sqrMagnitude;
		}

		// Consider the line extending the segment, parameterized as a + t (b - a).
		// We find projection of point p onto the line.
		// It falls where t = [(p-a) . (b-a)] / |b-a|^2

		var t = Vector2.Dot(p-a, b-a)/l;

		// Clamping t keeps the projection on the segment, so the nearest endpoint is used beyond
		// either end.
		if (t <= 0.0) {
			var ap = p-a;
			return ap.sqrMagnitude;
		}
		else if (t >= 1.0) {
			var bp = p-b;
			return bp.sqrMagnitude;
		}

		return (p - (a + t * (b-a))).sqrMagnitude;
	}

	/** Returns the closest point on the line through \a a and \a (with the restriction that the point must lie between \a a and \a b, not on the line extending the line piece) */
	public static Vector2 ClosestPointOnLinePieceToPoint (Vector2 a, Vector2 b, Vector2 p) {
		var ln = a-b;
		var l = ln.sqrMagnitude;

		if (l == 0.0) {
			return a;
		}

		// Consider the line extending the segment, parameterized as a + t (b - a).
		// We find projection of point p onto the line.
		// t = [(p-a) . (b-a)] / |b-a|^2
		var t = Vector2.Dot(p-a, b-a)/l;

		if (t <= 0.0) {
			return a;
		}
		else if (t >= 1.0) {
			return b;
		}

		return (a + t * (b-a));
	}

	private static int RelativeCCW(float x1, float y1, float x2, float y2, float px, float py) {
		x2 -= x1;
		y2 -= y1;
		px -= x1;
		py -= y1;
		float ccw = px * y2 - py * x2;
		if (ccw == 0.0f) {
			// The point is colinear, classify based on which side of
			// the segment the point falls on.  We can calculate a
			// relative value using the projection of px,py onto the
			// segment - a negative value indicates the point projects
			// outside of the segment in the direction of the particular
			// endpoint used as the origin for the projection.
			ccw = px * x2 + py * y2;
			if (ccw > 0.0f) {
				// Reverse the projection to be relative to the original x2,y2
				// x2 and y2 are simply negated.
				// px and py need to have (x2 - x1) or (y2 - y1) subtracted
				//    from them (based on the original values)
				// Since we really want to get a positive answer when the
				//    point is "beyond (x2,y2)", then we want to calculate
				//    the inverse anyway - thus we leave x2 & y2 negated.
				px -= x2;
				py -= y2;
				ccw = px * x2 + py * y2;
				if (ccw < 0.0f) {
					ccw = 0.0f;
				}
			}
		}
		// Returns -1 or 1 for the side. A collinear point gives -1 before the first endpoint, 1
		// beyond the second, and 0 on the segment.
		return (ccw < 0.0f) ? -1 : ((ccw > 0.0f) ? 1 : 0);
	}

	/** Check if two lines intersect.
	  * \return True if the lines intersect
	  */
	public static bool LinesIntersect(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4) {
		// Each segment's endpoints must straddle or touch the other's line. Shared endpoints and
		// collinear overlap count as intersecting.
		return	((RelativeCCW(x1, y1, x2, y2, x3, y3) *
				  RelativeCCW(x1, y1, x2, y2, x4, y4)) <= 0)
			&&
				((RelativeCCW(x3, y3, x4, y4, x1, y1) *
				  RelativeCCW(x3, y3, x4, y4, x2, y2)) <= 0);
	}

	public static bool IsInHalfPlane (Vector2 borderPoint, float angle, Vector2 point) {
		// Calcuale two points which are on the border and then use that to calculate
		// which side the point is on. See http://math.stackexchange.com/a/274728/181372
		Vector2 p1 = borderPoint + new Vector2( Mathf.Cos( angle * Mathf.Deg2Rad ), Mathf.Sin( angle * Mathf.Deg2Rad ));
		Vector2 p2 = borderPoint - new Vector2( Mathf.Cos( angle * Mathf.Deg2Rad ), Mathf.Sin( angle * Mathf.Deg2Rad ));

		return (Vector2.SqrMagnitude(point - p1) <= Vector2.SqrMagnitude(point - p2));
	}

	public static bool TouchesHalfPlane (Vector2 borderPoint, float angle, Collider2D collider) {
		if (collider == null) return false;

		if (collider is BoxCollider2D) {
			var col = collider as BoxCollider2D;
			Vector2 center = col.offset;
			Vector2 halfSize = col.size/2;

			// The furthest point of a transformed box along any direction is a corner, so testing
			// the four corners is exact.
			for (int i = 1; i >= -1; i -= 2) {
				for (int j = 1; j >= -1; j -= 2) {
					Vector2 p = center;
					p.x += j * halfSize.x;
					p.y += i * halfSize.y;
					p = col.transform.TransformPoint(p);

					if (IsInHalfPlane(borderPoint, angle, p)) {
						return true;
					}
				}
			}
			return false;
		} else if (collider is CircleCollider2D) {
			var col = collider as CircleCollider2D;
			Vector2 center = col.transform.TransformPoint(col.offset);
			var radius = col.radius * col.transform.localScale.y;


			// The circle's extreme point toward angle is its deepest point into the half-plane, so
			// it alone decides. The radius uses localScale.y only.
			Vector2 p = center + new Vector2(radius * Mathf.Cos(angle * Mathf.Deg2Rad), radius * Mathf.Sin(angle * Mathf.Deg2Rad));
			return IsInHalfPlane(borderPoint, angle, p);

		} else if (collider is PolygonCollider2D) {
			var col = collider as PolygonCollider2D;
			for (int i = 0; i < col.points.Length; i++) {
				var p = col.transform.TransformPoint(col.points[i]);
				if (IsInHalfPlane(borderPoint, angle, p)) {
					return true;
				}
			}
			return false;
		} else {
			//Fallback, at least check if the center is in there (or rather the transform position)
			return IsInHalfPlane(borderPoint, angle, collider.transform.position);
		}
	}

	/** Distance from \a point to \a collider. */
	public static float DistancePointCollider (Vector2 point, Collider2D collider) {
		if (collider is BoxCollider2D) {
			BoxCollider2D boxCollider = collider as BoxCollider2D;

			Vector2 center = boxCollider.offset;
			Vector2 halfSize = boxCollider.size/2;

			float minDist = Vector2.SqrMagnitude((Vector2)boxCollider.transform.TransformPoint(center) - point);

			// Corner signs for i = 0..3 are (-,-), (-,+), (+,+), (+,-), so i and (i+1)%4 are
			// adjacent corners.
			System.Func<int, Vector2> transformPoint = i => (Vector2)boxCollider.transform.TransformPoint(center + new Vector2((i/2*2 - 1) * halfSize.x, ((i+1)%4/2*2 - 1) * halfSize.y));
			for (int i = 0; i < 4; i++) {
				float dist = MathExt.ClosestSqrDistanceLinePieceToPoint(transformPoint(i), transformPoint((i+1)%4), point);
				if (minDist > dist) {
					minDist = dist;
				}
			}
			return Mathf.Sqrt(minDist);
		} else if (collider is CircleCollider2D) {
			var col = collider as CircleCollider2D;
			Vector2 center = col.transform.TransformPoint(col.offset);
			var radius = col.radius * col.transform.localScale.y;
			return Mathf.Max(0, Vector2.Distance(center, point) - radius);
		} else if (collider is PolygonCollider2D) {
			var col = collider as PolygonCollider2D;
			// -1 marks "no edge yet". An empty points array leaves it, and its root is NaN.
			float minDist = -1;
			for (int i = 0; i < col.points.Length; i++) {
				Vector2 p1 = col.points[i];
				Vector2 p1t = col.transform.TransformPoint(p1);
				Vector2 p2 = col.points[(i+1)%col.points.Length];
				Vector2 p2t = col.transform.TransformPoint(p2);

				var dist = MathExt.ClosestSqrDistanceLinePieceToPoint(p1t, p2t, point);
				if (minDist < 0 || minDist > dist) minDist = dist;
			}
			return Mathf.Sqrt(minDist);
		} else if (collider is EdgeCollider2D) {
			var col = collider as EdgeCollider2D;
			// Only the segment from points[0] to points[1] is measured.
			return Mathf.Sqrt(MathExt.ClosestSqrDistanceLinePieceToPoint(col.transform.TransformPoint(col.points[0]), col.transform.TransformPoint(col.points[1]), point));
		} else {
			Debug.LogWarning("Unknown collider type");
			return Vector2.Distance(collider.transform.position, point);
		}
	}

	/** Computes the height at the peak given a starting velocity and a gravity.
	 * Note that velocity may exceed terminal velocity\n
	 * \f$height = -v_{0} \frac{v_{0} / g + \Delta t}{2}\f$
	 * where \f$v_{0}\f$ is <b>startVelocity</b>, \f$g\f$ is <b>gravity</b> and \f$\Delta t\f$ is <b>deltaTime</b>
	 */
	public static float PeakHeight (float startVelocity, float gravity, float deltaTime) {
		// The deltaTime term accounts for frame-quantized gravity. With v0 = 10, g = -20 and dt =
		// 0.02 this gives 2.4 rather than the continuous 2.5. Gravity must have the opposite sign
		// to startVelocity for a positive height.
		return -startVelocity/2 * (startVelocity/gravity + deltaTime);
	}

	/** Computes the time to reach the peak.
	 *
	 * \f$t = -\frac{v_{0}}{g}\f$
	 * where \f$v_{0}\f$ is <b>startVelocity</b>, \f$g\f$ is <b>gravity</b>
	 */
	public static float PeakTime (float startVelocity, float gravity) {
		return -startVelocity / gravity;
	}

	/** Computes the time to fall \a heightDiff given an initial velocity of zero.
	 * Note that this functions assumes that the object is not exceeding terminal velocity.
	 *
	 * \f$\Delta t * (-0.5 + 0.5 \sqrt{1 - \frac{8h}{g \Delta t^{2}}})\f$
	 * where \f$\Delta t\f$ is <b>deltaTime</b>, \f$h\f$ is <b>heightDiff</b>, \f$g\f$ is <b>gravity</b>
	 */
	public static float FallTime (float heightDiff, float gravity, float deltaTime) {
		// Solve for t in this equation
		// delta_h*2 = gravity * t^2 + v0*t
		// v = v0 + gravity * t
		// In lagspikey situations: delta_h = v0 * deltaTime + gravity*deltaTime*deltaTime*(t+1)/2 (approximately)
		// I.E "lagspikeyness" is lost in the analysis, but the system is overall much easier to reason about

		// Multiply by 8*gravity/(t*deltaTime) in both sides
		// Square both sides and isolate terms with t
		// Complete the square (add 1 in both sides)
		// Take the square root
		// Divide by 2

		// This equation assumes no drag and no terminal velocity
		// Additionally the gravity should be constant between frames

		return deltaTime*(-0.5f + 0.5f*Mathf.Sqrt(1 - 8*heightDiff/(gravity*deltaTime*deltaTime)));
	}

	/** Returns the position given a start position and a start velocity after a time with given gravity.
	 */
	public static Vector2 FuturePosition (Vector2 position, Vector2 velocity, Vector2 gravity, float drag, float duration, float deltaTime, out Vector2 finalVelocity) {
		float t = duration;

		// The floor of 1/60 caps the step count. The loop runs whole steps until t is no longer
		// positive, so it can overshoot duration by up to one step. A duration of zero or less
		// returns the inputs unchanged.
		deltaTime = Mathf.Max(deltaTime, 1.0f/60);

		// Frame calculations for better accuracy in case of extreme lag spikes
		Vector2 deltaGFrame = deltaTime * gravity;
		// Drag is applied implicitly by dividing by (1 + deltaTime*drag) each step; e.g. drag 6 at
		// deltaTime 1/60 divides velocity by 1.1 per step. Velocity is updated before position, so
		// each step moves with the new velocity.
		var diffMul = 1 + deltaTime*drag;
		while (t > 0) {
			velocity = (velocity + deltaGFrame) / diffMul;
			position += deltaTime * velocity;
			t -= deltaTime;
		}

		finalVelocity = velocity;
		return position;
	}

	/** Returns the y coordinate after a time given a gravity, an initial position and velocity */
	public static float FutureHeight (float afterTime, float startPosition, float startVelocity, float gravity, float deltaTime) {
		float t = afterTime/deltaTime;
		// quantization of gravity effect
		return startPosition +
			t*deltaTime*startVelocity +
			gravity*deltaTime*deltaTime*t*(t+1)/2;
	}

	/** Computes how long it takes to fall through \a heightDiff units of air with a starting velocity of \a startVelocity */
	public static float FallTime (float startVelocity, float heightDiff, float gravity, float deltaTime) {
		// Assumes gravity is constant per frame and no drag

		float gravityTimesTSquared = deltaTime*deltaTime;
		float vsq = startVelocity*startVelocity;
		float gsq = gravity*gravity;

		// This is (g*dt/2 + v0)^2 - 2*g*h, the discriminant of g/2*t^2 + (v0 + g*dt/2)*t + h = 0,
		// where h is the positive drop. A negative value means the drop is never reached, and 0 is
		// returned.
		float p1 = gsq*gravityTimesTSquared/4 + startVelocity*gravity*deltaTime + vsq - 2*gravity*heightDiff;

		if (p1 < 0) return 0;
		// With a negative gravity this takes the later root. For v0 = 0, g = -20, dt = 0.02 and h
		// = 2.4: (0.2 - 9.8)/-20 = 0.48, matching the other overload.
		return (-(gravity*deltaTime/2 + startVelocity) - Mathf.Sqrt(p1))/gravity;
	}

	/** Computes how long it will take to accelerate from a given start speed to a target speed assuming the acceleration is constant per second */
	public static float TimeToReachTargetSpeed (float startSpeed, float targetSpeed, float accelerationPerSecond) {
		// A zero acceleration divides by zero: infinity, or NaN when the speeds are equal.
		return Mathf.Abs(targetSpeed-startSpeed) / accelerationPerSecond;
	}

	/** Computes how long it will take to reach a distance assuming a constant acceleration per second, a start speed, a target speed and a delta time
	  */
	public static float TimeToReachDistance (float distance, float startSpeed, float maxSpeed, float accelerationPerSecond, float deltaTime) {
		float timeToTarget = TimeToReachTargetSpeed(startSpeed, maxSpeed, accelerationPerSecond);

		float distAcc = (startSpeed + maxSpeed)*0.5f * timeToTarget;

		// Example: start 0, max 10, accel 20 gives 0.5 s and 2.5 units while accelerating. A
		// distance of 5 then takes 0.5 + 0.25 = 0.75.
		if (distAcc <= distance) return Mathf.Max(0, timeToTarget + (distance - distAcc)/maxSpeed);

		float discriminant = 0.25f + 2*distance / (accelerationPerSecond * deltaTime * deltaTime);
		if (discriminant < 0) return 0;
		// This branch solves distance = a*dt^2*n(n+1)/2 for n frames starting from rest, ignoring
		// startSpeed.
		return deltaTime * (-0.5f + Mathf.Sqrt(discriminant));
	}

	/** Returns the distance that will be traveled after a time given a start speed, and assuming acceleration takes place until a given max speed is reached.
	  * The \a accelerationPerSecond is the positive acceleration per second.
	  */
	public static float TraveledDistance (float startVelocity, float maxSpeed, float accelerationPerSecond, float time) {
		float timeToTarget = TimeToReachTargetSpeed(startVelocity, maxSpeed, accelerationPerSecond);

		if (timeToTarget <= time) {
			return timeToTarget*(startVelocity + maxSpeed)*0.5f + (time - timeToTarget)*maxSpeed;
		} else {
			// Example: start 0, max 10, accel 20, time 0.25: f = 0.5, midPoint 5, average 2.5,
			// giving 0.625.
			float f = time/timeToTarget;
			float midPoint = maxSpeed*f + (1-f)*startVelocity;
			float speed = (startVelocity + midPoint)*0.5f;
			return speed*time;
		}
	}

	/** Returns how fast one must initially jump to reach a given height */
	public static float VelocityRequiredToJump (float height, float gravity, float deltaTime) {
		// This inverts PeakHeight. A height of 2.4 with g = -20 and dt = 0.02 gives time 0.5 and
		// velocity 10.
		float time = FallTime(height, gravity, deltaTime) + deltaTime;

		return -time*gravity;
	}

	/** Returns true if a path should be able to be traversed using the simplistic jump given a start, two destination points to the left and right of the start (this is used to support JumpPoints where the exact destination point is not known).
	 * The destination will be checked towards both destination points to see if those can be traversed (either one might be unreachable).
	 * Only horizontal and vertical speed will be taken into account (since this is a simple jump), gravity will be accounted for (approximately).
	 *
	 * \param start The point where the path starts
	 * \param endLeft One destination to the left of \a start (has a lower x coordinate)
	 * \param endRight Another destination to the right of \a start (has a higher x coordinate)
	 * \param horizontalStartSpeed The character's current horizontal speed
	 * \param maxHorizontalSpeed When the heroes run/walk speed is at max speed
	 * \param verticalStartSpeed The hero's jump start velocity
	 * \param airAcceleration How fast the hero is able to accelerate horizontally while in the air per second
	 * \param gravity How fast the character is accelerated downward (should be negative)
	 */
	public static bool CanMakeJump (Vector2 start, Vector2 endLeft, Vector2 endRight, float horizontalStartSpeed, float maxHorizontalSpeed, float verticalStartSpeed, float airAcceleration, float gravity, float deltaTime) {
		// Mirrors the problem so the target lies to the right. The destinations swap roles and x
		// and speed are negated, so only endLeft needs checking below.
		if (start.x > endRight.x) {
			//Snapshot variables
			Vector2 _tmp_endLeft = endLeft - start;
			Vector2 _tmp_endRight = endRight - start;
			//Make sure end > start
			start = new Vector2 (0, 0);
			endRight = new Vector2 (-_tmp_endLeft.x, _tmp_endLeft.y);
			endLeft = new Vector2 (-_tmp_endRight.x, _tmp_endRight.y);
			horizontalStartSpeed *= -1;
		}

		float peakHeight = PeakHeight(verticalStartSpeed, gravity, deltaTime);
		float peakTime = PeakTime(verticalStartSpeed, gravity);
		float heightDiff = endLeft.y - start.y;

		if (peakHeight < heightDiff) {
			//Can never reach target
			return false;
		}

		// Falls from the peak down to the target's level; the argument is positive because
		// peakHeight >= heightDiff here.
		float fallTime = FallTime (peakHeight - heightDiff, gravity, deltaTime);
		float totalTime = peakTime + fallTime;

		/* Acceleration. Is the horizontal acceleration faster than the horizontal speed for the duration of the jump? If so then we need to take that
		 * into account since the enemy will move faster than its max speed. It's simple to calculate the maximum distance that such a jump could cover.
		 * Otherwise we assume the enemy can move at maxHorizontalSpeed during the whole jump. This is a conservative approximation which will not allow, say,
		 * jumps falling backwards down a cliff, but those are not very useful anyway.
		 */
		float accelTime = TimeToReachTargetSpeed(horizontalStartSpeed, maxHorizontalSpeed, airAcceleration);
		// Still accelerating at landing, so the distance uses the average of the start speed and
		// the speed reached at totalTime.
		if (accelTime >= totalTime) {
			//Calculate how fast we will be moving if we accelerate all the time
			float f = totalTime/accelTime;
			float midPoint = maxHorizontalSpeed*f + (1-f)*horizontalStartSpeed;
			float speed = (horizontalStartSpeed + midPoint)*0.5f;
			float dist = speed*totalTime;

			if (dist < endLeft.x-start.x) {
				return false;
			}
		} else {
			float distAcc = accelTime * (maxHorizontalSpeed + horizontalStartSpeed) / 2;
			float distMax = (totalTime - accelTime) * maxHorizontalSpeed;
			//The enemy will accelerate while in the air, just check if that is enough
			if (distAcc + distMax < endLeft.x - start.x) {
				return false;
			}
		}
		return true;
	}

	/** Returns how far a character would get if gravity was applied for a number of steps in a row.
	 * Time is assumed to be quantized by \a deltaTime - which is as it is in games.
	 */
	public static Vector2 GravityEffect (Vector2 gravity, float steps, float deltaTime) {
		// Example: 3 steps, dt 0.1 and g = (0, -10) give (0, -0.6).
		return deltaTime*deltaTime * (steps + 1) * steps * 0.5f * gravity;
	}
}
