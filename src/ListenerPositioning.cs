/*
 * Places the listener object along this transform's forward ray at the surface it hits, then pulls
 * it back toward this transform as the hit gets farther away. With no hit, or during a cutscene,
 * the listener sits on this transform.
 */
using UnityEngine;
using PhantomBrigade.Data;

public class ListenerPositioning : MonoBehaviour
{
    public GameObject listener;
    public LayerMask raycastLayer;

    private RaycastHit layerHit;
    private Ray ray;
    public float distance;
    public float distanceFactor;

    private void LateUpdate()
    {
        ray = new Ray(transform.position, transform.forward);

        if (!Contexts.sharedInstance.game.isCutsceneInProgress && Physics.Raycast(ray, out layerHit, 1000f, raycastLayer))
        {
            float heightMultiplierForListenerTakeoff = DataLinker<DataContainerSettingsCamera>.data.heightMultiplierForListenerTakeoff;

            distance = Vector3.Distance(transform.position, layerHit.point);
            // For example, a hit 50 units away with a multiplier of 0.01 gives 0.5, placing the
            // listener halfway between the hit and this transform. A hit 100 units or more away
            // gives 1.
            distanceFactor = Mathf.Clamp01(distance * heightMultiplierForListenerTakeoff);
            
            Vector3 localHitPosition = transform.InverseTransformPoint(layerHit.point);
            listener.transform.localPosition = new Vector3(0f, 0f, localHitPosition.z);
            listener.transform.localRotation = Quaternion.Inverse(Quaternion.Euler(transform.eulerAngles.x, 0f, 0f));

            listener.transform.position = Vector3.Lerp(listener.transform.position, transform.position, distanceFactor);
            listener.transform.rotation = Quaternion.Lerp(listener.transform.rotation, transform.rotation, distanceFactor);
        }
        else
        {
            listener.transform.position = transform.position;
            // -1 in both fields marks the no-hit case.
            distance = -1;
            distanceFactor = -1;
        }
    }
}
