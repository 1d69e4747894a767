// Stand-in for the Unity engine (not the engine itself): animators, avatars and controllers. No clips
// play: an animator keeps its parameters and the state played per layer, and its step runs the IK pass.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Fewer members than Unity's enum (no toes, eyes, jaw or fingers), and UpperChest follows
    /// Chest here while Unity puts it near the end, so numeric values from Neck on differ from
    /// Unity's.
    /// </summary>
    public enum HumanBodyBones
    {
        Hips,
        LeftUpperLeg,
        RightUpperLeg,
        LeftLowerLeg,
        RightLowerLeg,
        LeftFoot,
        RightFoot,
        Spine,
        Chest,
        UpperChest,
        Neck,
        Head,
        LeftShoulder,
        RightShoulder,
        LeftUpperArm,
        RightUpperArm,
        LeftLowerArm,
        RightLowerArm,
        LeftHand,
        RightHand,
        LastBone,
    }

    public enum AvatarIKGoal
    {
        LeftFoot,
        RightFoot,
        LeftHand,
        RightHand,
    }

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9,
    }

    /// <summary>Maps each human bone to a path found under the animator's transform, at any depth.</summary>
    public class Avatar : Object
    {
        public readonly Dictionary<HumanBodyBones, string> bones;

        public Avatar(Dictionary<HumanBodyBones, string> bones)
        {
            this.bones = bones;
        }
    }

    public class RuntimeAnimatorController : Object
    {
        public Dictionary<string, AnimatorControllerParameterType> parameterTypes = new Dictionary<string, AnimatorControllerParameterType>();
        public float length;
    }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public int nameHash => Animator.StringToHash(name);
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash;
        public float normalizedTime;
        public float length;
    }

    public class Animator : Behaviour
    {
        private RuntimeAnimatorController controller;
        private Dictionary<int, float> values = new Dictionary<int, float>();
        private Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();
        private Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        private Dictionary<AvatarIKGoal, (float weight, Vector3 position)> ikPositions = new Dictionary<AvatarIKGoal, (float, Vector3)>();
        private Dictionary<AvatarIKGoal, (float weight, Quaternion rotation)> ikRotations = new Dictionary<AvatarIKGoal, (float, Quaternion)>();

        public Avatar avatar;
        public bool applyRootMotion;

        /// <summary>A new controller starts from fresh parameters and states.</summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => controller;
            set
            {
                controller = value;
                ResetState();
            }
        }

        internal override void Cloned()
        {
            values = new Dictionary<int, float>(values);
            states = new Dictionary<int, AnimatorStateInfo>(states);
            layerWeights = new Dictionary<int, float>(layerWeights);
            ikPositions = new Dictionary<AvatarIKGoal, (float, Vector3)>();
            ikRotations = new Dictionary<AvatarIKGoal, (float, Quaternion)>();
        }

        internal void ResetState()
        {
            values.Clear();
            states.Clear();
        }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                List<AnimatorControllerParameter> list = new List<AnimatorControllerParameter>();
                foreach (KeyValuePair<string, AnimatorControllerParameterType> parameter in controller?.parameterTypes ?? new Dictionary<string, AnimatorControllerParameterType>())
                {
                    list.Add(new AnimatorControllerParameter { name = parameter.Key, type = parameter.Value });
                }
                return list.ToArray();
            }
        }

        /// <summary>
        /// string.GetHashCode is not stable between .NET processes, unlike Unity's fixed hash of a
        /// name, so a hash holds only within one run.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();

        /// <summary>
        /// All parameter kinds share one float table and any name works: an unknown name reads 0
        /// and is set silently here, where Unity warns that the parameter does not exist.
        /// </summary>
        public float GetFloat(int id) => values.TryGetValue(id, out float value) ? value : 0f;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public void SetFloat(int id, float value) => values[id] = value;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public int GetInteger(int id) => (int)GetFloat(id);
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public void SetInteger(int id, int value) => SetFloat(id, value);
        public void SetInteger(string name, int value) => SetFloat(name, value);
        public bool GetBool(int id) => GetFloat(id) != 0f;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public void SetBool(int id, bool value) => SetFloat(id, value ? 1f : 0f);
        public void SetBool(string name, bool value) => SetFloat(name, value ? 1f : 0f);
        /// <summary>
        /// The trigger stays set until ResetTrigger; no transition consumes it as in Unity.
        /// </summary>
        public void SetTrigger(int id) => SetBool(id, true);
        public void SetTrigger(string name) => SetBool(name, true);
        public void ResetTrigger(int id) => SetBool(id, false);
        public void ResetTrigger(string name) => SetBool(name, false);

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => Play(StringToHash(stateName), layer, normalizedTime);

        /// <summary>A state hash of 0 keeps the layer's current state and only sets its time.</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            layer = layer < 0 ? 0 : layer;
            AnimatorStateInfo state = GetCurrentAnimatorStateInfo(layer);
            state.shortNameHash = stateNameHash == 0 ? state.shortNameHash : stateNameHash;
            state.normalizedTime = normalizedTime;
            states[layer] = state;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            states.TryGetValue(layerIndex, out AnimatorStateInfo state);
            // Every state gets the controller's one length, not the length of its own clip as in
            // Unity.
            state.length = controller != null ? controller.length : 0f;
            return state;
        }

        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;

        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => ikPositions[goal] = (value, GetIK(ikPositions, goal).position);
        public void SetIKPosition(AvatarIKGoal goal, Vector3 position) => ikPositions[goal] = (GetIK(ikPositions, goal).weight, position);
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => ikRotations[goal] = (value, GetIK(ikRotations, goal).rotation);
        public void SetIKRotation(AvatarIKGoal goal, Quaternion rotation) => ikRotations[goal] = (GetIK(ikRotations, goal).weight, rotation);

        private static T GetIK<T>(Dictionary<AvatarIKGoal, T> goals, AvatarIKGoal goal) => goals.TryGetValue(goal, out T value) ? value : default;

        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (avatar == null || !avatar.bones.TryGetValue(humanBoneId, out string path))
            {
                return null;
            }
            Queue<Transform> queue = new Queue<Transform>();
            queue.Enqueue(transform);
            while (queue.Count > 0)
            {
                Transform current = queue.Dequeue();
                Transform bone = current.Find(path);
                if (bone != null)
                {
                    return bone;
                }
                current.children.ForEach(queue.Enqueue);
            }
            return null;
        }

        /// <summary>Advances each layer's state time, then runs the IK pass: OnAnimatorIK on the scripts
        /// of this GameObject, then each goal with a weight puts its bone where it was set.</summary>
        public void Update(float deltaTime)
        {
            foreach (int layer in new List<int>(states.Keys))
            {
                AnimatorStateInfo state = states[layer];
                state.normalizedTime += controller != null && controller.length > 0f ? deltaTime / controller.length : 0f;
                states[layer] = state;
            }
            if (avatar == null)
            {
                return;
            }
            foreach (MonoBehaviour script in gameObject.components.FindAll(c => c is MonoBehaviour))
            {
                Engine.SendMessage(script, "OnAnimatorIK", 0);
            }
            foreach (AvatarIKGoal goal in new[] { AvatarIKGoal.LeftFoot, AvatarIKGoal.RightFoot, AvatarIKGoal.LeftHand, AvatarIKGoal.RightHand })
            {
                Transform bone = GetBoneTransform((HumanBodyBones)System.Enum.Parse(typeof(HumanBodyBones), goal.ToString()));
                // Any weight above 0 snaps the bone fully to the target and moves only that bone,
                // where Unity blends by weight and bends the limb.
                if (bone != null && GetIK(ikPositions, goal).weight > 0f)
                {
                    bone.position = ikPositions[goal].position;
                }
                if (bone != null && GetIK(ikRotations, goal).weight > 0f)
                {
                    bone.rotation = ikRotations[goal].rotation;
                }
            }
        }
    }
}
