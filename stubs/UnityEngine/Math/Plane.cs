// Stand-in for UnityEngine (Plane): normal and distance (dot(normal, p) + distance = 0) with Raycast and GetSide.
namespace UnityEngine
{
    public struct Plane
    {
        Vector3 m_Normal;
        float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }

        public Vector3 normal { get { return m_Normal; } }
        public bool GetSide(Vector3 point) { return Vector3.Dot(m_Normal, point) + m_Distance > 0f; }
        // How far along the ray it meets the plane: the origin's height above the plane over how fast the ray
        // descends towards it. A ray along the plane never meets it; a meeting behind the origin does not count.
        public bool Raycast(Ray ray, out float enter)
        {
            float height = Vector3.Dot(m_Normal, ray.origin) + m_Distance;
            float descent = -Vector3.Dot(m_Normal, ray.direction);
            enter = Mathf.Approximately(descent, 0f) ? 0f : height / descent;
            return enter > 0f;
        }
    }
}
