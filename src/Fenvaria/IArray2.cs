/*
 * Declares a width-by-height grid of T that is read, written and coordinate-checked by two integer
 * indices.
 */
namespace Fenvaria {
	public interface IArray2<T> {
		int width { get; }
		int height { get; }
		bool IsValidCoord(int i, int j);
		T Get(int i, int j);
		void Set(int i, int j, T obj);
	}
}
