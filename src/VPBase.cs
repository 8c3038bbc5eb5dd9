/*
 * Runs Setup once per instance from whichever of Awake, Start or OnEnable comes first, in edit
 * mode too, except while Utilities.isPlaymodeChanging is set. Base Setup puts the object on layer
 * 5, Unity's built-in UI layer; an override that does not call the base keeps running again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class VPBase : MonoBehaviour
{
	/// <summary>
	/// Not serialized, so the flag starts false after each reload and Setup runs again.
	/// </summary>
	[NonSerialized]
	public bool setupPerformed;

	private void Awake()
	{
		CheckSetup();
	}

	private void Start()
	{
		CheckSetup();
	}

	private void OnEnable()
	{
		CheckSetup();
	}

	protected void CheckSetup()
	{
		if (!Utilities.isPlaymodeChanging && !setupPerformed)
		{
			Setup();
		}
	}

	public virtual void Setup()
	{
		setupPerformed = true;
		base.gameObject.layer = 5;
	}

	[ContextMenu("Destroy with dependencies")]
	public virtual void RemoveWithDependencies()
	{
		// Removes the object's event listeners, widgets, inputs and colliders, then this component
		// itself.
		List<Component> list = new List<Component>();
		list.AddRange(base.gameObject.GetComponents<UIEventListener>());
		list.AddRange(base.gameObject.GetComponents<UIWidget>());
		list.AddRange(base.gameObject.GetComponents<UIInput>());
		list.AddRange(base.gameObject.GetComponents<Collider>());
		UtilityGameObjects.DestroyAllComponents(base.gameObject, list);
		UtilityGameObjects.DestroyComponent(this);
	}
}
