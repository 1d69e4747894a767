/*
 * Plain data holder that JsonUtility fills from one preset entry before VRoidTools copies its
 * values onto a VRMSpringBone.
 */
using System.Collections.Generic;
using UnityEngine;

public class VRMSpringBoneHelper : MonoBehaviour
{
	public float m_stiffnessForce;

	public float m_gravityPower;

	public Vector3 m_gravityDir;

	public float m_dragForce;

	public string m_center;

	public List<string> RootBones = new List<string>();

	public float m_hitRadius = 0.02f;

	public List<string> ColliderGroups = new List<string>();
}
