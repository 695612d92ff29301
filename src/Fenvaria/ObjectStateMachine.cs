using System.Collections.Generic;

namespace Fenvaria {
	/// <summary>
	/// A stack of states owned by one object; only the top state is current, the others are
	/// suspended below it.
	/// </summary>
	public class ObjectStateMachine<T> {
		public readonly T instance;
		private List<ObjectState<T>> _stack = new List<ObjectState<T>>();

		public ObjectStateMachine(T instance) {
			this.instance = instance;
		}

		public ObjectState<T> currentState { get {
				return _stack.Count > 0 ? _stack[_stack.Count - 1] : null;
			} }

		public void Enter(ObjectState<T> state, params object[] args) {
			var prev = currentState;
			if (prev != null) {
				prev.OnSuspend(state);
			}
			state.machine = this;
			_stack.Add(state);
			state.OnEnter(args);
		}

		/// <summary>
		/// Offered top-down until a state returns true; states that left the stack meanwhile are
		/// skipped.
		/// </summary>
		public void Trigger(string trigger, params object[] args) {
			var states = _stack.ToArray();
			for (int i = states.Length - 1; i >= 0; i--) {
				if (_stack.Contains(states[i]) && states[i].OnTrigger(trigger, args)) {
					return;
				}
			}
		}

		internal bool Contains(ObjectState<T> state) {
			return _stack.Contains(state);
		}

		/// <summary>
		/// Pops the state and every state above it, topmost first; returns its index or -1.
		/// </summary>
		private int PopFrom(ObjectState<T> state) {
			int index = _stack.IndexOf(state);
			if (index < 0) {
				return -1;
			}
			while (_stack.Count > index) {
				var top = _stack[_stack.Count - 1];
				_stack.RemoveAt(_stack.Count - 1);
				top.OnExit();
			}
			return index;
		}

		internal void Exit(ObjectState<T> state, object retval) {
			int index = PopFrom(state);
			if (index > 0 && _stack.Count == index) {
				_stack[index - 1].OnResume(state, retval);
			}
		}

		internal void GoTo(ObjectState<T> from, ObjectState<T> state, object[] args) {
			if (PopFrom(from) < 0) {
				return;
			}
			state.machine = this;
			_stack.Add(state);
			state.OnEnter(args);
		}
	}

	public class ObjectState<T> {
		public ObjectStateMachine<T> machine { get; internal set; }

		public T instance { get {
				return machine.instance;
			} }

		public virtual void OnEnter(params object[] args) {
		}

		public virtual void OnExit() {
		}

		public virtual void OnSuspend(ObjectState<T> next) {
		}

		public virtual void OnResume(ObjectState<T> prev, object retval) {
		}

		public virtual bool OnTrigger(string trigger, params object[] args) {
			return false;
		}

		/// <summary>
		/// Enter, Exit and GoTo do nothing once this state has left the stack (late callbacks).
		/// </summary>
		protected void Enter(ObjectState<T> state, params object[] args) {
			if (machine != null && machine.Contains(this)) {
				machine.Enter(state, args);
			}
		}

		protected void Exit(object retval = null) {
			if (machine != null) {
				machine.Exit(this, retval);
			}
		}

		protected void GoTo(ObjectState<T> state, params object[] args) {
			if (machine != null) {
				machine.GoTo(this, state, args);
			}
		}
	}
}
