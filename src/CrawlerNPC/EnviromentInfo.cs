/*
 * Data component for an environment trigger: type, entry direction, unique-moment index, exit flag
 * and ladder exit handle side.
 */
using UnityEngine;


namespace CrawlerNPC
{


	//Conditions: None
	public class EnviromentInfo : MonoBehaviour
	{
		public EnvironmentTriggerType environmentTriggerType;
		public DirectionType enterDirectionType;
		public int uniqueMoment;
		public bool exitTrigger;
		public LadderExitHandleSide ladderExitHandleSide;
	}
}
