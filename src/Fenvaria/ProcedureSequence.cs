namespace Fenvaria {
	/// <summary>
	/// Starts each step when the previous one finishes and finishes after the last.
	/// </summary>
	public class ProcedureSequence : Procedure {
		private Procedure[] _steps;
		private int _index = -1;

		public ProcedureSequence(params Procedure[] steps) {
			_steps = steps;
		}

		public override void OnStart() {
			Next();
		}

		public override void OnUpdate() {
			if (_steps[_index].isFinished) {
				Next();
			}
		}

		private void Next() {
			while (++_index < _steps.Length) {
				_steps[_index].Start();
				if (!_steps[_index].isFinished) {
					return;
				}
			}
			Finish();
		}
	}
}
