using UnityEngine;

// Windows message hook of the player window; OceanMainCamera switches it off at start, so it has
// nothing to do here.
public class UnityHookMsg : MonoBehaviour {
}
