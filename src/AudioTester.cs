/*
 * Holds audio test values set in the inspector. The Test Sound context-menu action creates a fresh
 * game entity carrying an audio event named by testEvent; the other fields are not read by any
 * shown method.
 */
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Data;

public class AudioTester : MonoBehaviour
{
	public string testParameter;
	public float testParameterValue;
	
	public string testEvent;
	public Vector3 testPosition;
	
	public string testSwitchGroup;
	public string testSwitchState;
	
	public string testStateGroup;
	public string testStateState;

    [ContextMenu("Test Sound")]
	public void TestEvents()
	{
        Contexts.sharedInstance.game.CreateEntity().AddAudioEvent(testEvent);
	}
	
	public void TestSwitches()
	{
	}
	
	public void TestStates()
	{
	}
	
	public void TestParameters()
	{
    }
}
