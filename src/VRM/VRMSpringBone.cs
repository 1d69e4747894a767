using System.Collections.Generic;
using UnityEngine;

namespace VRM
{
    /// <summary>
    /// Swings every bone below each root bone as a point mass on a chain: each frame the tail of a bone
    /// keeps its momentum less the drag, is pulled back toward its rest direction by the stiffness and
    /// along the gravity direction by the gravity power, keeps its length, and is pushed out of the
    /// collider spheres; the bone then turns toward its tail. Positions are kept relative to m_center
    /// where it is set, so that moving the whole body does not shake the chain.
    /// </summary>
    public class VRMSpringBone : MonoBehaviour
    {
        public float m_stiffnessForce = 1.0f;

        public float m_gravityPower;

        public Vector3 m_gravityDir = new Vector3(0, -1.0f, 0);

        public float m_dragForce = 0.4f;

        public Transform m_center;

        public List<Transform> RootBones = new List<Transform>();

        public float m_hitRadius = 0.02f;

        public List<VRMSpringBoneColliderGroup> ColliderGroups = new List<VRMSpringBoneColliderGroup>();

        private List<SpringJoint> joints;

        private class SpringJoint
        {
            public Transform bone;
            public Quaternion restLocalRotation;
            public Vector3 boneAxis;
            public float length;
            public Vector3 currentTail;
            public Vector3 previousTail;
        }

        public void LateUpdate()
        {
            if (joints == null)
            {
                joints = new List<SpringJoint>();
                foreach (Transform root in RootBones)
                {
                    if (root != null)
                    {
                        AddJoints(root);
                    }
                }
            }

            float deltaTime = Time.deltaTime;
            foreach (SpringJoint joint in joints)
            {
                Vector3 head = joint.bone.position;
                Quaternion restRotation = (joint.bone.parent != null ? joint.bone.parent.rotation : Quaternion.identity) * joint.restLocalRotation;
                Vector3 restDirection = restRotation * joint.boneAxis;
                Vector3 current = ToWorld(joint.currentTail);

                Vector3 next = current
                    + (current - ToWorld(joint.previousTail)) * (1.0f - m_dragForce)
                    + restDirection * (m_stiffnessForce * deltaTime)
                    + m_gravityDir * (m_gravityPower * deltaTime);
                next = head + (next - head).normalized * joint.length;

                foreach (VRMSpringBoneColliderGroup group in ColliderGroups)
                {
                    foreach (VRMSpringBoneColliderGroup.SphereCollider sphere in group.Colliders)
                    {
                        Vector3 center = group.transform.TransformPoint(sphere.Offset);
                        float radius = sphere.Radius * group.transform.UniformedLossyScale() + m_hitRadius;
                        if (Vector3.Distance(next, center) < radius)
                        {
                            next = center + (next - center).normalized * radius;
                            next = head + (next - head).normalized * joint.length;
                        }
                    }
                }

                joint.previousTail = joint.currentTail;
                joint.currentTail = FromWorld(next);
                joint.bone.rotation = Quaternion.FromToRotation(restDirection, next - head) * restRotation;
            }
        }

        private void AddJoints(Transform bone)
        {
            if (bone.childCount > 0)
            {
                Transform tail = bone.GetChild(0);
                SpringJoint joint = new SpringJoint();
                joint.bone = bone;
                joint.restLocalRotation = bone.localRotation;
                joint.boneAxis = tail.localPosition.normalized;
                joint.length = Vector3.Distance(bone.position, tail.position);
                joint.currentTail = joint.previousTail = FromWorld(tail.position);
                joints.Add(joint);
            }
            for (int i = 0; i < bone.childCount; i++)
            {
                AddJoints(bone.GetChild(i));
            }
        }

        private Vector3 ToWorld(Vector3 position)
        {
            return m_center != null ? m_center.TransformPoint(position) : position;
        }

        private Vector3 FromWorld(Vector3 position)
        {
            return m_center != null ? m_center.InverseTransformPoint(position) : position;
        }
    }
}
