// Stand-in for the game (not the game itself): inventory, equipment, items and their actions, buff
// actions, the melee animator state and the sky, each patched method doing its stock job plainly.
using System.Collections.Generic;
using UnityEngine;

public class Inventory
{
    public EntityAlive entity;
    public ItemClass[] items = new ItemClass[10];
    public Transform[] models = new Transform[10];
    public ItemActionData[] actionData = new ItemActionData[0];
    public int holdingItemIdx;

    public ItemClass holdingItem => items[holdingItemIdx] ?? ItemClass.BareHands;

    /// <summary>The host part's pick-up into the hand: the item and its model in the body's Gunjoint.</summary>
    public void SetItem(int _idx, ItemClass _item)
    {
        items[_idx] = _item;
        models[_idx] = new GameObject(_item.Name).transform;
        foreach (Transform bone in entity.emodel.modelTransform.GetComponentsInChildren<Transform>())
        {
            if (bone.name == "Gunjoint")
            {
                models[_idx].SetParent(bone, false);
                break;
            }
        }
        setHeldItemByIndex(_idx);
    }

    public void setHeldItemByIndex(int _idx)
    {
        holdingItemIdx = _idx;
        updateHoldingItem();
    }

    /// <summary>Shows the held item's model only and makes the data of its actions.</summary>
    public void updateHoldingItem()
    {
        for (int i = 0; i < models.Length; i++)
        {
            models[i]?.gameObject.SetActive(i == holdingItemIdx);
        }
        ItemInventoryData data = new ItemInventoryData { holdingEntity = entity, item = holdingItem };
        actionData = System.Array.ConvertAll(holdingItem.Actions, a => a.CreateModifierData(data));
    }

    /// <summary>Uses the held item's action.</summary>
    public void Execute(int _actionIdx, bool _bReleased)
    {
        if (_actionIdx < actionData.Length)
        {
            holdingItem.Actions[_actionIdx].ExecuteAction(actionData[_actionIdx], _bReleased);
        }
    }
}

public class Equipment
{
    public EntityAlive entity;
    private readonly ItemValue[] slots = { new ItemValue(), new ItemValue(), new ItemValue(), new ItemValue(), new ItemValue() };

    public ItemValue[] GetItems()
    {
        return (ItemValue[])slots.Clone();
    }

    /// <summary>The body is rebuilt with the new gear, then the equip events fire.</summary>
    public void SetSlotItem(int _idx, ItemValue _value)
    {
        bool unequipped = !slots[_idx].IsEmpty();
        slots[_idx] = _value;
        (entity.emodel as EModelUMA)?.BuildUMA();
        if (unequipped)
        {
            entity.FireEvent("onSelfEquipStop");
        }
        if (!_value.IsEmpty())
        {
            entity.FireEvent("onSelfEquipStart");
        }
    }
}

public class ItemValue
{
    public ItemClass ItemClass;

    public ItemValue(ItemClass _itemClass = null)
    {
        ItemClass = _itemClass;
    }

    public bool IsEmpty()
    {
        return ItemClass == null;
    }
}

public class ItemClass
{
    public static readonly ItemClass BareHands = new ItemClass("bareHands");

    public string Name;
    public DataItem<int> HoldType = new DataItem<int>();
    public ItemAction[] Actions;
    public FastTags Tags;
    public float AttackSpeed = 1f;

    public ItemClass(string _name, int _holdType = 0, string _tags = "", params ItemAction[] _actions)
    {
        Name = _name;
        HoldType.Value = _holdType;
        Tags = FastTags.Parse(_tags);
        Actions = _actions;
    }

    public string GetItemName()
    {
        return Name;
    }

    public bool HasAnyTags(FastTags _tags)
    {
        return Tags.tags.Overlaps(_tags.tags);
    }
}

public class FastTags
{
    internal readonly HashSet<string> tags = new HashSet<string>();

    public static FastTags Parse(string _str)
    {
        FastTags result = new FastTags();
        foreach (string tag in _str.Split(','))
        {
            if (tag.Trim() != "")
            {
                result.tags.Add(tag.Trim());
            }
        }
        return result;
    }
}

public class ItemInventoryData
{
    public EntityAlive holdingEntity;
    public ItemClass item;
}

public class ItemActionData
{
    public ItemInventoryData invData;
}

/// <summary>A plain use: the use animation on the holder's body.</summary>
public class ItemAction
{
    public virtual ItemActionData CreateModifierData(ItemInventoryData _invData)
    {
        return new ItemActionData { invData = _invData };
    }

    public virtual void ExecuteAction(ItemActionData _actionData, bool _bReleased)
    {
        if (!_bReleased)
        {
            _actionData.invData.holdingEntity.emodel.avatarController.StartAnimationUse();
        }
    }
}

public class ItemActionDynamic : ItemAction
{
    public class ItemActionDynamicData : ItemActionData
    {
        public int hitCount;
        public int harvestCount;
        public bool targetHarvestable;
    }

    public override ItemActionData CreateModifierData(ItemInventoryData _invData)
    {
        return new ItemActionDynamicData { invData = _invData };
    }
}

public class ItemActionDynamicMelee : ItemActionDynamic
{
    /// <summary>A swing: one raycast.</summary>
    public override void ExecuteAction(ItemActionData _actionData, bool _bReleased)
    {
        if (!_bReleased)
        {
            Raycast((ItemActionDynamicData)_actionData);
        }
    }

    /// <summary>Counts the hit, and a harvest when the target can be harvested.</summary>
    public void Raycast(ItemActionDynamicData _actionData)
    {
        _actionData.hitCount++;
        if (checkHarvesting(_actionData, _actionData.targetHarvestable))
        {
            _actionData.harvestCount++;
        }
    }

    public bool checkHarvesting(ItemActionData _actionData, bool _harvestable)
    {
        return _harvestable;
    }
}

public class ItemActionRanged : ItemAction
{
    public class ItemActionDataRanged : ItemActionData
    {
        public bool isReloading;
        public bool isReloadCancelled;
    }

    public override ItemActionData CreateModifierData(ItemInventoryData _invData)
    {
        return new ItemActionDataRanged { invData = _invData };
    }

    public void CancelReload(ItemActionData _data)
    {
        ItemActionDataRanged data = (ItemActionDataRanged)_data;
        data.isReloadCancelled = data.isReloading;
    }
}

public class MinEventParams
{
    public EntityAlive Self;
}

public class MinEventActionBase
{
    public virtual void Execute(MinEventParams _params)
    {
    }
}

public class MinEventActionTargetedBase : MinEventActionBase
{
}

public class MinEventActionAttachPrefabToEntity : MinEventActionTargetedBase
{
    public string prefab;
    public string parent_transform_path;
    public Vector3 local_offset;
    public Vector3 local_rotation;

    /// <summary>Attaches a new object named after the prefab at parent_transform_path under the
    /// entity's model transform, with local_offset and local_rotation.</summary>
    public override void Execute(MinEventParams _params)
    {
        // Where the game places the prefab itself, this stub only adds an empty object named after
        // the prefab, at the same place under the model transform and with the same offset and
        // rotation.
        Transform parent = _params.Self.emodel.modelTransform.Find(parent_transform_path);
        if (parent != null)
        {
            Transform attached = new GameObject(prefab).transform;
            attached.SetParent(parent, false);
            attached.localPosition = local_offset;
            attached.localRotation = Quaternion.Euler(local_rotation);
        }
    }
}

/// <summary>The state the body animator enters for a melee attack.</summary>
public class AnimatorMeleeAttackState
{
    public float originalMeleeAttackSpeed;
    public float ImpactDuration;

    public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        EntityAlive entity = animator.GetComponent<AnimationEventBridge>().entity;
        originalMeleeAttackSpeed = entity.inventory.holdingItem.AttackSpeed;
        ImpactDuration = 0.5f / originalMeleeAttackSpeed;
        animator.SetFloat("MeleeAttackSpeed", originalMeleeAttackSpeed);
    }
}

public class SkyManager : MonoBehaviour
{
    public Light sunLight;
    public Light moonLight;
    public float dayTime = 12f;

    private void Start()
    {
        sunLight = gameObject.AddComponent<Light>();
        moonLight = gameObject.AddComponent<Light>();
    }

    private void Update()
    {
        UpdateSunMoonAngles();
    }

    /// <summary>The sun is up from 6 to 18 o'clock; the moon shines at 0.4 of the night's depth.</summary>
    public void UpdateSunMoonAngles()
    {
        float sun = Mathf.Sin((dayTime - 6f) / 12f * Mathf.PI);
        sunLight.intensity = Mathf.Max(sun, 0f);
        moonLight.intensity = Mathf.Max(-sun, 0f) * 0.4f;
    }
}
