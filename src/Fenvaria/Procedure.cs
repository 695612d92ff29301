namespace Fenvaria {
	/// <summary>
	/// A task run over several frames: Start calls OnStart, then the ProcedureManager calls
	/// OnUpdate every frame until Finish.
	/// </summary>
	public class Procedure {
		public bool isFinished { get; private set; }

		public void Start() {
			OnStart();
			if (!isFinished) {
				ProcedureManager.instance.Add(this);
			}
		}

		public virtual void OnStart() {
		}

		public virtual void OnUpdate() {
		}

		protected void Finish() {
			isFinished = true;
		}
	}
}
