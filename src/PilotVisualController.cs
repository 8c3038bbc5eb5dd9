/*
 * Drives four pilot slots, each with a female and a male model. Every frame it activates at most
 * one model per slot, chosen by that slot's visibility and gender flags. It also copies the slot's
 * personality into both models' PilotSelectAnimationSystem, which passes it on to their Animators.
 * Start snaps the pilot screen camera onto its alignment node once.
 */
using UnityEngine;

public class PilotVisualController : MonoBehaviour
{
	/// <summary>
	/// Values are cast to float for the animator parameter, so order matters: Aggressive is 0,
	/// Brave 1, Cautious 2, Cocky 3, Sneaky 4. Reordering or inserting members changes what the
	/// animation graph receives.
	/// </summary>
	public enum PilotPersonality
	{
		Aggressive,
		Brave,
		Cautious,
		Cocky,
		Sneaky
	}

	public Transform pilotScreenCam;

	public Transform pilotScreenCamAlignNode;

	public bool pilot01Vis;

	public bool pilot02Vis;

	public bool pilot03Vis;

	public bool pilot04Vis;

	public bool isPilot01Female;

	public PilotVisualController.PilotPersonality pilot01Personality;

	public GameObject femalePilot01root;

	public GameObject malePilot01root;

	public PilotSelectAnimationSystem femalePilot01SelectAnimationSystem;

	public PilotSelectAnimationSystem malePilot01SelectAnimationSystem;

	public bool isPilot02Female;

	public PilotVisualController.PilotPersonality pilot02Personality;

	public GameObject femalePilot02root;

	public GameObject malePilot02root;

	public PilotSelectAnimationSystem femalePilot02SelectAnimationSystem;

	public PilotSelectAnimationSystem malePilot02SelectAnimationSystem;

	public bool isPilot03Female;

	public PilotVisualController.PilotPersonality pilot03Personality;

	public GameObject femalePilot03root;

	public GameObject malePilot03root;

	public PilotSelectAnimationSystem femalePilot03SelectAnimationSystem;

	public PilotSelectAnimationSystem malePilot03SelectAnimationSystem;

	public bool isPilot04Female;

	public PilotVisualController.PilotPersonality pilot04Personality;

	public GameObject femalePilot04root;

	public GameObject malePilot04root;

	public PilotSelectAnimationSystem femalePilot04SelectAnimationSystem;

	public PilotSelectAnimationSystem malePilot04SelectAnimationSystem;

	private void Start()
	{
		// Skipped when either transform is unassigned; the camera is aligned only here, so later
		// moves of the node are not followed.
		if (this.pilotScreenCam != null && this.pilotScreenCamAlignNode != null)
		{
			this.pilotScreenCam.position = this.pilotScreenCamAlignNode.position;
			this.pilotScreenCam.rotation = this.pilotScreenCamAlignNode.rotation;
		}
	}

	private void Update()
	{
		// Each slot's pair is mutually exclusive: visible and female shows only the female root,
		// visible and male only the male root, and hidden hides both. For example, pilot02Vis true
		// with isPilot02Female false gives female false and male true.
		bool femalePilot01Vis = this.pilot01Vis && this.isPilot01Female;
		bool femalePilot02Vis = this.pilot02Vis && this.isPilot02Female;
		bool femalePilot03Vis = this.pilot03Vis && this.isPilot03Female;
		bool femalePilot04Vis = this.pilot04Vis && this.isPilot04Female;
		bool malePilot01Vis = this.pilot01Vis && !this.isPilot01Female;
		bool malePilot02Vis = this.pilot02Vis && !this.isPilot02Female;
		bool malePilot03Vis = this.pilot03Vis && !this.isPilot03Female;
		bool malePilot04Vis = this.pilot04Vis && !this.isPilot04Female;
		// Personality goes to both models of a slot, even the hidden one, so a model switched on
		// later already holds the right value.
		PilotVisualController.UpdatePilot(femalePilot01Vis, this.isPilot01Female, this.femalePilot01root, this.pilot01Personality, this.femalePilot01SelectAnimationSystem);
		PilotVisualController.UpdatePilot(femalePilot02Vis, this.isPilot02Female, this.femalePilot02root, this.pilot02Personality, this.femalePilot02SelectAnimationSystem);
		PilotVisualController.UpdatePilot(femalePilot03Vis, this.isPilot03Female, this.femalePilot03root, this.pilot03Personality, this.femalePilot03SelectAnimationSystem);
		PilotVisualController.UpdatePilot(femalePilot04Vis, this.isPilot04Female, this.femalePilot04root, this.pilot04Personality, this.femalePilot04SelectAnimationSystem);
		PilotVisualController.UpdatePilot(malePilot01Vis, this.isPilot01Female, this.malePilot01root, this.pilot01Personality, this.malePilot01SelectAnimationSystem);
		PilotVisualController.UpdatePilot(malePilot02Vis, this.isPilot02Female, this.malePilot02root, this.pilot02Personality, this.malePilot02SelectAnimationSystem);
		PilotVisualController.UpdatePilot(malePilot03Vis, this.isPilot03Female, this.malePilot03root, this.pilot03Personality, this.malePilot03SelectAnimationSystem);
		PilotVisualController.UpdatePilot(malePilot04Vis, this.isPilot04Female, this.malePilot04root, this.pilot04Personality, this.malePilot04SelectAnimationSystem);
	}

	/// <summary>
	/// All eight roots and animation systems must be assigned, since neither reference is checked
	/// before use; a missing one throws on every frame.
	/// </summary>
	private static void UpdatePilot(bool pilotVis, bool isFemale, GameObject pilotRoot, PilotVisualController.PilotPersonality pilotPersonality, PilotSelectAnimationSystem animSystem)
	{
		// Comparing first means SetActive is called only when visibility actually changes.
		if (pilotRoot.activeSelf != pilotVis)
		{
			pilotRoot.SetActive(pilotVis);
		}
		if (animSystem.pilotPersonalityIndex != (float)pilotPersonality)
		{
			animSystem.pilotPersonalityIndex = (float)pilotPersonality;
		}
	}
}
