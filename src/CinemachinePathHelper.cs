/*
 * Writes the position of a virtual camera into the waypoints of a smooth path one at a time.
 * pathPointNumberToChange acts as a cursor that each capture advances, so repeated captures fill
 * consecutive waypoints. The plus and minus steps clamp the cursor to the waypoint range. The
 * capture step rejects an out-of-range cursor and moves the path to the world origin before
 * writing.
 */
using Cinemachine;
using UnityEngine;

public class CinemachinePathHelper : MonoBehaviour
{
    public CinemachineVirtualCamera vcam;
    public CinemachineSmoothPath path;
    public int pathPointNumberToChange;

    void Start()
    {
        // Replaces any path set in the Inspector with the CinemachineSmoothPath on this same
        // GameObject.
        path = GetComponent<CinemachineSmoothPath>();
    }

    void MinusToNumber()
    {
        pathPointNumberToChange--;
        if (pathPointNumberToChange < 0)
            pathPointNumberToChange = 0;
    }

    void PlusToNumber()
    {
        pathPointNumberToChange++;
        // Clamps at the last index: with 5 waypoints the cursor stops at 4, so further captures
        // keep overwriting waypoint 4.
        if (pathPointNumberToChange > path.m_Waypoints.Length - 1)
            pathPointNumberToChange = path.m_Waypoints.Length - 1;
    }

    void SetPathPointToCamPosition()
    {
        if(pathPointNumberToChange < 0 || pathPointNumberToChange > path.m_Waypoints.Length - 1)
        {
            Debug.LogWarning("Path point out of range of length of " + path.m_Waypoints.Length + ", try again.");
            return;
        }

        // The camera's world position is copied in unchanged, so the path's position offset is
        // cleared first; rotation and scale are left as they are.
        if(path.transform.position != Vector3.zero)
        {
            Debug.LogWarning("Path transform is not zero.  Resetting...");
            path.transform.position = Vector3.zero;
        }

        path.m_Waypoints[pathPointNumberToChange].position = vcam.transform.position;
        PlusToNumber();
    }

    void SetLastPathPoint()
    {
        pathPointNumberToChange = path.m_Waypoints.Length - 1;
        SetPathPointToCamPosition();
    }
}
