using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

/// <summary>
/// Lets callers ask whether the object is busy before using it.
/// </summary>
public interface IStateChecker {
	bool IsBusy();
}
