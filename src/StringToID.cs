/*
 * Stores the string hash code of queryString in id, from a context-menu entry.
 */
using UnityEngine;
using PhantomBrigade.Data;

public class StringToID : MonoBehaviour
{

    public string queryString;
    public int id;

    [ContextMenu("Get ID For Query")]
    private void GetIDForQuery()
    {
        id = queryString.GetHashCode();
    }

}
