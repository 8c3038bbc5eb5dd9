/*
 * Holds a prototype's unit roster, the selected unit and a simulated clock, and tells listeners
 * about changes through three static callbacks. Awake publishes the component as the static
 * instance, and Start selects the first unit and raises the full-update callback. While
 * timeProgression is set, Update advances timeCurrent by scaled frame time, clamps it at timeLimit
 * and stops, raising the time callback each frame. SelectUnit, ResetTime and Simulate are the
 * input entry points, and each ends with its matching callback.
 */
using System.Collections.Generic;

using UnityEngine;

#pragma warning disable 0618

#region Prototypes

#region Structures

public class CIPrototypeEmulator : MonoBehaviour
{
    public static CIPrototypeEmulator instance;

    public static System.Action onFullUpdate;
    public static System.Action onTimeUpdate;
    public static System.Action onUnitUpdate;

    public enum UnitType { Mech = 0, Tank = 1 }
    public enum ActionType { Move = 0, Attack = 1, Reload = 2 }

    [System.Serializable]
    public class UnitData
    {
        public int id;
        public UnitType type;
        public string name;
        public string callsign;
        public bool friendly;
        public bool intact;
        public List < UnitIntegrityPool > hp;
        public List < UnitAction > actions;
        public Transform anchor;
    }

    [System.Serializable]
    public class UnitIntegrityPool
    {
        public bool intact = true;
        public int value = 100;
        public int max = 100;
    }

    [System.Serializable]
    public class UnitAction
    {
        public ActionType type;
        public bool valid = true;
        public int start;
        public int duration;

        public bool adjustable { get { return type == ActionType.Move; } }

        /// <summary>
        /// Actions must fit inside a ten-unit timeline. Example: a Move starting at 7 with duration
        /// 5 is cut to 3 and stays valid. An Attack starting at 8 is given its fixed 3, but only 2
        /// fit, so it is marked invalid.
        /// </summary>
        void Validate ()
        {
            int durationAvailable = Mathf.Clamp(duration, 0, 10 - start);
            if ( adjustable == true )
            {
                valid = durationAvailable > 0;
                if ( durationAvailable < duration ) { duration = durationAvailable; }
            }
            else
            {
                duration = ( type == ActionType.Attack ) ? 3 : 2;
                valid = durationAvailable == duration;
            }
        }
    }

    #endregion
    #region Runtime

    /// <summary>
    /// Multiplies frame time, so at 4 the default limit of 10 is reached after 2.5 seconds.
    /// </summary>
    [Range(1, 4)] public float timeScale = 4.0f;
    public float timeLimit = 10.0f;

    public List<UnitData> units;
    public UnitData unitCurrent;

    public float timeCurrent;
    public bool timeProgression;

    public void Awake ()
    {
        instance = this;
    }

    public void Start ()
    {
        // Needs at least one entry in units.
        unitCurrent = units[0];
        OnFullUpdate();
    }
    public void Update ()
    {
        if ( timeProgression )
        {
            timeCurrent += Time.deltaTime * timeScale;
            if ( timeCurrent > timeLimit )
            {
                timeCurrent = timeLimit;
                timeProgression = false;
            }
            OnTimeUpdate();
        }
    }

    public void OnFullUpdate ()
    {
        if ( onFullUpdate != null ) { onFullUpdate(); }
    }

    public void OnTimeUpdate ()
    {
        if ( onTimeUpdate != null ) { onTimeUpdate(); }
    }
    public void OnUnitUpdate ()
    {
        if ( onUnitUpdate != null ) { onUnitUpdate(); }
    }

    #endregion
    #region Userspace

    #region Input

    public void SelectUnit ( int index )
    {
        // An index rejected by UtilityMath.IsValidIndex leaves the selection unchanged and raises
        // no callback.
        if ( UtilityMath.IsValidIndex(index, units) == false ) { return; }
        unitCurrent = units[index];
        OnUnitUpdate();
    }

    public void ResetTime ()
    {
        timeCurrent = 0;
        timeProgression = false;
        // Cancels any LeanTween tweens on this object before the clock is reset.
        LeanTween.cancelIfTweening(gameObject);
        OnTimeUpdate();
    }
    public void Simulate ()
    {
        timeCurrent = 0;
        timeProgression = true;
        LeanTween.cancelIfTweening(gameObject);
        OnTimeUpdate();
    }

    #endregion

    #endregion
}

#endregion
