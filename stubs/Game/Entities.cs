// Stand-in for the game (not the game itself): the world, players with their UMA body, avatar
// controllers, camera and input, each patched method doing its stock job plainly.
using System.Collections.Generic;
using InControl;
using UnityEngine;

public class GameManager
{
    public static GameManager Instance = new GameManager();
    public World World = new World();
}

public class World
{
    public EntityPlayerLocal primaryPlayer;

    public EntityPlayerLocal GetPrimaryPlayer()
    {
        return primaryPlayer;
    }

    /// <summary>The host part's spawn: the entity on its GameObject with inventory, equipment, UMA body,
    /// avatar controller and, for the local player, camera, arms and UI; then the init hook.</summary>
    public T SpawnPlayer<T>(string _name) where T : EntityPlayer
    {
        T player = new GameObject(_name).AddComponent<T>();
        player.inventory = new Inventory { entity = player };
        player.equipment = new Equipment { entity = player };
        player.emodel = new EModelUMA { entity = player };
        ((EModelUMA)player.emodel).BuildUMA();
        if (player is EntityPlayerLocal local)
        {
            primaryPlayer = local;
            Transform camera = new GameObject("Camera").transform;
            camera.SetParent(local.transform, false);
            local.playerCamera = camera.gameObject.AddComponent<Camera>();
            local.vp_FPCamera = camera.gameObject.AddComponent<vp_FPCamera>();
            Transform arms = new GameObject("Arms").transform;
            arms.SetParent(camera, false);
            AvatarLocalPlayerController controller = local.gameObject.AddComponent<AvatarLocalPlayerController>();
            controller.fpsArms = new BodyAnimator { Animator = arms.gameObject.AddComponent<Animator>() };
            local.emodel.avatarController = controller;
            local.PlayerUI = local.gameObject.AddComponent<LocalPlayerUI>();
            local.PlayerUI.Init(local);
        }
        else
        {
            player.emodel.avatarController = player.gameObject.AddComponent<AvatarMultiBodyController>();
        }
        player.emodel.avatarController.entity = player;
        player.PostInit();
        return player;
    }
}

public class DataItem<T>
{
    public T Value;
}

public struct BlockValue
{
    public bool isair;
}

public class MovementInput
{
    public float cameraDistance = 2f;
}

public class EntityBuffs
{
    public Dictionary<string, float> CVars = new Dictionary<string, float>();
}

public class Entity : MonoBehaviour
{
    public EModel emodel;
    public Entity AttachedToEntity;

    public Transform RootTransform => transform;
}

public class EntityAlive : Entity
{
    public EntityBuffs Buffs = new EntityBuffs();
    public Inventory inventory;
    public Equipment equipment;
    public bool IsMale;
    public bool Crouching;
    public bool AimingGun;
    public int Health = 100;

    public bool IsAlive()
    {
        return Health > 0;
    }

    public float GetCVar(string _varName)
    {
        return Buffs.CVars.TryGetValue(_varName, out float value) ? value : 0f;
    }

    public void SetCVar(string _varName, float _value)
    {
        Buffs.CVars[_varName] = _value;
    }

    /// <summary>Runs the buff triggers of the loaded mods' configs for this entity.</summary>
    public void FireEvent(string _eventType)
    {
        foreach ((string trigger, MinEventActionBase action) in ModManager.Triggers.ToArray())
        {
            if (trigger == _eventType)
            {
                action.Execute(new MinEventParams { Self = this });
            }
        }
    }
}

public class EntityPlayer : EntityAlive
{
    public bool bFirstPersonView;

    /// <summary>The init hook, run once the player is spawned: it takes up the held item.</summary>
    public virtual void PostInit()
    {
        inventory.setHeldItemByIndex(inventory.holdingItemIdx);
    }

    public virtual void Update()
    {
        OnUpdateLive();
    }

    /// <summary>The live update of each frame: a rider follows what it is attached to.</summary>
    public virtual void OnUpdateLive()
    {
        // The game's live update of a player does far more each frame than this. This stub only
        // keeps a rider on the entity it is attached to, so a patch on this method sees no other
        // work done before it.
        if (AttachedToEntity)
        {
            transform.position = AttachedToEntity.transform.position;
        }
    }

    public void Detach()
    {
        AttachedToEntity = null;
    }

    public void SwitchFirstPersonView(bool _bFirstPersonView)
    {
        bFirstPersonView = _bFirstPersonView;
    }
}

public class EntityPlayerLocal : EntityPlayer
{
    public const float EyeHeight = 1.6f;

    public vp_FPCamera vp_FPCamera;
    public Camera playerCamera;
    public PlayerActionsLocal playerInput = new PlayerActionsLocal();
    public LocalPlayerUI PlayerUI;
    public MovementInput movementInput = new MovementInput();
    public DataItem<bool> IsGodMode = new DataItem<bool>();
    public BlockValue blockValueStandingOn;
    public bool onGround = true;
    public bool IsUnderwaterCamera;
    public bool inElevator;
    public float distanceWalked;
    public float distanceSwam;
    public float nextStepDistance;
    public float nextSwimDistance;
    public int stepSounds;
    private bool cameraAttached = true;
    private Vector3 lastPosition;

    /// <summary>Each frame: the live update, the view switch on camera-change, the step sound for the
    /// distance moved and, in third person, the camera.</summary>
    public override void Update()
    {
        base.Update();
        if (playerInput.CameraChange.WasReleased)
        {
            SwitchFirstPersonViewFromInput();
        }
        Vector3 moved = transform.position - lastPosition;
        lastPosition = transform.position;
        updateStepSound(moved.x, moved.z);
        if (!bFirstPersonView)
        {
            vp_FPCamera.Update3rdPerson();
        }
    }

    public void SwitchFirstPersonViewFromInput()
    {
        SwitchFirstPersonView(!bFirstPersonView);
    }

    /// <summary>Stock rule: a step sound each 1 walked, or swum when off the ground.</summary>
    public void updateStepSound(float _distX, float _distZ)
    {
        float distance = Mathf.Sqrt(_distX * _distX + _distZ * _distZ);
        if (onGround)
        {
            distanceWalked += distance;
            if (distanceWalked > nextStepDistance)
            {
                nextStepDistance = distanceWalked + 1f;
                PlayStepSound();
            }
        }
        else
        {
            distanceSwam += distance;
            if (distanceSwam > nextSwimDistance)
            {
                nextSwimDistance = distanceSwam + 1f;
                PlayStepSound();
            }
        }
    }

    public void PlayStepSound()
    {
        stepSounds++;
    }

    /// <summary>Stock look ray: from the eyes, in world coordinates, along the camera's view.</summary>
    public Ray GetLookRay()
    {
        return new Ray(transform.position + Vector3.up * EyeHeight + Origin.position, playerCamera.transform.forward);
    }

    public bool IsInElevator()
    {
        return inElevator;
    }

    public void SetCameraAttachedToPlayer(bool _b)
    {
        cameraAttached = _b;
    }

    public bool IsCameraAttachedToPlayerOrScope()
    {
        return cameraAttached;
    }
}

public class EModel
{
    public Entity entity;
    public Transform modelTransform;
    public AvatarMultiBodyController avatarController;
}

public class EModelUMA : EModel
{
    public static readonly RuntimeAnimatorController PlayerController = new RuntimeAnimatorController
    {
        length = 1f,
        parameterTypes = new Dictionary<string, AnimatorControllerParameterType>
        {
            { "Forward", AnimatorControllerParameterType.Float },
            { "MeleeAttackSpeed", AnimatorControllerParameterType.Float },
            { "HoldType", AnimatorControllerParameterType.Int },
            { "IsAiming", AnimatorControllerParameterType.Bool },
            { "UseItem", AnimatorControllerParameterType.Trigger },
            { "Reload", AnimatorControllerParameterType.Trigger },
        },
    };

    /// <summary>The left side of the skeleton (name, parent, position); the right side mirrors it with
    /// the Gunjoint in place of the Propjoint.</summary>
    private static readonly (string name, string parent, Vector3 position)[] Skeleton =
    {
        ("Hips", "", new Vector3(0f, 0.95f, 0f)),
        ("LowerBack", "Hips", new Vector3(0f, 0.1f, 0f)),
        ("Spine", "LowerBack", new Vector3(0f, 0.15f, 0f)),
        ("Spine1", "Spine", new Vector3(0f, 0.15f, 0f)),
        ("Neck", "Spine1", new Vector3(0f, 0.15f, 0f)),
        ("Head", "Neck", new Vector3(0f, 0.1f, 0f)),
        ("LeftShoulder", "Spine1", new Vector3(-0.05f, 0.12f, 0f)),
        ("LeftArm", "LeftShoulder", new Vector3(-0.12f, 0f, 0f)),
        ("LeftForeArm", "LeftArm", new Vector3(-0.28f, 0f, 0f)),
        ("LeftHand", "LeftForeArm", new Vector3(-0.25f, 0f, 0f)),
        ("Propjoint", "LeftHand", new Vector3(-0.08f, 0f, 0f)),
        ("LeftUpLeg", "Hips", new Vector3(-0.1f, -0.05f, 0f)),
        ("LeftLeg", "LeftUpLeg", new Vector3(0f, -0.42f, 0f)),
        ("LeftFoot", "LeftLeg", new Vector3(0f, -0.42f, 0f)),
    };

    public static readonly Avatar DefaultAvatar = new Avatar(new Dictionary<HumanBodyBones, string>
    {
        { HumanBodyBones.Hips, "Hips" }, { HumanBodyBones.Spine, "LowerBack" }, { HumanBodyBones.Chest, "Spine" },
        { HumanBodyBones.UpperChest, "Spine1" }, { HumanBodyBones.Neck, "Neck" }, { HumanBodyBones.Head, "Head" },
        { HumanBodyBones.LeftShoulder, "LeftShoulder" }, { HumanBodyBones.LeftUpperArm, "LeftArm" }, { HumanBodyBones.LeftLowerArm, "LeftForeArm" },
        { HumanBodyBones.LeftHand, "LeftHand" }, { HumanBodyBones.LeftUpperLeg, "LeftUpLeg" }, { HumanBodyBones.LeftLowerLeg, "LeftLeg" },
        { HumanBodyBones.LeftFoot, "LeftFoot" }, { HumanBodyBones.RightShoulder, "RightShoulder" }, { HumanBodyBones.RightUpperArm, "RightArm" },
        { HumanBodyBones.RightLowerArm, "RightForeArm" }, { HumanBodyBones.RightHand, "RightHand" }, { HumanBodyBones.RightUpperLeg, "RightUpLeg" },
        { HumanBodyBones.RightLowerLeg, "RightLeg" }, { HumanBodyBones.RightFoot, "RightFoot" },
    });

    public SkinnedMeshRenderer umaRenderer;

    /// <summary>Builds the UMA body under the model transform the first time (animator, skeleton, event
    /// bridge, mesh); every build shows the mesh.</summary>
    public void BuildUMA()
    {
        // The game builds the UMA body from the character's look with real meshes; this stub
        // instead builds a fixed skeleton from the Skeleton table out of empty objects, plus a
        // SkinnedMeshRenderer that has no mesh, so bone names and positions are the same for every
        // player.
        if (modelTransform == null)
        {
            modelTransform = new GameObject("Model").transform;
            modelTransform.SetParent(entity.transform, false);
            Animator animator = modelTransform.gameObject.AddComponent<Animator>();
            animator.avatar = DefaultAvatar;
            animator.runtimeAnimatorController = PlayerController;
            modelTransform.gameObject.AddComponent<AnimationEventBridge>().entity = (EntityAlive)entity;
            umaRenderer = new GameObject("UMARenderer").AddComponent<SkinnedMeshRenderer>();
            umaRenderer.transform.SetParent(modelTransform, false);
            umaRenderer.sharedMaterials = new[] { new Material(Shader.Find("UMA/Skin")) };
            Dictionary<string, Transform> bones = new Dictionary<string, Transform> { { "", modelTransform } };
            foreach ((string name, string parent, Vector3 position) in Skeleton)
            {
                AddBone(bones, name, parent, position);
                if (name.StartsWith("Left") || name == "Propjoint")
                {
                    AddBone(bones, name == "Propjoint" ? "Gunjoint" : name.Replace("Left", "Right"), parent.Replace("Left", "Right"), new Vector3(-position.x, position.y, position.z));
                }
            }
        }
        umaRenderer.enabled = true;
    }

    private static void AddBone(Dictionary<string, Transform> _bones, string _name, string _parent, Vector3 _position)
    {
        Transform bone = new GameObject(_name).transform;
        bone.SetParent(_bones[_parent], false);
        bone.localPosition = _position;
        _bones[_name] = bone;
    }
}

public class BodyAnimator
{
    public enum EnumState
    {
        Show,
        HideArms,
    }

    public Animator Animator;
    public EnumState State;
}

public class AnimationEventBridge : MonoBehaviour
{
    public EntityAlive entity;
}

public class AvatarMultiBodyController : MonoBehaviour
{
    public EntityAlive entity;

    public EntityAlive Entity => entity;

    protected Animator BodyAnimator => entity.emodel.modelTransform.GetComponent<Animator>();

    public void StartAnimationUse()
    {
        BodyAnimator.SetTrigger("UseItem");
    }

    public void StartAnimationReloading()
    {
        BodyAnimator.SetTrigger("Reload");
        BodyAnimator.Play("Reload", 2);
    }
}

public class AvatarLocalPlayerController : AvatarMultiBodyController
{
    public BodyAnimator fpsArms;
    public BodyAnimator characterBody;

    /// <summary>Keeps the third-person body animator in step with the UMA body.</summary>
    public void LateUpdate()
    {
        if (characterBody == null || characterBody.Animator != BodyAnimator)
        {
            characterBody = new BodyAnimator { Animator = BodyAnimator };
        }
    }
}

public class vp_FPCamera : MonoBehaviour
{
    public Vector2 Angle;
    public Vector3 Offset3rdPerson = new Vector3(0f, 1.8f, -2f);

    /// <summary>Puts the camera behind the player at its offset, pitched by Angle.x.</summary>
    public void Update3rdPerson()
    {
        transform.localPosition = Offset3rdPerson;
        transform.localRotation = Quaternion.Euler(Angle.x, 0f, 0f);
    }
}

public class PlayerActionsLocal
{
    public PlayerAction CameraChange = new PlayerAction();
    public PlayerAction Primary = new PlayerAction();
    public PlayerAction Secondary = new PlayerAction();
}

namespace InControl
{
    /// <summary>Set by the host part.</summary>
    public class PlayerAction
    {
        public bool IsPressed;
        public bool WasReleased;
    }
}
