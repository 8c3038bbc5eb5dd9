/*
 * Declares an empty Awake and a nested class pairing a target with an active flag.
 */
using UnityEngine;
using static UnityEngine.Debug;

public class SetActiveHelper : MonoBehaviour {

    private void Awake()
    {
    }

    public class GameObjectSettings
    {
        public GameObject target;
        public bool activeOnPlayAwake = true;
    }

}
