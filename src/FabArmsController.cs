/*
 * Keeps the inStorage bool of four fabrication animators equal to this component's inStorage
 * field. It checks every frame and writes only to animators whose value differs, so a change to
 * the field takes effect on the next Update.
 */
using UnityEngine;

public class FabArmsController : MonoBehaviour
{
	public Animator fabAnimator01;

	public Animator fabAnimator02;

	public Animator fabAnimator03;

	public Animator fabAnimator04;

	public bool inStorage = true;

	private readonly int inStorageAnimParam = Animator.StringToHash("inStorage");

	private void Start()
	{
	}

	private void Update()
	{
		// All four animators must be assigned, since each one is read unconditionally every frame.
		bool inStorage01 = fabAnimator01.GetBool(inStorageAnimParam);
		bool inStorage02 = fabAnimator02.GetBool(inStorageAnimParam);
		bool inStorage03 = fabAnimator03.GetBool(inStorageAnimParam);
		bool inStorage04 = fabAnimator04.GetBool(inStorageAnimParam);
		if (inStorage01 != inStorage)
		{
			fabAnimator01.SetBool(inStorageAnimParam, inStorage);
		}
		if (inStorage02 != inStorage)
		{
			fabAnimator02.SetBool(inStorageAnimParam, inStorage);
		}
		if (inStorage03 != inStorage)
		{
			fabAnimator03.SetBool(inStorageAnimParam, inStorage);
		}
		if (inStorage04 != inStorage)
		{
			fabAnimator04.SetBool(inStorageAnimParam, inStorage);
		}
	}
}
