/*
 * Copies four public weights into the first four targets of a Cinemachine target group every
 * frame, in edit mode as well, so the group must hold at least four targets.
 */
using UnityEngine;
using Cinemachine;

[ExecuteInEditMode]
public class AnimateTargetGroup : MonoBehaviour
{
	public CinemachineTargetGroup targetGroup;

	public float primary = 1f;
	public float target1 = 0f;
	public float target2 = 0f;
	public float target3 = 0f;

	void Start()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		targetGroup.m_Targets[0].weight = this.primary;
		targetGroup.m_Targets[1].weight = this.target1;
		targetGroup.m_Targets[2].weight = this.target2;
		targetGroup.m_Targets[3].weight = this.target3;
	}
}
