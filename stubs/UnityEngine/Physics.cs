// Stand-in for UnityEngine's Physics, Ray, RaycastHit, Bounds, Collider, Rigidbody, ForceMode, Joint and
// CharacterJoint, and BoxCollider for the host. Nothing is simulated: bodies keep their values; a raycast
// tests the enabled colliders' world boxes (Collider.bounds: around the object's position, size scaled by
// the object's scale).
using System;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 min
        {
            get { return center - size * 0.5f; }
        }

        public Vector3 max
        {
            get { return center + size * 0.5f; }
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        // Host: whether the host reports this collider's touches as triggers (kept, not simulated).
        public bool isTrigger;
        // Host: the box of the collider in the object's local units, around its position.
        public Vector3 size = Vector3.one;

        public Bounds bounds
        {
            get
            {
                Vector3 s = Vector3.Scale(size, transform.lossy_scale());
                return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }

    // Host: the box collider the start program puts on objects (size is Collider's).
    public class BoxCollider : Collider
    {
    }

    public enum ForceMode
    {
        Force
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity = Vector3.zero;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public bool isKinematic;

        public void AddForce(Vector3 force)
        {
            push(force);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 from = explosionPosition - new Vector3(0f, upwardsModifier, 0f);
            Vector3 d = transform.position - from;
            float distance = d.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius)
            {
                return;
            }
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            push(d.normalized * (explosionForce * falloff));
        }

        // A force applied for one physics step changes the velocity by force * step / mass (a mass of 1).
        private void push(Vector3 force)
        {
            if (!isKinematic)
            {
                velocity = velocity + force * Time.fixedDeltaTime;
            }
        }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
    }

    public class CharacterJoint : Joint
    {
    }

    public static class Physics
    {
        // The nearest enabled collider of an active scene object on a layer of the mask hit by the ray.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool hit = false;
            foreach (GameObject go in EngineCore.live_objects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
                {
                    continue;
                }
                foreach (Component c in go.m_components)
                {
                    Collider col = c as Collider;
                    float t;
                    if (col != null && col.enabled && enter(ray, col.bounds, out t) && t <= distance && (!hit || t < hitInfo.distance))
                    {
                        hit = true;
                        hitInfo.collider = col;
                        hitInfo.distance = t;
                        hitInfo.point = ray.origin + ray.direction * t;
                    }
                }
            }
            return hit;
        }

        // Slab test: the distance along the ray where it enters the box (0 when it starts inside).
        private static bool enter(Ray ray, Bounds b, out float t)
        {
            float near = 0f, far = float.PositiveInfinity;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z };
            float[] d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { b.min.x, b.min.y, b.min.z };
            float[] hi = { b.max.x, b.max.y, b.max.z };
            t = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far)
                {
                    return false;
                }
            }
            t = near;
            return true;
        }
    }
}
