using UnityEngine;
using System.Collections.Generic;

namespace Fenvaria {
	/// <summary>
	/// The scene component that updates every started procedure until it finishes.
	/// </summary>
	public class ProcedureManager : MonoBehaviour {
		public static ProcedureManager instance { get; private set; }
		private List<Procedure> _procedures = new List<Procedure>();

		private void Awake() {
			instance = this;
		}

		internal void Add(Procedure procedure) {
			_procedures.Add(procedure);
		}

		/// <summary>
		/// Procedures started during the loop get their first update next frame.
		/// </summary>
		private void Update() {
			foreach (var procedure in _procedures.ToArray()) {
				if (!procedure.isFinished) {
					procedure.OnUpdate();
				}
			}
			_procedures.RemoveAll(p => p.isFinished);
		}
	}
}
