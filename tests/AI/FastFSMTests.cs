/*
 * Builds a two-state machine from named states and messages, compiles it, and checks that the
 * table follows a defined transition and returns FastFSM.InvalidID for a message the state lacks
 * or an unknown state ID.
 */
using PhantomBrigade.AI;
using Xunit;

namespace Tests.AI
{
    public class FastFSMTests
    {
        [Fact]
        public void CompiledTableFollowsTransitionsAndRejectsUnknownMessages()
        {
            var builder = FSMBuilder<string>.Start();
            builder.states.Add(new FSMBuilder<string>.StateData { name = "idle", linkedData = "i", transitions = { ("go", "move") } });
            builder.states.Add(new FSMBuilder<string>.StateData { name = "move", linkedData = "m", transitions = { ("stop", "idle") } });
            builder.initialState = "idle";
            var fsm = builder.Compile();

            int move = fsm.GetNextState(fsm.StartingStateID, builder.msgNameDict["go"]);
            Assert.Equal("m", fsm.GetLinkedData(move));
            // The move state defines only "stop", so "go" there finds no entry.
            Assert.Equal(FastFSM.InvalidID, fsm.GetNextState(move, builder.msgNameDict["go"]));
            // Only two states were added, so 99 names none of them.
            Assert.Equal(FastFSM.InvalidID, fsm.GetNextState(99, 0));
        }
    }
}
