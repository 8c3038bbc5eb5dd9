/*
 * Empty component; RequireComponent means it can only sit on an object with a UILabel.
 */
using PhantomBrigade;
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class CIFontLock : MonoBehaviour
{
	
}
