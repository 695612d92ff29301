/*
 * A procedure that stores a value as it finishes, which stays readable afterwards through result.
 */
namespace Fenvaria {
	public class ProcedureWithResult<T> : Procedure {
		public T result { get; private set; }

		protected void Finish(T result) {
			this.result = result;
			Finish();
		}
	}
}
