/*
 * Builds a weapon from four slot prefab lists (grip, body, stock and front) by placing the chosen
 * prefab of each slot under every holder. Ping picks new indices and then rebuilds. In edit mode
 * each holder goes through UtilityGameObjects.ClearChildren and the parts appear at once. In play
 * mode the existing parts are kept while new ones grow from zero scale and the old ones shrink
 * over a 0.35 second tween, and the old ones are destroyed when it completes. partsOld and
 * partsNew carry that state from UpdateWeapon to the tween callbacks.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class WeaponCustomizerSimple : MonoBehaviour
{
    public string presetName = "weapon_01";

    public List<Transform> holders = new List<Transform>();
    public List<GameObject> prefabsGrip = new List<GameObject>();
    public List<GameObject> prefabsBody = new List<GameObject>();
    public List<GameObject> prefabsStock = new List<GameObject>();
    public List<GameObject> prefabsFront = new List<GameObject>();

    public int idGrip;
    public int idBody;
    public int idStock;
    public int idFront;

    /// <summary>
    /// Filled only in play mode.
    /// </summary>
    private List<Transform> partsOld = new List<Transform>();
    private List<Transform> partsNew = new List<Transform>();

    public void Ping()
    {
        RandomizeWeapon();
        UpdateWeapon();
    }

    public void RandomizeWeapon()
    {
        // Each slot gets its own seed offset from one time hash, so a single call can still give
        // different indices per slot; InitState resets Unity's global random state.
        int time = Time.realtimeSinceStartup.GetHashCode();
        this.idGrip = GetRandomPartIndex(time + 1, idGrip, prefabsGrip.Count);
        this.idBody = GetRandomPartIndex(time + 2, idBody, prefabsBody.Count);
        this.idStock = GetRandomPartIndex(time + 3, idStock, prefabsStock.Count);
        this.idFront = GetRandomPartIndex(time + 4, idFront, prefabsFront.Count);
    }

    /// <summary>
    /// Returns an index that differs from idOld when possible: with limit 3 and idOld 2, a roll of
    /// 2 becomes 3 and wraps to 0. With limit 1 or 0 the result is always 0.
    /// </summary>
    private int GetRandomPartIndex(int seed, int idOld, int limit)
    {
        Random.InitState(seed);
        int id = Random.Range(0, limit);
        if (id == idOld)
        {
            ++id;
            if (id > limit - 1)
            {
                id = 0;
            }
        }

        return id;
    }

    public void UpdateWeapon()
    {
        // Current children are collected before new parts are added, so the tween can shrink
        // exactly the old ones.
        if (Application.isPlaying)
        {
            this.partsOld.Clear();
            this.partsNew.Clear();

            for (int p = 0; p < this.holders.Count; ++p)
            {
                Transform holder = this.holders[p];
                for (int i = 0; i < holder.childCount; ++i)
                {
                    this.partsOld.Add(holder.GetChild(i));
                }
            }
        }
        else
        {
            for (int p = 0; p < this.holders.Count; ++p)
            {
                UtilityGameObjects.ClearChildren(holders[p], false);
            }
        }

        UpdatePart(this.prefabsGrip, this.idGrip);
        UpdatePart(this.prefabsBody, this.idBody);
        UpdatePart(this.prefabsStock, this.idStock);
        UpdatePart(this.prefabsFront, this.idFront);

        if (Application.isPlaying)
        {
            // Parts left mid-tween are still children of the holders, so the collection above
            // already put them in partsOld, and they shrink and are destroyed with the rest.
            if (LeanTween.isTweening(gameObject))
            {
                LeanTween.cancel(gameObject);
            }

            TweenPartPreparation();
            // The back ease overshoots at both ends, so scales briefly pass outside the 0 to 1
            // range.
            LeanTween.value(gameObject, TweenPartTransition, 0.0f, 1.0f, 0.35f).setEase(LeanTweenType.easeInOutBack).setOnComplete(TweenPartFinish);
        }
    }

    /// <summary>
    /// An invalid index or a null list leaves the slot empty; otherwise one instance per holder is
    /// placed at the holder's local origin with unit scale.
    /// </summary>
    private void UpdatePart(List<GameObject> prefabs, int id)
    {
        if (!IndexIsRetrievable(prefabs, id))
            return;

            GameObject prefab = prefabs[id];
        for (int p = 0; p < this.holders.Count; ++p)
        {
            Transform holder = this.holders[p];
            GameObject part = Instantiate(prefab);
            part.name = prefab.name;
            part.transform.parent = holder;
            part.transform.localPosition = Vector3.zero;
            part.transform.localRotation = Quaternion.identity;
            part.transform.localScale = Vector3.one;

            if (Application.isPlaying)
            {
                this.partsNew.Add(part.transform);
            }
                
            for (int i = 0; i < part.transform.childCount; ++i)
            {
                
            }
        }
    }

    private bool IndexIsRetrievable<T>(List<T> list, int index)
    {
        // Only indices from 0 to Count − 1 pass.
        if (list == null || index < 0 || index > list.Count - 1)
        {
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Parents the instance to this object rather than to a holder, and a null prefab gives null.
    /// </summary>
    private GameObject InstantiatePart(GameObject prefab)
    {
        if (prefab == null)
        {
            return null;
        }

        GameObject instance = Instantiate(prefab);
        instance.name = prefab.name;
        instance.transform.parent = transform;
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localRotation = Quaternion.identity;
        instance.transform.localScale = Vector3.one;

        return instance;
    }

    #region Effects

    private void TweenPartTransition(float value)
    {
        // New and old parts mirror each other: at 0.25, new parts are at scale 0.25 and old ones
        // at 0.75.
        Vector3 sn = Vector3.one * value;
        Vector3 so = Vector3.one * (1f - value);

        for (int i = 0; i < this.partsNew.Count; ++i)
        {
            this.partsNew[i].localScale = sn;
        }

        for (int i = 0; i < this.partsOld.Count; ++i)
        {
            this.partsOld[i].localScale = so;
        }
    }

    /// <summary>
    /// Without this, new parts would show at full size until the tween's first update.
    /// </summary>
    private void TweenPartPreparation()
    {
        for (int i = 0; i < this.partsNew.Count; ++i)
        {
            this.partsNew[i].localScale = Vector3.zero;
        }
    }

    private void TweenPartFinish()
    {
        // Old parts are destroyed immediately, and new ones are set exactly to scale one, removing
        // any leftover from the easing.
        for (int i = this.partsOld.Count - 1; i >= 0; --i)
        {
            DestroyImmediate(this.partsOld[i].gameObject);
        }

        this.partsOld.Clear();

        for (int i = 0; i < this.partsNew.Count; ++i)
        {
            this.partsNew[i].localScale = Vector3.one;
        }
    }

    #endregion
}
