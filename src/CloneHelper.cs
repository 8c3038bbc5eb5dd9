/*
 * Instantiates count copies of prefab under holder, replacing the holder's previous children, and
 * places each copy by its index. With divide set, position and rotation run from the From values
 * toward the To values at fraction i/count, so the last copy stops one step short of To. Otherwise
 * rotationTo and positionTo minus positionFrom are added once per copy. Each copy is then pushed
 * offsetAlongRotation along its own forward axis.
 */
using UnityEngine;
using System.Collections.Generic;

public class CloneHelper : MonoBehaviour
{
    public int count = 8;
    public Vector3 scale = Vector3.one;
    public GameObject prefab;
    public Transform holder;
    public bool divide;
    public Vector3 positionFrom;
    public Vector3 positionTo;
    public Vector3 rotationFrom;
    public Vector3 rotationTo;
    public float offsetAlongRotation;

    public List<GameObject> instances;

    public void Refresh()
    {
        if (holder == null || prefab == null || count < 2) return;

        UtilityGameObjects.ClearChildren(holder);
        instances.Clear();

        for (int i = 0; i < count; i++)
        {
            GameObject o = Instantiate(prefab);
            instances.Add(o);
            Transform t = o.transform;
            t.parent = holder;
            t.name = string.Format("{0}_{1}", prefab.name, i);

            float progress = ((float)i) / ((float)count);
            Vector3 offset = positionTo - positionFrom;

            if (divide)
            {
                t.localRotation = Quaternion.Euler(Vector3.Lerp(rotationFrom, rotationTo, progress));
                t.localPosition = Vector3.Lerp(positionFrom, positionTo, progress) + (t.localRotation * Vector3.forward) * offsetAlongRotation;
            }
            else
            {
                // With rotationFrom (0,0,0) and rotationTo (0,30,0), copy 3 gets 90 degrees of
                // yaw.
                t.localRotation = Quaternion.Euler(rotationFrom + rotationTo * i);
                t.localPosition = positionFrom + offset * i + (t.localRotation * Vector3.forward) * offsetAlongRotation;
            }

            t.localScale = scale;
        }
    }
}
