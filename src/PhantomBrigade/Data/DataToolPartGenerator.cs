/*
 * Empty Unity MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    public class DataToolPartGenerator : MonoBehaviour
    {
        
    }
}
