/*
 * Fetches this object's Animator when Start runs, in edit mode as well as in play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimatorInEditorPreview : MonoBehaviour
{
	private Animator animator;

	private string animatorState;

	private void Start()
	{
		this.animator = base.GetComponent<Animator>();
	}

	private void Update()
	{
	}
}
