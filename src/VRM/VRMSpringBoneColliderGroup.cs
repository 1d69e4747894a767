/*
 * Serialized Unity component holding a list of sphere colliders, each a local offset and a radius
 * the inspector limits to 0 through 1, plus a gizmo color that defaults to magenta.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VRM
{
    public class VRMSpringBoneColliderGroup : MonoBehaviour
    {
        [SerializeField]
        public List<SphereCollider> Colliders = new List<SphereCollider>();

        [SerializeField]
        private Color m_gizmoColor = Color.magenta;

        [Serializable]
        public class SphereCollider
        {
            public Vector3 Offset;

            [Range(0f, 1f)]
            public float Radius;
        }
    }
}
