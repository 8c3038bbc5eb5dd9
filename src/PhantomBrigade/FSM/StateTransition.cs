/*
 * Models a move from one state value to another, fixed at construction, and treats two transitions
 * as equal when both states match, so they can serve as keys in hashed collections.
 */
using System;
using Newtonsoft.Json;

namespace PhantomBrigade.FSM
{
	public class StateTransition<T> : IEquatable<StateTransition<T>> where T : struct, IConvertible
	{
		protected T currentState;
		protected T targetState;

		public bool Equals(StateTransition<T> other)
		{
			// Reference check, so the same instance skips the state comparison.
			if (this == other) return true;
			return (currentState.Equals(other.GetCurrentState()) && targetState.Equals(other.GetTargetState()));
		}

		public override int GetHashCode()
		{
			return Utilities.ShiftAndWrap(currentState.GetHashCode(), 2) ^ targetState.GetHashCode();
		}
        
		// Get/Set
        
		public T GetCurrentState()
		{
			return this.currentState;
		}

		public T GetTargetState()
		{
			return this.targetState;
		}
        
		// Constructors
        
		public StateTransition(T current, T target)
		{
			currentState = current;
			targetState = target;
		}
	}
}
