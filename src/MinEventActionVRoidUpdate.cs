/*
 * Game event action that tells the local player's VRoidAvatarManager to re-apply equipment, and
 * ignores every other entity.
 */
using UnityEngine;

public class MinEventActionVRoidUpdate : MinEventActionTargetedBase
	{
		public override void Execute(MinEventParams _params)
		{
			if (_params.Self != null && _params.Self is EntityPlayerLocal)
			{
				VRoidAvatarManager manager = _params.Self.gameObject.GetComponent<VRoidAvatarManager>();

				if (manager != null)
				{
					manager.OnEquipmentChanged();
				}
			}
		}
	}
