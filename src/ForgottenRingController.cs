/*
 * Shows the ring indicator object while the model's body has buff 61, and hides it otherwise.
 */
using RoR2;
using UnityEngine;

namespace CRClassModule
{
	public class ForgottenRingController : MonoBehaviour
	{
		public GameObject elementalRingAvailableObject;
		private CharacterBody characterBody;

		private void Start()
		{
			CharacterModel characterModel = base.GetComponentInParent<CharacterModel>();
			if (characterModel)
			{
				this.characterBody = characterModel.body;
			}
		}

		private void FixedUpdate()
		{
			// Stays idle if Start found no CharacterModel above this object.
			if (!this.characterBody) return;
			bool available = this.characterBody.HasBuff((BuffIndex)61);
			if (available != this.elementalRingAvailableObject.activeSelf)
			{
				this.elementalRingAvailableObject.SetActive(available);
			}
		}

	}
}
