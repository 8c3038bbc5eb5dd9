/*
 * Builds a random weapon preview in the editor or at runtime. Init picks one prefab from each of
 * the grip, top, front and back lists and instantiates them under this transform. The rotate
 * methods turn the object about its Y axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
public class WeaponPreviewSceneRandomSpawn : MonoBehaviour
{
	[Header("Weapon Grips")]
	public List<MeshRenderer> WeaponGrip = new List<MeshRenderer>();

	[Header("Weapon Tops")]
	public List<MeshRenderer> WeaponTop = new List<MeshRenderer>();

	[Header("Weapon Fronts")]
	public List<MeshRenderer> WeaponFront = new List<MeshRenderer>();

	[Header("Weapon Backs")]
	public List<MeshRenderer> WeaponBack = new List<MeshRenderer>();

	private Transform parent;

	private List<MeshRenderer> wpnSpawned = new List<MeshRenderer>();

	private void Init()
	{
		this.parent = base.transform;
		// A non-empty record means parts were spawned before, so every child of this transform is
		// destroyed first, not just the spawned parts; ToList copies the child list before
		// anything is destroyed.
		if (this.wpnSpawned.Count > 0)
		{
			foreach (Transform gameObject in base.transform.Cast<Transform>().ToList<Transform>())
			{
				UnityEngine.Object.DestroyImmediate(gameObject.gameObject);
			}
			this.wpnSpawned.Clear();
		}
		// Random.Range with ints excludes the maximum, so any index it returns is valid; an empty
		// list throws here.
		this.wpnSpawned.Add(this.WeaponGrip[UnityEngine.Random.Range(0, this.WeaponGrip.Count)]);
		this.wpnSpawned.Add(this.WeaponTop[UnityEngine.Random.Range(0, this.WeaponTop.Count)]);
		this.wpnSpawned.Add(this.WeaponFront[UnityEngine.Random.Range(0, this.WeaponFront.Count)]);
		this.wpnSpawned.Add(this.WeaponBack[UnityEngine.Random.Range(0, this.WeaponBack.Count)]);
		foreach (MeshRenderer obj in this.wpnSpawned)
		{
			UnityEngine.Object.Instantiate<MeshRenderer>(obj, this.parent);
		}
	}

	private void InitAndRotate15()
	{
		this.parent = base.transform;
		this.parent.transform.eulerAngles += new Vector3(0f, -15f, 0f);
	}

	private void InitAndRotate45()
	{
		this.parent = base.transform;
		this.parent.transform.eulerAngles += new Vector3(0f, -45f, 0f);
	}
}
