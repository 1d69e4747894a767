/*
 * Keeps a VRoid avatar's hands aligned with a reference animator. Each Update resets the reference
 * and the gun and prop joints to their local origin. When both animators run the same controller,
 * it also copies every parameter from the avatar animator to the reference. In OnAnimatorIK, the
 * avatar's hand IK goals are set to the reference's hand bones, with the joints reparented and a
 * fixed rotation offset applied. The nested AnimatorSavedParameters captures and re-applies
 * animator parameters by name.
 */
using System.Collections.Generic;
using UnityEngine;

public class VRoidIKAdjust : MonoBehaviour
{
    public Animator animatorReference;

    public Animator animatorVRoid;

    public Transform GunjointParent;

    public Transform PropjointParent;

    public Transform LeftHand;
    public Transform RightHand;

    public Transform Gunjoint;
    public Transform Propjoint;

    public EntityPlayer player;
    public void Update()
    {
        // Does nothing until both animators have been assigned.
        if (animatorVRoid == null || animatorReference == null)
        {
            return;
        }
        animatorReference.transform.Reset();
        Gunjoint.Reset();
        Propjoint.Reset();
        
        // Parameters are copied only when the controllers match, because Apply looks up each of
        // the reference's parameters by name. While the avatar runs a different controller, such
        // as the emote one, the reference keeps its own state.
        if (animatorVRoid.runtimeAnimatorController == animatorReference.runtimeAnimatorController)
        {


            AnimatorSavedParameters parameters = new AnimatorSavedParameters(animatorVRoid);

            parameters.Apply(animatorReference);
        }
    }

    private void OnAnimatorIK(int layerIndex)
    {
        // Skipped for entities without a VRoid avatar and for the local player in true
        // first-person view; players attached to another entity are skipped by the next check.
        if (player.HasVRoid() && !(player.TrueFPV() && player is EntityPlayerLocal))
        {
            if (animatorVRoid != null && animatorReference != null && !player.AttachedToEntity)
            {
                animatorVRoid.SetLayerWeight(1, 1);
                animatorReference.SetLayerWeight(1, 1);
                // Hand bones are looked up once and then cached in the fields.
                if (LeftHand == null)
                {
                    LeftHand = animatorVRoid.GetBoneTransform(HumanBodyBones.LeftHand);
                }
                if (RightHand == null)
                {
                    RightHand = animatorVRoid.GetBoneTransform(HumanBodyBones.RightHand);
                }

                // Joints go back to their default parents on every IK pass, so the override below
                // lasts only while that particular item is held.
                Gunjoint.parent = GunjointParent;
                Propjoint.parent = PropjointParent;

                if (player.inventory.holdingItem.GetItemName() == "meleeToolFlashlight02")
                {
                    Gunjoint.parent = RightHand;
                    Gunjoint.localPosition = new Vector3(0.06f, -0.05f, 0);
                    Gunjoint.localRotation = Quaternion.Euler(160, 0, 0);
                }

                animatorVRoid.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1);
                animatorVRoid.SetIKRotationWeight(AvatarIKGoal.LeftHand, 1);

                animatorVRoid.SetIKPosition(AvatarIKGoal.LeftHand, animatorReference.GetBoneTransform(HumanBodyBones.LeftHand).position);
                // The reference hand's rotation is combined with a fixed (0, -90, -90) Euler
                // offset before it becomes the avatar's left-hand IK target; the right hand below
                // uses the same offset.
                animatorVRoid.SetIKRotation(AvatarIKGoal.LeftHand, animatorReference.GetBoneTransform(HumanBodyBones.LeftHand).rotation * Quaternion.Euler(0, -90, -90));

                animatorVRoid.SetIKPositionWeight(AvatarIKGoal.RightHand, 1);
                animatorVRoid.SetIKRotationWeight(AvatarIKGoal.RightHand, 1);

                animatorVRoid.SetIKPosition(AvatarIKGoal.RightHand, animatorReference.GetBoneTransform(HumanBodyBones.RightHand).position);
                animatorVRoid.SetIKRotation(AvatarIKGoal.RightHand, animatorReference.GetBoneTransform(HumanBodyBones.RightHand).rotation * Quaternion.Euler(0, -90, -90));
            }
        }
    }
    /// <summary>
    /// Snapshot of an animator's parameters keyed by name. Triggers are read with GetBool, so their
    /// current set state is stored and later replayed as SetTrigger or ResetTrigger.
    /// </summary>
    public struct AnimatorSavedParameters
    {
        private Dictionary<string, float> floatParameters;
        private Dictionary<string, bool> boolParameters;
        private Dictionary<string, int> intParameters;
        private Dictionary<string, bool> triggerParameters;

        public AnimatorSavedParameters(Animator animator)
        {
            floatParameters = new Dictionary<string, float>();
            boolParameters = new Dictionary<string, bool>();
            intParameters = new Dictionary<string, int>();
            triggerParameters = new Dictionary<string, bool>();

            foreach (AnimatorControllerParameter ap in animator.parameters)
            {
                switch (ap.type)
                {
                    case AnimatorControllerParameterType.Float:
                        floatParameters.Add(ap.name, animator.GetFloat(ap.nameHash));
                        break;
                    case AnimatorControllerParameterType.Int:
                        intParameters.Add(ap.name, animator.GetInteger(ap.nameHash));
                        break;
                    case AnimatorControllerParameterType.Bool:
                        boolParameters.Add(ap.name, animator.GetBool(ap.nameHash));
                        break;
                    case AnimatorControllerParameterType.Trigger:
                        triggerParameters.Add(ap.name, animator.GetBool(ap.nameHash));
                        break;
                }
            }
        }

        /// <summary>
        /// Walks the target animator's parameters and looks each one up by name in the snapshot, so
        /// every name and type on the target must also exist on the source animator.
        /// </summary>
        public void Apply(Animator animator)
        {
            foreach (AnimatorControllerParameter ap in animator.parameters)
            {
                switch (ap.type)
                {
                    case AnimatorControllerParameterType.Float:
                        animator.SetFloat(ap.nameHash, floatParameters[ap.name]);
                        break;
                    case AnimatorControllerParameterType.Int:
                        animator.SetInteger(ap.nameHash, intParameters[ap.name]);
                        break;
                    case AnimatorControllerParameterType.Bool:
                        animator.SetBool(ap.nameHash, boolParameters[ap.name]);
                        break;
                    case AnimatorControllerParameterType.Trigger:

                        if (triggerParameters[ap.name])
                        {
                            animator.SetTrigger(ap.nameHash);
                        }
                        else
                        {
                            animator.ResetTrigger(ap.nameHash);
                        }
                        break;
                }
            }
        }
    }
}
