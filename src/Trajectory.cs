/*
 * Moves a projectile along a quadratic Bézier arc from A to B at roughly constant speed and plays
 * an impact effect at B on arrival. Shot captures the endpoints and starts the flight, Update
 * advances the curve parameter with TrajectoryStep, and reaching 1 - Bias either ends the shot or
 * loops it back to the start. After a hit, Deactivate runs once the impact particles have died.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Trajectory : MonoBehaviour
{
    /// <summary>
    /// Curve parameter from 0 at A to 1 at B.
    /// </summary>
    private float value;
    public Transform A;
    public Transform B;
    /// <summary>
    /// Endpoints are copied when Shot is called, so moving A or B later does not bend a flight in
    /// progress; Activate alone does not refresh them.
    /// </summary>
    private Vector3 APos;
    private Vector3 BPos;
    public Transform Projectile;
    public Transform Impact;
    public float HeightOffset = 0.5f;
    /// <summary>
    /// How close to 1 the parameter must get to count as arrived.
    /// </summary>
    public float Bias = 0.05f;
    public float Speed = 1f;
    public float ArtilleryAngle = 1f;
    public float PlayDelay;
    public bool KeepProjectileAlive;
    public bool Run;
    public bool DestroyOnHit;
    public bool Destroyed;

    public void Activate()
    {
        Run = true;
        value = 0.0f;
        Destroyed = false;

        if (Projectile != null)
        {
            if (Projectile.particleSystem != null)
            {
                Projectile.particleSystem.Play();
            }
            else
            {
                Projectile.gameObject.SetActive(true);
            }
        }
    }

    public void Deactivate()
    {
        Run = false;
        Destroyed = false;

        Impact.particleSystem.Stop();

        if (Projectile != null)
        {
            if (Projectile.particleSystem != null)
            {
                Projectile.particleSystem.Stop();
            }
            else if (!KeepProjectileAlive)
            {
                Projectile.gameObject.SetActive(false);
            }
            else
            {
                Projectile.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Replaces B with the target and forces DestroyOnHit, so the shot ends at the target instead
    /// of looping.
    /// </summary>
    public void Shot(Transform target)
    {
        B = target;
        APos = A.position;
        BPos = B.position;
        DestroyOnHit = true;
        Activate();
    }

    /// <summary>
    /// Resets both effects and then calls Deactivate; the Impact object stays active but stopped,
    /// ready to Play.
    /// </summary>
    void Awake()
    {
        Impact.particleSystem.Stop(true);
        Impact.particleSystem.Clear(true);
        Impact.gameObject.SetActive(true);

        if (Projectile != null)
        {
            if (Projectile.particleSystem != null)
            {
                Projectile.particleSystem.Stop(true);
                Projectile.particleSystem.Clear(true);
                Projectile.gameObject.SetActive(true);
            }
            else if (!KeepProjectileAlive)
            {
                Projectile.gameObject.SetActive(false);
            }
            else
            {
                Projectile.gameObject.SetActive(true);
            }
        }

        Deactivate();
    }

    void Update()
    {
        if (Run)
        {
            Vector3 pos;
            Vector3 dir;
            // Speed * deltaTime is the arc length wanted this frame; TrajectoryStep turns it into
            // the next parameter value.
            value = Trajectory.TrajectoryStep(APos, BPos, (Speed * Time.deltaTime), value, out pos, out dir, ArtilleryAngle);

            if (Projectile != null)
            {
                Projectile.position = pos;
                Projectile.rotation = Quaternion.LookRotation(dir);
            }

            if (value >= 1.0f - Bias)
            {
                if (DestroyOnHit)
                {
                    Destroyed = true;

                    if (Projectile != null)
                    {
                        if (Projectile.particleSystem != null)
                        {
                            Projectile.particleSystem.Stop();
                        }
                        else if (!KeepProjectileAlive)
                        {
                            Projectile.gameObject.SetActive(false);
                        }
                        else
                        {
                            Projectile.gameObject.SetActive(true);
                            Projectile.localPosition = Vector3.zero;
                            Projectile.localRotation = Quaternion.identity;
                        }
                    }

                    // Placed at B's current position rather than the captured BPos, raised by
                    // HeightOffset.
                    Impact.position = B.position + (Vector3.up * HeightOffset);
                    Impact.particleSystem.Play();
                    Run = false;
                }
                else
                {
                    // Without DestroyOnHit the flight restarts from A.
                    value = 0;
                }
            }
        }

        if (Destroyed && !Impact.particleSystem.IsAlive())
        {
            Deactivate();
        }
    }

    /* With constant Speed */
    public static float TrajectoryStep(Vector3 from, Vector3 to, float speed, float startTime, out Vector3 pos, out Vector3 dir, float artilleryAngle = 0.5f)
    {
        var length = 0f;
        pos = TrajectoryInterpolation(from, to, startTime, artilleryAngle);
        dir = Vector3.zero;

        var oldPos = pos;
        var res = startTime;
        for (var i = 0; i < 40; i++)
        {
            var t = Mathf.Clamp01(startTime + (i * speed * 0.02f));
            pos = TrajectoryInterpolation(from, to, t, artilleryAngle);
            length += (pos - oldPos).magnitude;
            dir = (pos - oldPos).normalized;
            oldPos = pos;
            if (length >= Mathf.Abs(speed))
            {
                return t;
            }

            res = t;
        }

        return res;
    }

    /// <summary>
    /// Puts the control point above the midpoint by sqrt(|Δy|)*artilleryAngle*horizontal distance;
    /// for example Δy 4, distance 10 and angle 1 give a rise of 20. Equal heights give a straight
    /// line.
    /// </summary>
    public static Vector3 TrajectoryInterpolation(Vector3 from, Vector3 to, float t, float artilleryAngle = 0.5f)
    {
        var yDif = Mathf.Sqrt(Mathf.Abs(to.y - from.y));

        var dist = CivMath._3DTo2D(to - from).magnitude;
        var p0 = (Vector3.Lerp(from, to, 0.5f)) + (Vector3.up)*(yDif*artilleryAngle*dist);
        return DeCasteljau(from, p0, to, t);
    }

    /// <summary>
    /// Evaluates the quadratic Bézier by two rounds of linear interpolation: t = 0 gives a, t = 1
    /// gives c.
    /// </summary>
    public static Vector3 DeCasteljau(Vector3 a, Vector3 b, Vector3 c, float t)
    {
        Vector3 tmp1 = Vector3.Lerp(a, b, t);
        Vector3 tmp2 = Vector3.Lerp(b, c, t);
        return Vector3.Lerp(tmp1, tmp2, t);
    }
}
