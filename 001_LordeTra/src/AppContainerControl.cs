using UnityEngine;

// The container of the bottom bar's buttons; while isOpendOtherApp is true they ignore clicks.
public class AppContainerControl : MonoBehaviour {

	public bool isOpendOtherApp;
}
