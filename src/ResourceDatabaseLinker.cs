/*
 * Component that keeps a reference to a ResourceDatabaseContainer asset on a scene object.
 */
using UnityEngine;

public class ResourceDatabaseLinker : MonoBehaviour
{
	public ResourceDatabaseContainer database;
}
