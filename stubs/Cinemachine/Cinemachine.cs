// Stand-in for the Cinemachine package, which can't be had here without Unity: a free-look camera that turns with its X axis and puts Camera.main on its middle orbit.
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public struct AxisState
    {
        public interface IInputAxisProvider { float GetAxisValue(int axis); }

        public float Value;
        public float m_MaxSpeed = 300f;
        public string m_InputAxisName;

        public AxisState() { }
    }

    public class CinemachineBrain : MonoBehaviour { }

    public class CinemachineFreeLook : MonoBehaviour
    {
        public struct Orbit
        {
            public float m_Height, m_Radius;
            public Orbit(float h, float r)
            {
                m_Height = h;
                m_Radius = r;
            }
        }

        public Transform Follow { get; set; }
        public Transform LookAt { get; set; }
        public Orbit[] m_Orbits = { new Orbit(4.5f, 1.75f), new Orbit(2.5f, 3f), new Orbit(0.4f, 1.3f) };
        public AxisState m_XAxis = new AxisState { m_InputAxisName = "Mouse X" };

        private void LateUpdate()
        {
            if (Follow == null) return;
            // As in Cinemachine, the first enabled input axis provider on this object replaces the named input axis.
            var provider = GetComponents<MonoBehaviour>().FirstOrDefault(c => c is AxisState.IInputAxisProvider && c.enabled) as AxisState.IInputAxisProvider;
            var input = provider != null ? provider.GetAxisValue(0) : Input.GetAxis(m_XAxis.m_InputAxisName);
            m_XAxis.Value += input * m_XAxis.m_MaxSpeed * Time.deltaTime;

            var camera = Camera.main;
            var brain = camera != null ? camera.GetComponent<CinemachineBrain>() : null;
            if (brain == null || !brain.enabled) return;
            var orbit = m_Orbits[1];
            var position = Follow.position + Quaternion.Euler(0, m_XAxis.Value, 0) * new Vector3(0, orbit.m_Height, -orbit.m_Radius);
            var target = (LookAt != null ? LookAt : Follow).position;
            camera.transform.SetPositionAndRotation(position, Quaternion.LookRotation(target - position));
        }
    }
}
