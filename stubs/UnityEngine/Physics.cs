// Stand-in for Unity's physics components (Unity can't be had here): no solver; a CharacterController moves and stops on the
// ground plane y = 0 when coming from above it, a Rigidbody moves by its velocity each fixed step, and contacts come
// from the host through SendMessage.
namespace UnityEngine
{
    /// <summary>
    /// Bodies here get no gravity, unlike Unity's default, and no collision response: Step moves a
    /// non-kinematic Rigidbody only by velocity, drag and spin, and Move meets nothing but the
    /// ground plane.
    /// </summary>
    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider : Collider { }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public class CapsuleCollider : Collider { }

    public class MeshCollider : Collider { }

    public enum CollisionFlags { None = 0, Below = 4 }

    public class CharacterController : Collider
    {
        public float height = 2f;
        public float skinWidth = 0.08f;
        public float stepOffset = 0.3f;
        public float minMoveDistance = 0.001f;
        public Vector3 velocity { get; private set; }
        public bool isGrounded { get; private set; }

        public CollisionFlags Move(Vector3 motion)
        {
            var from = transform.position;
            var to = from + motion;
            isGrounded = false;
            if (motion.y <= 0 && to.y <= 0 && from.y >= 0)
            {
                to.y = 0;
                isGrounded = true;
            }
            transform.position = to;
            velocity = Time.deltaTime > 0 ? (to - from) / Time.deltaTime : Vector3.zero;
            return isGrounded ? CollisionFlags.Below : CollisionFlags.None;
        }
    }

    public enum ForceMode { Force, Acceleration, Impulse }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float drag;
        public float mass = 1f;
        public bool isKinematic;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>
        /// Unity applies the force at the next physics step and ignores it on a kinematic body;
        /// this stub changes velocity at once, even when kinematic.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
            velocity += mode == ForceMode.Force ? force * Time.fixedDeltaTime / mass
                : mode == ForceMode.Impulse ? force / mass
                : mode == ForceMode.Acceleration ? force * Time.fixedDeltaTime : force;

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(force, mode);

        internal void Step(float dt)
        {
            if (isKinematic) return;
            velocity *= Mathf.Clamp01(1 - drag * dt);
            position += velocity * dt;
            if (angularVelocity != Vector3.zero)
                rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * rotation;
        }
    }

    public class Collision
    {
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Collider collider { get; }

        // Stand-in-only: the host makes contacts.
        public Collision(Collider collider)
        {
            this.collider = collider;
        }
    }

    public class ControllerColliderHit
    {
        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Vector3 point { get; }
        public Vector3 normal { get; }
        public Vector3 moveDirection { get; }
        public float moveLength { get; }

        // Stand-in-only: the host makes contacts.
        public ControllerColliderHit(CharacterController controller, Collider collider, Vector3 point, Vector3 normal, Vector3 moveDirection, float moveLength)
        {
            this.collider = collider;
            this.point = point;
            this.normal = normal;
            this.moveDirection = moveDirection;
            this.moveLength = moveLength;
        }
    }
}
