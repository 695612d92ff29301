using System;

namespace Fenvaria {
	/// <summary>
	/// Runs the action and finishes at once.
	/// </summary>
	public class ProcedureAction : Procedure {
		private Action _action;

		public ProcedureAction(Action action) {
			_action = action;
		}

		public override void OnStart() {
			_action();
			Finish();
		}
	}
}
