/*
 * Poses one crawler wheel arm each LateUpdate from inspector values. armExtension stretches the
 * telescopic arm mesh and moves its end, swingArm rolls rootControl about its own forward axis,
 * and rotateArmVertical tilts rotateArm about its local X from the rest rotation captured in
 * Start. Rear wheels mirror both angles. Update only syncs the two debug renderers with debugVis.
 */
using System;
using UnityEngine;

public class CrawlerWheelController : MonoBehaviour
{
	public enum WheelSet
	{
		front,
		rear
	}

	public enum WheelSide
	{
		left,
		right
	}

	[Header("For offsetting rig, and swinging arm in and out")]
	public Transform rootControl;

	[Header("For rotating arm up and down")]
	public Transform rotateArm;

	[Header("For aiming arm at, translation will rotate arm up and down. Rotate Z rotates wheel hinge")]
	public Transform wheelArmGoal;

	[Header("For animating wheel. Rotate Y turns wheel, and translate Z moves wheel withing suspension cup up and down")]
	public Transform wheelController;

	public float defaultArmExtension = 3.5f;

	/// <summary>
	/// Base roll added to swingArm, so a swing of 0 leaves rootControl rolled 180 degrees.
	/// </summary>
	private float defaultRotationSwingArm = 180f;

	[Header("Transform that is offset to change length of arm, driven by arm extension below")]
	public Transform telescopicArmEnd;

	public Transform telescopicArmMesh;

	[Range(-1.5f, 3f)]
	public float armExtension;

	[Range(-90f, 90f)]
	public float swingArm;

	[Range(-90f, 90f)]
	public float rotateArmVertical;

	/// <summary>
	/// Rest local rotation of rotateArm. Tilt is always applied on top of it, so tilts do not
	/// accumulate from frame to frame.
	/// </summary>
	private Quaternion localArmVertRot;

	public MeshRenderer wheelGoalDebug;

	public MeshRenderer wheelCtrlDebug;

	public bool debugVis;

	public WheelSet wheelSet;

	public WheelSide wheelSide;

	private void Start()
	{
		localArmVertRot = rotateArm.localRotation;
	}

	private void Update()
	{
		if (wheelGoalDebug != null && debugVis != wheelGoalDebug.enabled)
		{
			wheelGoalDebug.enabled = debugVis;
		}
		if (wheelCtrlDebug != null && debugVis != wheelCtrlDebug.enabled)
		{
			wheelCtrlDebug.enabled = debugVis;
		}
	}

	private void LateUpdate()
	{
		float swingSign = 1f;
		float verticalSign = 1f;
		// Rear set: swingArm 20 becomes a roll of 180 - 20 = 160, and rotateArmVertical 10 becomes
		// -10.
		if (wheelSet == WheelSet.rear)
		{
			verticalSign = -1f;
			swingSign = -1f;
		}
		// Mesh X scale is the extended length over the default. With default 3.5, armExtension 0
		// gives 1, 3.5 gives 2 and -1.5 gives 2 / 3.5 ≈ 0.57.
		float meshScale = (armExtension + defaultArmExtension) / defaultArmExtension;
		telescopicArmMesh.localScale = new Vector3(meshScale, telescopicArmMesh.localScale.y, telescopicArmMesh.localScale.z);
		Vector3 localPosition = new Vector3(defaultArmExtension + armExtension, telescopicArmEnd.localPosition.y, telescopicArmEnd.localPosition.z);
		telescopicArmEnd.localPosition = localPosition;
		Vector3 forwardVector = rotateArm.InverseTransformDirection(new Vector3(0f, 0f, 1f));
		Vector3 rotOffset = new Vector3(rotateArmVertical * verticalSign, 0f, 0f);
		RotOffset(rootControl, new Vector3(0f, 0f, defaultRotationSwingArm + swingArm * swingSign), rootControl.forward);
		RotLocalOffset(rotateArm, rotOffset, forwardVector, localArmVertRot);
	}

	private void RotOffset(Transform rotObject, Vector3 rotOffset, Vector3 forwardVector)
	{
		// LookRotation of the object's own forward, with the default world up, keeps its facing
		// but resets its roll. The Euler Z offset then sets that roll.
		Quaternion targetRotation = Quaternion.LookRotation(forwardVector);
		targetRotation *= Quaternion.Euler(rotOffset);
		// Slerp clamps t to 1, so with a Time.deltaTime of 0.01 s or more the rotation snaps
		// straight to the target. Shorter frames close only part of the gap.
		rotObject.rotation = Quaternion.Slerp(rotObject.rotation, targetRotation, Time.deltaTime * 100f);
	}

	private void RotLocalOffset(Transform rotObject, Vector3 rotOffset, Vector3 forwardVector, Quaternion localArmRot)
	{
		Quaternion localRotation = localArmRot;
		localRotation *= Quaternion.Euler(rotOffset);
		rotObject.localRotation = Quaternion.Slerp(rotObject.localRotation, localRotation, Time.deltaTime * 100f);
	}
}
