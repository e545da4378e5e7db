using UnityEngine;

namespace Lean.Touch
{
	// This script shows you how to receive and use dragged addons
	public class AddonReceiver : MonoBehaviour
	{
		/// <summary>
		/// Destroys the received object, so the caller must not use the addon after this call.
		/// </summary>
		public void RecieveAddon(GameObject addon)
		{
			Debug.Log(addon.name + " received");

			// You could send this addon somewhere, delete it, etc.
			Destroy(addon);
		}
	}
}
