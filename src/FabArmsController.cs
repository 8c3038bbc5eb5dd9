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
		// All four Animators must be assigned, or Update throws every frame.
		bool @bool = fabAnimator01.GetBool(inStorageAnimParam);
		bool bool2 = fabAnimator02.GetBool(inStorageAnimParam);
		bool bool3 = fabAnimator03.GetBool(inStorageAnimParam);
		bool bool4 = fabAnimator04.GetBool(inStorageAnimParam);
		if (@bool != inStorage)
		{
			fabAnimator01.SetBool(inStorageAnimParam, inStorage);
		}
		if (bool2 != inStorage)
		{
			fabAnimator02.SetBool(inStorageAnimParam, inStorage);
		}
		if (bool3 != inStorage)
		{
			fabAnimator03.SetBool(inStorageAnimParam, inStorage);
		}
		if (bool4 != inStorage)
		{
			fabAnimator04.SetBool(inStorageAnimParam, inStorage);
		}
	}
}
