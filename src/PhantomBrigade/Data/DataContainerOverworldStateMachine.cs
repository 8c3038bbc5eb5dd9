/*
 * Container pairing OverworldFSMInfo with an FSMBuilder over OverworldFSMData. Both fields start
 * out null.
 */
using System;
using PhantomBrigade.AI;
using PhantomBrigade.AIOverworld;

namespace PhantomBrigade.Data {
	[Serializable]
	public class DataContainerOverworldStateMachine : DataContainer {
		public OverworldFSMInfo info;

		public FSMBuilder<OverworldFSMData> stateMachine;
	}
}
